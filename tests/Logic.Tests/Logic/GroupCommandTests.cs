using System.Collections.Generic;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Logic
{
    /// <summary>
    /// A group runs each command as it is added, undoes them newest first and redoes them in order.
    /// </summary>
    public class GroupCommandTests
    {
        /// <summary>
        /// Every call is written to a shared log, so the order across both commands can be checked.
        /// </summary>
        private class Step : UndoableCommandBase
        {
            private readonly List<string> _log;
            private readonly string _name;
            public Step(List<string> log, string name) { _log = log; _name = name; }
            public override void Execute() { _log.Add("do " + _name); }
            public override void Undo() { _log.Add("undo " + _name); }
            public override void Redo() { _log.Add("redo " + _name); }
            public override string Message() { return _name; }
        }

        [Fact]
        public void GroupUndoesInReverseAndRedoesInOrder()
        {
            var log = new List<string>();
            var group = new GroupCommand();
            group.AddCommand(new Step(log, "a"));
            group.AddCommand(new Step(log, "b"));
            group.Undo();
            group.Redo();

            // Adding runs Execute at once, so both "do" entries come first; undo goes newest first
            // and redo oldest first.
            Assert.Equal(new[] { "do a", "do b", "undo b", "undo a", "redo a", "redo b" }, log);
            // The group reports the message of its last added command.
            Assert.Equal("b", group.Message());
            Assert.True(group.InContext(null));
        }
    }
}
