// Stand-in for the framework's functions provider interface, which can't be had here; the library calls none of its members.
namespace DD.FM.Architecture
{
    public interface IFunctionsProvider
    {
    }
}
