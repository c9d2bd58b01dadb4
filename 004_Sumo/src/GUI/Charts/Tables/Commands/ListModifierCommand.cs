/*
 * Makes a list change undoable by holding the target list together with copies of its contents
 * before and after the change. Execute and Redo refill the target with the "after" copy and then
 * run an optional callback. Undo refills it with the "before" copy and runs the undo callback.
 * Remove builds the "after" list for deleting a range of items.
 */
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class ListModifierCommand<T> : ProjectModifyingCommand
    {

        List<T> _reference;
        List<T> _old = new List<T>();
        List<T> _new = new List<T>();
        
        Action _exec;
        Action _undo;
        string _message;

        /// <summary>
        /// Copies both lists here, so later edits to newList do not change what Execute applies.
        /// </summary>
        public ListModifierCommand(BasicProject project, List<T> reference, List<T> newList, Action exec, Action undo, string message) : base(project)
        {
            _reference = reference;
            _old.AddRange(reference);
            _new.AddRange(newList);
            _exec = exec;
            _undo = undo;
            _message = message;
        }

        public override void Execute()
        {
            // Clears and refills the list in place, so every holder of this list sees the change.
            _reference.Clear();
            _reference.AddRange(_new);
            if (_exec != null)
                _exec();
        }

        public override void Undo()
        {
            _reference.Clear();
            _reference.AddRange(_old);
            if (_undo != null)
                _undo();
        }

        public override void Redo()
        {
            _reference.Clear();
            _reference.AddRange(_new);
            if (_exec != null)
                _exec();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_message);
        }

        /// <summary>
        /// Keeps items whose index is below start or at or above end, so end is exclusive. For
        /// example, [a,b,c,d] with start 1 and end 3 becomes [a,d]. The list itself is only changed
        /// when Execute runs.
        /// </summary>
        public static ListModifierCommand<T> Remove(BasicProject project, List<T> reference, int start, int end, Action exec, Action undo, string message)
        {
            int i = 0;
            List<T> n = new List<T>();
            foreach(T item in reference)
            {
                if (i < start || i >= end)
                    n.Add(item);
                i++;
            }
            return new ListModifierCommand<T>(project, reference, n, exec, undo, message);
        }

    }
}
