/*
 * Wraps a ParameterTable so that converting the entry to text yields the table's TranslatedName
 * instead of the type name.
 */
using System.Windows.Forms;
using System.IO.Ports;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.InputConfiguration
{
    internal class ParameterTableEntry
    {
        public ParameterTableEntry(ParameterTable table)
        {
            Table = table;
        }

        public ParameterTable Table { get; set; }

        public override string ToString()
        {
            // A null Table, which the public setter allows, makes this throw.
            return Table.TranslatedName;
        }
    }

}
