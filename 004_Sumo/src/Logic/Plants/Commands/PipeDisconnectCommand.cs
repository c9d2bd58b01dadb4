/*
 * Undoable command that takes a pipe out of the plant together with a process unit the table
 * stores under the pipe's own Identifier. Execute unregisters the pipe from both connectors, drops
 * the pipe and that unit from the table and disposes the pipe; Undo re-adds all of them, and Redo
 * simply calls Execute.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands {
    class PipeDisconnectCommand : PlantModifyingCommand, INameManipulatingCommand {
        ProcUnit _innerUnit;
        private Pipe _pipe;
        private WorkingTable _table;

        public IEnumerable<Connector> AffectedConnectors {
            get { return _affectedconnectors; }
        }

        public IEnumerable<Pipe> AffectedPipes {
            get { return _affectedpipes; }
        }

        public IEnumerable<ProcUnit> AffectedUnits {
            get { return _affectedunits; }
        }

        private List<Connector> _affectedconnectors = new List<Connector>();
        private List<Pipe> _affectedpipes = new List<Pipe>();
        private List<ProcUnit> _affectedunits = new List<ProcUnit>();

        public PipeDisconnectCommand(BasicProject project, WorkingTable table, Pipe pipe)
            : base(project) {
            _pipe = pipe;
            _table = table;

            _affectedpipes.Add(pipe);
            _affectedconnectors.Add(pipe.Input);
            _affectedconnectors.Add(pipe.Output);

            // The lookup runs once here, so the paired unit is whatever the table held under the
            // pipe's Identifier at construction.
            _innerUnit = table.Units[pipe.Identifier];
        }

        public override void Execute() {
            _pipe.Input.Pipes.Remove(_pipe);
            _pipe.Output.Pipes.Remove(_pipe);
            _table.Pipes.Remove(_pipe.Identifier);
            _table.Units.Remove(_innerUnit.Identifier);
            _pipe.Dispose();
        }

        /// <summary>
        /// Restores the connector links and then the table entries of both pipe and paired unit,
        /// using the same keys Execute removed.
        /// </summary>
        public override void Undo() {
            _pipe.Input.Pipes.Add(_pipe);
            _pipe.Output.Pipes.Add(_pipe);

            _table.Pipes.Add(_pipe.Identifier, _pipe);
            _table.Units.Add(_innerUnit.Identifier, _innerUnit);
        }

        public override void Redo() {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PIPEDISCONNECT", _pipe.Input.Owner.Name, _pipe.Output.Owner.Name);
        }
    }
}
