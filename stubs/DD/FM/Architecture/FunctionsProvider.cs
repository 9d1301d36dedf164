// Stand-in for the framework's functions provider, which can't be had here: a plain one for a brick to hold.
namespace DD.FM.Architecture
{
    public class FunctionsProvider : IFunctionsProvider
    {
    }
}
