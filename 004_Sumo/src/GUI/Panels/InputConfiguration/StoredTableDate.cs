/*
 * Holds a name paired with a column and a row number, with no validation of either value.
 */
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.InputConfiguration
{
    internal class StoredTableDate
    {
        public string Name { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
    }
}
