/*
 * Undoable command that moves a pipe's output end to another connector and keeps the Pipes
 * collections of the old and new connector consistent with the pipe's Output. The old connector is
 * fixed at construction; Execute and Redo perform identical steps and Undo reverses them in the
 * same order, property first, then the collections.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class ChangePipeOutputCommand : PlantModifyingCommand, INameManipulatingCommand {

        private Pipe _pipe;
        private Connector _conn;
        private Connector _old;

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

        /// <summary>
        /// Lists the current input, current output and target connector as affected, plus the pipe
        /// itself; units stay empty.
        /// </summary>
        public ChangePipeOutputCommand(BasicProject project, Pipe pipe, Connector conn)
            : base(project) {
            _pipe = pipe;
            _conn = conn;
            _old = pipe.Output;

            _affectedconnectors.Add(_pipe.Input);
            _affectedconnectors.Add(_pipe.Output);
            _affectedconnectors.Add(conn);
            _affectedpipes.Add(pipe);
        }

        /// <summary>
        /// Example: output on connector A, target B: Output becomes B, the pipe leaves A's list and
        /// joins B's.
        /// </summary>
        public override void Execute() {
            _pipe.Output = _conn;

            _old.Pipes.Remove(_pipe);
            _conn.Pipes.Add(_pipe);
        }

        public override void Redo() {
            _pipe.Output = _conn;

            _old.Pipes.Remove(_pipe);
            _conn.Pipes.Add(_pipe);
        }

        public override void Undo() {
            _pipe.Output = _old;

            _old.Pipes.Add(_pipe);
            _conn.Pipes.Remove(_pipe);
        }

        public override string Message() {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEPIPEOUTPUT", _pipe.Name);
        }
    }

}
