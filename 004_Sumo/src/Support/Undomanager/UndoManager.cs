using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.SumoExport;
using Sumo.Engine;

namespace Sumo.Support.Undomanager
{
    class UndoManager
    {
        private static UndoManager _instance = new UndoManager();

        /// <summary>
        /// _undostack contains the list of executed commands that can all be undone, except a
        /// non-undoable command, which stays at the bottom as a record of the change.
        /// </summary>
        private List<ICommand> _undostack = new List<ICommand>();

        /// <summary>
        /// _redostack contains the list of not-yet-executed commands that can all be undone. In other words, only undone commands end up here.
        /// </summary>
        private List<ICommand> _redostack = new List<ICommand>();

        /// <summary>
        /// A (Last-In-First-Out) stack that contains GroupCommands.
        /// This stack only returns a GroupCommand at index 0, which contains the
        /// set of executed Commands that are to be Executed as one (undo-)Command.
        /// </summary>
        private List<GroupCommand> _gcstack = new List<GroupCommand>();

        /// <summary>
        /// The manager is a process-wide singleton reached through Instance; every editor shares
        /// these stacks.
        /// </summary>
        public Event<NonUndoableCommandEventArgs> NonUndoableCommandConfirmation = new Event<NonUndoableCommandEventArgs>(true);
        public Event<UndoableCommandEventArgs> Undone = new Event<UndoableCommandEventArgs>(true);
        public Event<UndoableCommandEventArgs> Redone = new Event<UndoableCommandEventArgs>(true);
        public Event<UndoableCommandEventArgs> Executed = new Event<UndoableCommandEventArgs>(true);
        public Event<StringEventArgs> PopUpMessageToUndo = new Event<StringEventArgs>(true);
        public Event<IntEventArgs> LicenseInactive = new Event<IntEventArgs>(true);

        private UndoManager()
        {
            State = UndoState.Inactive;
        }

        public static UndoManager Instance
        {
            get
            {
                return _instance;
            }
        }

	    //used for Tooltips when hovering over the Undo button. Content should include
		//the UndoableCommandBase.Message() being used by the GroupCommand, when the
		//command is not undone
	    public void PopUp(string msg)
	    {
			PopUpMessageToUndo.Invoke(this, new StringEventArgs(msg));
	    }

	    /// <summary>
        /// Retreives the last executed command which in within a certain context
        /// </summary>
        /// <param name="context">The context you want the command to be in (usually WorkingTable or PUDialog``1).</param>
        /// <returns>ICommand that is within context, null if no command is found.</returns>
        public ICommand GetLastExecutedInContext(object context)
        {
            // Index 0 is the newest entry, so the first match is the most recent command in that
            // context.
            foreach (ICommand command in _undostack)
            {
                if (command.InContext(context))
                {
                    return command;
                }
            }

            return null;
        }

        public string GetLastExecutedMessageInContext(object context)
        {
            foreach (ICommand command in _undostack)
            {
                if (command.InContext(context))
                {
                    return command.Message();
                }
            }
            return "(null)";
        }

        /// <summary>
        /// Executes a command, or adds it to the current GroupCommand when GroupExecution mode is on
        /// </summary>
        /// <param name="command">A command object that contains programming specific to the executing of the task</param>
        public void Execute(ICommand command)
        {
            // State is set back to Inactive at the end but not on the early returns or when an
            // exception is thrown, so it can stay at Command.
            State = UndoState.Command;

            if (_gcstack.Count == 0)
            {
                //if we are currently executing commands that are not to be grouped together...
                if (Core != null)
                {
                    int error = Core.CSumo_License_Is_Active();
                    if (error != 0)
                    {
                        LicenseInactive.Invoke(this, new IntEventArgs(error));
                        return;
                    }
                }
                
                if (!command.Undoable())
                {
                    //check whether we are allowed to execute this unstoppable command...
                    NonUndoableCommandEventArgs em = new NonUndoableCommandEventArgs(command);
                    NonUndoableCommandConfirmation.Invoke(this, em);
                    if (em.Cancel)
                    {
                        return;
                    }

                    //clear undo stack, since this is an unstoppable event...
                    _undostack.Clear();
                    _redostack.Clear();
                }

                //actually execute the command
                command.Execute();

                // The command is pushed only after Execute returns, so a command that throws is
                // never recorded.
                _undostack.Insert(0, command);
                _redostack.Clear();
                LastExecutedCommand = command;

                //notify related objects that a command is executed...
                Executed.Invoke(this, new UndoableCommandEventArgs(command));
            }
            else
            {
                //else we are currently executing commands that are to be grouped together
                if(!command.Undoable()) {
                    // A group must remain fully undoable; a non-undoable command inside it would
                    // leave history that cannot be reverted.
                    throw new System.InvalidOperationException("Not undoable commands should not be executed during GroupExecution time");
                }
                //and add this command to the current GroupCommand, which executes it
                _gcstack[0].AddCommand(command);
            }

            State = UndoState.Inactive;
        }

        /// <summary>
        /// Undoes a command
        /// </summary>
        public void Undo(object context = null)
        {
            int error = Core.CSumo_License_Is_Active();
            if (error != 0)
            {
                LicenseInactive.Invoke(this, new IntEventArgs(error));
                return;
            }
            
            
            State = UndoState.Undo;

            int index = 0;
            // Commands from other contexts are skipped but stay in place, so each context keeps
            // its own position in a shared stack.
            foreach (ICommand command in _undostack)
            {
                if (command.InContext(context))
                    break;

                index++;
            }

            // When nothing matches, index equals Count and nothing happens. A non-undoable command
            // stays in the history, where the project's modified checks find it, but is never undone.
            if (_undostack.Count > index && _undostack[index].Undoable())
            {
                ICommand command = _undostack[index];

                _undostack.RemoveAt(index);

                command.Undo();

                // The redo stack is only cleared when a new command is executed, so undone
                // commands stay redoable until then.
                _redostack.Insert(0, command);

                //notify related objects that a command is undone...
                Undone.Invoke(this, new UndoableCommandEventArgs(command));
            }

            State = UndoState.Inactive;
        }

        /// <summary>
        /// Redoes a command that was formerly undone.
        /// </summary>
        public void Redo(object context = null)
        {
            int error = Core.CSumo_License_Is_Active();
            if (error != 0)
            {
                LicenseInactive.Invoke(this, new IntEventArgs(error));
                return;
            }
            
            State = UndoState.Redo;

            int index = 0;
            foreach (ICommand command in _redostack)
            {
                if (command.InContext(context))
                    break;

                index++;
            }

            if (_redostack.Count > index)
            {
                ICommand command = _redostack[index];

                _redostack.RemoveAt(index);

                command.Redo();
                //insert the command onto the undo stack so it can be undone again
                _undostack.Insert(0, command);

                //notify related objects that a command is redone...
                Redone.Invoke(this, new UndoableCommandEventArgs(command));
            }

            State = UndoState.Inactive;
        }

        public void Clear()
        {
            _undostack.Clear();
            _redostack.Clear();
        }

        public string GetUndoString(object context = null)
        {
            int index = 0;
            foreach (ICommand command in _undostack)
            {
                if (command.InContext(context))
                    break;

                index++;
            }

            if (_undostack.Count > index && _undostack[index].Undoable())
            {
                return _undostack[index].Message();
            }

            return "-";
        }

        public string GetRedoString(object context = null)
        {
            int index = 0;
            foreach (ICommand command in _redostack)
            {
                if (command.InContext(context))
                    break;

                index++;
            }

            if (_redostack.Count > index)
            {
                    return _redostack[index].Message();
            }

            return "-";
        }

        /// <summary>
        /// Removes the newest command in that context without undoing it, so its effects stay in
        /// place.
        /// </summary>
        public void DropUndoCommand(object context)
        {
            int index = 0;
            foreach (ICommand command in _undostack)
            {
                if (command.InContext(context))
                    break;

                index++;
            }

            if (_undostack.Count > index)
            {
                ICommand commandToDrop = _undostack[index];
                _undostack.RemoveAt(index);
            }

        }

        public void DropRedoCommand(object context = null)
        {
            int index = 0;
            foreach (ICommand command in _redostack)
            {
                if (command.InContext(context))
                    break;

                index++;
            }

            if (_redostack.Count > index)
            {
                ICommand commandToDrop = _redostack[index];
                _redostack.RemoveAt(index);
            }
            
        }

        public ICommand LastExecutedCommand { get; set; }

        /// <summary>
        /// Starts GroupExecution mode. While it is on, all Commands that are passed to UndoManager.Execute() are added to
        /// the first element in the _gcstack (a Sumo.Support.UndoManager.GroupCommand), which executes them, instead of
        /// being placed on the undo stack one by one.
        /// </summary>
        /// <param name="gc">The GroupCommand that collects the commands</param>
        public GroupCommand BeginGroupCommandExecution(GroupCommand gc)
        {
            // Groups nest: the newest group sits at index 0 and receives commands until it is
            // finished.
            _gcstack.Insert(0, gc);
            return gc;
        }

	    public bool FinishGroupCommandExecution()
	    {
		    // Throws when no group is open, so every call must be paired with an earlier
		    // BeginGroupCommandExecution.
		    GroupCommand gc = _gcstack[0];
		    _gcstack.RemoveAt(0);

		    // Removed before Execute so that the finished group is pushed to the undo stack or
		    // added to its enclosing group, not to itself.
		    Execute(gc);
		    return true;
	    }


        public UndoState State { get; private set; }

        public SumoCore Core { get; set; }
    }

    class NonUndoableCommandEventArgs : System.EventArgs
    {
        public NonUndoableCommandEventArgs(ICommand command)
        {
            Cancel = false;
            Command = command;
        }

        public ICommand Command { get; set; }
        public bool Cancel { get; set; }
    }

    class UndoableCommandEventArgs : System.EventArgs
    {
        public UndoableCommandEventArgs(ICommand command)
        {
            Command = command;
        }

        public ICommand Command { get; set; }
    }
}
