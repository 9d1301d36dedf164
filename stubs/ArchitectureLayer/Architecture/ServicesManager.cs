// Stand-in for the framework's services manager, which can't be had here: synchronous services kept by id.
namespace ArchitectureLayer.Architecture
{
    using System.Collections.Generic;

    public class ServicesManager
    {
        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private readonly Dictionary<string, SynchronousService> synchronousServices = new Dictionary<string, SynchronousService>();

        //----------------------------------------------------------------------
        //  Methods

        //  Public

        public void RegisterSynchronousService(string serviceId, SynchronousService service)
        {
            this.synchronousServices[serviceId] = service;
        }

        public bool SynchronousServiceRegistered(string serviceId)
        {
            return this.synchronousServices.ContainsKey(serviceId);
        }

        /// <summary>
        /// Runs the service registered under serviceId on the arguments, or gives null when nothing
        /// is registered under it.
        /// </summary>
        public object[] ExecuteInternalService(string serviceId, params object[] arguments)
        {
            object[]            result  = null;
            SynchronousService  service = null;

            if (this.synchronousServices.TryGetValue(serviceId, out service) == true)
            {
                result = service(arguments);
            }

            return result;
        }

        //----------------------------------------------------------------------
        //  Delegates

        //  Public

        public delegate object[] SynchronousService(params object[] arguments);
    }
}
