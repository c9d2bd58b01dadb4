/*
 * Gathers commands into one undo step: each added command runs at once and is kept in order, so
 * undo walks them backwards and redo forwards. UndoManager routes grouped commands here and later
 * passes the group to its own Execute, whose empty body keeps them from running twice.
 */
using System.Collections.Generic;
using Sumo.SumoExport;
using Sumo.Support.Conversion;

namespace Sumo.Support.Undomanager
{
    class GroupCommand : UndoableCommandBase
    {
        LinkedList<ICommand> _commands = new LinkedList<ICommand>();
        private string _message = "";
        private string[] _args = null;

        public GroupCommand() { }

        public GroupCommand(string msg)
        {
            this._message = msg;
        }

        public override void Execute()
        {
            
        }

        /// <summary>
        /// Runs the command before storing it, because the group's Execute does nothing, so every
        /// stored command has already taken effect.
        /// </summary>
        public virtual void AddCommand(ICommand command)
        {
            command.Execute();
            _commands.AddLast(command);
        }

        /// <summary>
        /// Goes from last to first so later changes are reverted before the earlier ones they
        /// followed.
        /// </summary>
        public override void Undo()
        {
            for (LinkedListNode<ICommand> node = _commands.Last; node != null; node = node.Previous)
                node.Value.Undo();
        }

        public override void Redo()
        {
            for (LinkedListNode<ICommand> node = _commands.First; node != null; node = node.Next)
                node.Value.Redo();
        }

        public override string Message()
        {
            if (this._message != "")
            {
                if (this._args != null)
                {
                    return LanguageSupport.Instance().Translate(this._message, this._args);
                }
                else
                {
                    return LanguageSupport.Instance().Translate(this._message);
                }
            }

            // With no message set, the group shows its most recent command's text, or "" when it
            // holds none.
            return this._commands.Last != null ? this._commands.Last.Value.Message() : "";
        }

        public void SetMessage(string msg, params string[] args)
        {
            this._message = msg;
            this._args = args;
        }

        public int CommandCount()
        {
            return this._commands.Count;
        }

        public override bool InContext(object context)
        {
            foreach (ICommand command in _commands)
            {
                if(command.InContext(context))
                {
                    return true;
                }
            }

            return base.InContext(context);
        }
    }
}
