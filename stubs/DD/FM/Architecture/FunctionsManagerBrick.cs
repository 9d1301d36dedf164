// Stand-in for the framework's functions manager brick, which can't be had here: the fields that the library reads.
namespace DD.FM.Architecture
{
    using ParametersManager.Architecture;

    public class FunctionsManagerBrick
    {
        public IFunctionsProvider       functionsProvider;

        public IParametersManagerPort   parametersManager;
    }
}
