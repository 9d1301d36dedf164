// Stand-in for the framework's attribute interface, which can't be had here: the members that the library calls.
namespace ParametersManager.Valorizations.Attributes
{
    using System;

    public interface IAttribute
    {
        /// <summary>
        /// Raised after each change, with the sender given to ChangeFrom and the attribute itself.
        /// </summary>
        event Action<object, IAttribute> ValueChanged;

        bool AsBoolean();

        bool ChangeFrom(object sender, bool value);
    }
}
