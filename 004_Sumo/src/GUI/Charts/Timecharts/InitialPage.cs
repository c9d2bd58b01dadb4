namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// Identification of the property pages on 
    /// the dialog when it is loading.
    /// </summary>
    internal enum InitialPage
    {
        /// <summary>
        /// Page of the chart dialog shown first when it opens.
        /// </summary>
        General,
        Axes,
        Lines,
        Export
    }
}
