namespace Sumo.Logic.Projects
{
    using System.Linq;
    using Sumo.Support.DataManipulation;
    using Sumo.Support.Undomanager;
    using Sumo.Logic.Projects.V1;
    /// <summary>
    /// Any command which deals with modifying the sumo project should be derived from this class. It allows the command of being called to store the sumo project during undo/save.
    /// </summary>
    internal abstract class ProjectModifyingCommand : UndoableCommandBase
    {
        /// <summary>
        /// Maintains the current sumo project
        /// </summary>
        protected BasicProject _project;
        /// <summary>
        /// Holds the project the command acts on. It matches only the project context, so
        /// plant-scoped undo skips these commands.
        /// </summary>
        public ProjectModifyingCommand(BasicProject project)
        {
            _project = project;
        }

        public override bool InContext(object context)
        {
            if (context == Constants.UndoManager.ProjectModifyingCommand)
                return true;
            return base.InContext(context);
        }
    }
}
