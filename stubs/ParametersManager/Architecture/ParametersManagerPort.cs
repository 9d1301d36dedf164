// Stand-in for the framework's parameters manager, which can't be had here: elements kept by path.
namespace ParametersManager.Architecture
{
    using System.Collections.Generic;

    public class ParametersManagerPort : IParametersManagerPort
    {
        //----------------------------------------------------------------------
        //  Fields

        //  Private

        private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        //----------------------------------------------------------------------
        //  Methods

        //  Public

        public void Add(string path, object element)
        {
            this.elements[path] = element;
        }

        public object GetElement(string path)
        {
            object  element = null;

            this.elements.TryGetValue(path, out element);

            return element;
        }
    }
}
