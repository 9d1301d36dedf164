// Stand-in for the framework's boolean attribute, which can't be had here: one bool and its change event.
namespace ParametersManager.Valorizations.Attributes
{
    using System;

    public class BooleanAttribute : IAttribute
    {
        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private bool    value;

        //----------------------------------------------------------------------
        //  Constructor

        //  Public

        public BooleanAttribute(bool value)
        {
            this.value = value;
        }

        //----------------------------------------------------------------------
        //  Events

        //  Public

        public event Action<object, IAttribute> ValueChanged;

        //----------------------------------------------------------------------
        //  Methods

        //  Public

        public bool AsBoolean()
        {
            return this.value;
        }

        public bool ChangeFrom(object sender, bool value)
        {
            this.value = value;

            Action<object, IAttribute>  valueChanged = this.ValueChanged;
            if (valueChanged != null)
            {
                valueChanged(sender, this);
            }

            return true;
        }
    }
}
