// Stand-in for the framework's elements provider, which can't be had here: elements kept by path.
namespace ArchitectureLayer.Architecture
{
    using System.Collections.Generic;

    public class ElementsProvider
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

        /// <summary>
        /// Gives null when the path is absent or holds an element of another type.
        /// </summary>
        public T GetElement<T>(string path) where T : class
        {
            object  element = null;

            this.elements.TryGetValue(path, out element);

            return element as T;
        }
    }
}
