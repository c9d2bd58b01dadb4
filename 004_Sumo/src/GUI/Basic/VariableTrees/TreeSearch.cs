namespace Sumo.GUI.Basic.VariableTrees
{
    /// <summary>
    /// Defines how the search will work. It is used as a key to the search function. For
    /// example if we call the search with the key ProcUnit we will search the variables on just the process unit.
    /// </summary>
    internal enum TreeSearch
    {
        ProcUnit,
        Variable,
        Symbol,
        Raw,
        /// <summary>
        /// Max stays last and serves as the count of real search modes; add new modes above it.
        /// </summary>
        Max
    }
}
