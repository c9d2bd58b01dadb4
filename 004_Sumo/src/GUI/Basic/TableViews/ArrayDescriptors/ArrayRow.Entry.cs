/*
 * One array element shown as a table row. Value and Default are held in the native unit, and
 * CurrentUnit is the unit chosen for display and input.
 */
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    internal partial class ArrayRow
    {
        public int Index { get; set; }
        public double Value { get; set; }
        public double Default { get; set; }
        public string NativeUnit { get; set; }
        public string CurrentUnit { get; set; }
        public string Name { get; set; }
        public Parameter Owner { get; set; }
        public int Decimals { get; set; }

        public ArrayRow()
        {
            // Three decimals unless changed; a negative count makes the descriptors return no
            // formatter.
            Decimals = 3;
        }
    }
}
