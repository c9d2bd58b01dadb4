/*
 * Decorates a plugin command with a CommandLevel so the undo machinery treats it as modifying the
 * model, the plant or the project. Execute, Undo, Redo, Message and Undoable forward unchanged to
 * the wrapped command. Only InContext consults the level before deferring to the wrapped command.
 */
using Sumo.Logic.Projects.V1;
using static Sumo.Support.DataManipulation.Constants;

namespace Sumo.SumoExport.Hidden
{
    class CommandWrapper : ICommand
    {
        BasicProject _project;
        CommandLevel _level;
        public ICommand WrappedCommand { get; private set; }

        public CommandWrapper(BasicProject project, CommandLevel level, ICommand command)
        {
            this._project = project;
            this._level = level;
            this.WrappedCommand = command;
        }

        #region ICommand Members

        public void Execute()
        {
            this.WrappedCommand.Execute();
        }

        /// <summary>
        /// The levels nest. A ModelModifying command is in context for the model, plant and project
        /// contexts, a PlantModifying one for plant and project, and a ProjectModifying one for
        /// project only. Contexts are compared with ==. For example, a PlantModifying command asked
        /// about the model context gets no match here, and the answer then comes from the wrapped
        /// command's own InContext.
        /// </summary>
        public bool InContext(object context)
        {
            switch (_level)
            {
                case CommandLevel.ModelModifying:
                    if (context == UndoManager.ModelModifyingCommand || context == UndoManager.PlantModifyingCommand || context == UndoManager.ProjectModifyingCommand)
                        return true;
                    break;
                case CommandLevel.PlantModifying:
                    if (context == UndoManager.PlantModifyingCommand || context == UndoManager.ProjectModifyingCommand)
                        return true;
                    break;
                case CommandLevel.ProjectModifying:
                    if (context == UndoManager.ProjectModifyingCommand)
                        return true;
                    break;
            }
            return this.WrappedCommand.InContext(context);
        }

        public string Message()
        {
            return this.WrappedCommand.Message();
        }

        public void Redo()
        {
            this.WrappedCommand.Redo();
        }

        public void Undo()
        {
            this.WrappedCommand.Undo();
        }

        public bool Undoable()
        {
            return this.WrappedCommand.Undoable();
        }

        #endregion
    }
}
