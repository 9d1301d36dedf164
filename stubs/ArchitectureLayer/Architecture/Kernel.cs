// Stand-in for the framework's kernel, which can't be had here: one domain with its services and elements.
namespace ArchitectureLayer.Architecture
{
    public class Kernel : IKernel
    {
        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private readonly string             domainId;
        private readonly ServicesManager    servicesManager     = new ServicesManager();
        private readonly ElementsProvider   elementsProvider    = new ElementsProvider();

        //----------------------------------------------------------------------
        //  Constructor

        //  Public

        public Kernel(string domainId)
        {
            this.domainId = domainId;
        }

        //----------------------------------------------------------------------
        //  Properties

        //  Public

        public string DomainId
        {
            get
            {
                return this.domainId;
            }
        }

        public ServicesManager ServicesManager
        {
            get
            {
                return this.servicesManager;
            }
        }

        public ElementsProvider ElementsProvider
        {
            get
            {
                return this.elementsProvider;
            }
        }
    }
}
