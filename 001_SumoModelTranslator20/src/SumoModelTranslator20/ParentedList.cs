/*
 * Keeps a list of child items linked to one namespace provider and passes namespace and container
 * lookups on to it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class ParentedList<T> : List<T>, INamespaceProvider
    {
        public ParentedList(INamespaceProvider namespaceProvider)
        {
            Parent = namespaceProvider;
        }

        /// <summary>
        /// Hides List&lt;T&gt;.Add rather than overriding it, so items get the list's Parent only
        /// when added through a ParentedList reference; AddRange, Insert and calls through
        /// List&lt;T&gt; leave their Parent as it was.
        /// </summary>
        public new void Add(T value)
        {
            base.Add(value);
            if (value is INamespaceProvider)
            {
                (value as INamespaceProvider).Parent = Parent;
            }
        }

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }
    }
}
