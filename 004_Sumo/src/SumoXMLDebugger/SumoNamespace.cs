/*
 * A node in the tree built from "__"-separated variable names, holding child namespaces and the
 * variables directly in it.
 */
using System.Collections.Generic;

namespace SumoXMLDebugger
{
    class SumoNamespace
    {
        public string Name;
        public List<SumoNamespace> Children = new List<SumoNamespace>();
        public List<SumoVariable> Variables = new List<SumoVariable>();

        public string FullName;

        public SumoNamespace Parent;

        public override string ToString()
        {
            return Name;
        }

    }
}
