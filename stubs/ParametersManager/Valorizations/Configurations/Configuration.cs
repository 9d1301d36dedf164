// Stand-in for the framework's configuration, which can't be had here: parameters kept by id.
namespace ParametersManager.Valorizations.Configurations
{
    using System.Collections.Generic;
    using ParametersManager.Valorizations.Parameters;

    public class Configuration : IConfiguration
    {
        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private readonly Dictionary<string, IParameter> parameters = new Dictionary<string, IParameter>();

        //----------------------------------------------------------------------
        //  Methods

        //  Public

        public void Add(string id, IParameter parameter)
        {
            this.parameters[id] = parameter;
        }

        public IParameter GetParameter(string id)
        {
            IParameter  parameter = null;

            this.parameters.TryGetValue(id, out parameter);

            return parameter;
        }
    }
}
