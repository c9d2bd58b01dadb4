namespace Sumo.Logic.Projects
{
    using System.Linq;
    using Sumo.Support.DataManipulation;
    using Sumo.Support.Undomanager;
    using Sumo.Logic.Projects.V1;
    /// <summary>
    /// Any command which deals with modifying the plant should be derived from this class. It allows the command of being called to store the plant during undo/save.
    /// </summary>
    internal abstract class PlantModifyingCommand : UndoableCommandBase
    {
        /// <summary>
        /// Maintains the current sumo project
        /// </summary>
        protected BasicProject _project;
        /// <summary>
        /// Plant-changing commands also match the project context, so undoing project changes
        /// includes plant edits.
        /// </summary>
        public PlantModifyingCommand(BasicProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Matches both the plant and project contexts, while ProjectModifyingCommand matches only
        /// the project context.
        /// </summary>
        public override bool InContext(object context)
        {
            if (context == Constants.UndoManager.PlantModifyingCommand || context == Constants.UndoManager.ProjectModifyingCommand)
                return true;
            return base.InContext(context);
        }
    }
}
