/*
 * Bar chart interaction states: none, a selected column, or a column drag.
 */
namespace Sumo.GUI.Charts.Barcharts
{
    internal enum BarChartState_e
    {
        None,
        ColumnSelected,
        ColumnDrag
    }
}
