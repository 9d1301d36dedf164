// Stand-in for the framework's kernel interface, which can't be had here: the members that the library reads.
namespace ArchitectureLayer.Architecture
{
    public interface IKernel
    {
        string DomainId { get; }

        ServicesManager ServicesManager { get; }

        ElementsProvider ElementsProvider { get; }
    }
}
