/*
 * Collects what a template sheet is filled with: tables, label texts, string lists keyed by group
 * name, and images, each keyed by string; ReportMaker passes it to Concretize.
 */
using System.Collections.Generic;
namespace Sumo.Support.Reporting
{
    internal class SheetFillingInfo
    {
        public Dictionary<string, FillingTable> Tables { get; private set; }
        public Dictionary<string, string> Labels { get; private set; }
        public Dictionary<string, List<string>> TableGroups { get; private set; }
        public Dictionary<string, FillingImage> Images { get; private set; }

        public SheetFillingInfo()
        {
            Tables = new Dictionary<string, FillingTable>();
            Labels = new Dictionary<string, string>();
            TableGroups = new Dictionary<string, List<string>>();
            Images = new Dictionary<string, FillingImage>();
        }
    }

}
