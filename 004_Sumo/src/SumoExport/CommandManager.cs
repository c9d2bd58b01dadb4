/*
 * Passes commands to the shared UndoManager singleton. ExecuteCommand wraps every non-Pure command
 * in a CommandWrapper bound to the current project, so its level decides context checks. Pure
 * commands go through unchanged. StartCommandGroup and FinishCommandGroup enclose a GroupCommand,
 * so commands executed between them form one group, and the two calls must be paired.
 */
using System;
using Sumo.Logic.Projects.V1;
using Sumo.SumoExport.Hidden;
using Sumo.Support.Undomanager;

namespace Sumo.SumoExport
{
    public class CommandManager
    {
        private SumoAPI _api;

        internal CommandManager(SumoAPI parent)
        {
            _api = parent;
        }

        public void ExecuteCommand(ICommand command, CommandLevel level)
        {
            if(level != CommandLevel.Pure)
                UndoManager.Instance.Execute(new CommandWrapper(_api.Environment.Project, level, command));
            else
                UndoManager.Instance.Execute(command);
        }

        public void StartCommandGroup()
        {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
        }

        public void FinishCommandGroup()
        {
            UndoManager.Instance.FinishGroupCommandExecution();
        }
    }
}
