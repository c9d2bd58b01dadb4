namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
    /// <summary>
    /// Enumeration definition for standard points in a graph. This
    /// definition is used to specify which points to draw in a graph.
    /// </summary>
    internal enum PointStyle { None, Circle, Diamond, Square, Max }
}
