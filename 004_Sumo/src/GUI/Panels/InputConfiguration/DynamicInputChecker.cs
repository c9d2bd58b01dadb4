using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sumo.Logic.Plants;

namespace Sumo.GUI.Panels.InputConfiguration {
    /// <summary>
    /// Finds parameters that more than one enabled dynamic input table sets, since the core
    /// takes only one of them.
    /// </summary>
    static class DynamicInputChecker {
        /// <summary>
        /// Returns one line per parameter set by several enabled tables ("parameter: table, table"),
        /// or an empty string when there is none.
        /// </summary>
        public static string Check(WorkingTable table) {
            Dictionary<string, List<InputDataTable>> users = new Dictionary<string, List<InputDataTable>>();
            List<string> order = new List<string>();
            foreach (ProcUnit pu in table.Units.Values) {
                foreach (InputDataTable idt in pu.InputData) {
                    if (!idt.Enabled)
                        continue;
                    foreach (InputDataColumn col in idt.Columns) {
                        if (col is InputDataTimeColumn)
                            continue;
                        string header = col.GetCoreHeader();
                        if (string.IsNullOrEmpty(header))
                            continue;
                        List<InputDataTable> tables;
                        if (!users.TryGetValue(header, out tables)) {
                            tables = new List<InputDataTable>();
                            users[header] = tables;
                            order.Add(header);
                        }
                        if (!tables.Contains(idt))
                            tables.Add(idt);
                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (string header in order) {
                List<InputDataTable> tables = users[header];
                if (tables.Count < 2)
                    continue;
                InputDataColumn col = tables[0].Columns.First(c => !(c is InputDataTimeColumn) && c.GetCoreHeader() == header);
                string name = col.GetTSVHeader(null);
                sb.AppendLine(string.Format("{0}: {1}", string.IsNullOrEmpty(name) ? header : name, string.Join(", ", tables.Select(t => t.Fullname))));
            }
            return sb.ToString();
        }
    }
}
