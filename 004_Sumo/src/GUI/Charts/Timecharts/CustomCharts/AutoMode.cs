namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
    /// <summary>
    /// Enumeration of the different auto X-Axis the user
    /// can define. 
    /// </summary>
    internal enum AutoMode
    {
        /// <summary>
        /// How the X axis follows new data; None leaves it at the user's range.
        /// </summary>
        None, Growing, Window
    }
}
