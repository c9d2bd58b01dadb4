namespace Sumo.Support.Undomanager
{
    /// <summary>
    /// Undo state is used for determine how is the program thinks of this command
    /// </summary>
    internal enum UndoState
    {
        /// <summary>
        /// Tells whether a command is running for the first time, being undone or redone.
        /// </summary>
        Inactive,
        Command,
        Undo,
        Redo
    }
}
