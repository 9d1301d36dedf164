// Stand-in for the framework's parameter interface, which can't be had here.
namespace ParametersManager.Valorizations.Parameters
{
    using ParametersManager.Valorizations.Attributes;

    public interface IParameter
    {
        IAttribute GetAttribute(string id);
    }
}
