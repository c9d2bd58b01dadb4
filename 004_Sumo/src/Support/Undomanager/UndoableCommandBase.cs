using Sumo.SumoExport;

namespace Sumo.Support.Undomanager
{
    /// <summary>
    /// Base class for any undoable command. Upon executing, the command should be placed on the stack using undomanager.Execute(ICommand)
    /// </summary>
    abstract class UndoableCommandBase : ICommand
    {
        /// <summary>
        /// Returns if the context of the command is in context of the given
        /// context. If context is not set, the command should assume it is in context.
        /// </summary>
        /// <param name="context">The context the command should check</param>
        /// <returns>True if the command is in context, false otherwise</returns>
        public virtual bool InContext(object context)
        {
            // A null context matches every command, so passing null selects the most recent
            // command whatever its context.
            return context == Context || context == null;
        }

        public virtual bool Undoable()
        {
            return true;
        }

        /// <summary>
        /// Method that should do everything the command should do
        /// </summary>
        abstract public void Execute();

        /// <summary>
        /// Method that undoes everything [that Execute does]
        /// </summary>
        abstract public void Undo();

        /// <summary>
        /// Method that redoes everything [that Execute does]
        /// </summary>
        abstract public void Redo();

        abstract public string Message();

        /// <summary>
        /// The desired context of the command (in the SUMO application, will probably be either the Working Table or the PU Dialog)
        /// </summary>
        public object Context { get; set; }
    }
}
