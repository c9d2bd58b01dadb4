namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Which pipe position is selected, if it is not None
    /// in this case also the ActiveConnector is null.
    /// </summary>
    internal enum PipeSelection
    {
        /// <summary>
        /// None also means no pipe point is selected.
        /// </summary>
        None,
        InputPoint,
        OutputPoint,
        MidPoint
    }
}
