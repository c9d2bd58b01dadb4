/*
 * Interaction states of a table chart, separating header and cell selection from column, row and
 * line drags.
 */
namespace Sumo.GUI.Charts.Tables
{
    internal enum TableState
    {
        None,
        ColumnHeaderSelect,
        ColumnLineDrag,
        NameColumnLineDrag,
        UnitColumnLineDrag,
        HeaderRowLineDrag,
        ColumnDrag,
        CellSelect,
        RowHeaderSelect, 
        RowDrag
    }
}
