using Sumo.GUI.Charts.Tables.CustomCharts;

namespace Sumo.GUI.Charts.Tables.CustomCharts
{
    /// <summary>
    /// Enumeration of all the different object types
    /// that can be provided from a hit test.
    /// </summary>
    internal enum TableChartHitEnum
    {
        /// <summary>
        /// None means the hit test found no table part under the point.
        /// </summary>
        None,
        NameColumn,
        UnitColumn,
        ColumnHeader,
        ColumnLine,
        HeaderRowLine,
        NameHeader,
        UnitHeader,
        Cell
    }
}
