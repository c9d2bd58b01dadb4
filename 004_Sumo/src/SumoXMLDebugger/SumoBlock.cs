/*
 * A named block: its sections plus a link to the owning model.
 */
using System.Collections.Generic;

namespace SumoXMLDebugger
{
    class SumoBlock
    {
        public string Name;

        public SumoXML SumoXML;

        public List<SumoSection> Sections = new List<SumoSection>();


    }
}
