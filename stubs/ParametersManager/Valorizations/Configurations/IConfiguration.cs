// Stand-in for the framework's configuration interface, which can't be had here.
namespace ParametersManager.Valorizations.Configurations
{
    using ParametersManager.Valorizations.Parameters;

    public interface IConfiguration
    {
        IParameter GetParameter(string id);
    }
}
