namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// Enumeration of all the possible way of
    /// exporting legends.
    /// </summary>
    internal enum LegendExport
    {
        /// <summary>
        /// Max stays last as the count of real options.
        /// </summary>
        None, ExternalFile, Left, Right, Max
    }
}
