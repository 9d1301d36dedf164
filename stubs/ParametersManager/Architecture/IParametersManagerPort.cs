// Stand-in for the framework's parameters manager port interface, which can't be had here.
namespace ParametersManager.Architecture
{
    public interface IParametersManagerPort
    {
        object GetElement(string path);
    }
}
