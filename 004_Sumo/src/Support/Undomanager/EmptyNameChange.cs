using System.Collections.Generic;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;

namespace Sumo.Support.Undomanager
{
    /// <summary>
    /// A namechange command that changes nothing
    /// </summary>
    class EmptyNameChange : UndoableCommandBase, INameManipulatingCommand
    {
        /// <summary>
        /// Must not be null, because AffectedPipes and AffectedUnits read from it on every access.
        /// </summary>
        private WorkingTable _table;

        /// <summary>
        /// Iterates over an empty list of Connectors
        /// </summary>
        public IEnumerable<Connector> AffectedConnectors
        {
            // A new empty list is returned on every access, so no connector is ever reported as
            // affected.
            get { return new List<Connector>(); }
        }

        /// <summary>
        /// Iterates over the list of Pipes in the current Working Table
        /// </summary>
        public IEnumerable<Pipe> AffectedPipes
        {
            // Reports every pipe and unit in the table even though the names stay unchanged.
            get { return _table.Pipes.Values; }
        }

        /// <summary>
        /// Iterates over the list of ProcUnits in the current Working Table
        /// </summary>
        public IEnumerable<ProcUnit> AffectedUnits
        {
            get { return _table.Units.Values; }
        }

        /// <summary>
        /// Constructor for an empty NameChange
        /// </summary>
        /// <param name="table">The Table in which the command will be executed or undone.
        /// Needed for the AffectedPipes and Affected Units that iterate over their lists</param>
        public EmptyNameChange(WorkingTable table)
        {
            _table = table;
        }

        public override string Message()
        {
            // An empty message makes a GroupCommand without its own message fall back to "" when
            // this is its last command.
            return "";
        }

        public override void Execute()
        {
            //does not need to change any names
        }


        public override void Undo()
        {
            //does not need to change any names
        }

        public override void Redo()
        {
            //does not need to change any names
        }
    }
}
