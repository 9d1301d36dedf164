// Stand-in for the framework's parameter, which can't be had here: attributes kept by id.
namespace ParametersManager.Valorizations.Parameters
{
    using System.Collections.Generic;
    using ParametersManager.Valorizations.Attributes;

    public class Parameter : IParameter
    {
        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private readonly Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();

        //----------------------------------------------------------------------
        //  Methods

        //  Public

        public void Add(string id, IAttribute attribute)
        {
            this.attributes[id] = attribute;
        }

        public IAttribute GetAttribute(string id)
        {
            IAttribute  attribute = null;

            this.attributes.TryGetValue(id, out attribute);

            return attribute;
        }
    }
}
