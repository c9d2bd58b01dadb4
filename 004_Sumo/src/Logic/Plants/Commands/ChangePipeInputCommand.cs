/*
 * Undoable command that moves a pipe's input end from its current connector to another one,
 * keeping both connectors' Pipes collections in step with the pipe's Input. The previous connector
 * is captured when the command is built, so the command must be executed against that same state;
 * Execute and Redo run identical steps and Undo mirrors them.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands {
    class ChangePipeInputCommand : PlantModifyingCommand, INameManipulatingCommand {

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
        /// The affected connectors are the current input, the output and the new target, so a
        /// grouping command sees every connector whose pipe list may change.
        /// </summary>
        public ChangePipeInputCommand(BasicProject project, Pipe pipe, Connector conn)
            : base(project) {
            _pipe = pipe;
            _conn = conn;
            _old = pipe.Input;

            _affectedconnectors.Add(_pipe.Input);
            _affectedconnectors.Add(_pipe.Output);
            _affectedconnectors.Add(conn);
            _affectedpipes.Add(pipe);
        }

        public override void Execute() {
            _pipe.Input = _conn;

            _old.Pipes.Remove(_pipe);
            _conn.Pipes.Add(_pipe);
        }

        public override void Redo() {
            _pipe.Input = _conn;

            _old.Pipes.Remove(_pipe);
            _conn.Pipes.Add(_pipe);
        }

        /// <summary>
        /// Restores Input first, then moves the pipe from the new connector's list back to the old
        /// one's.
        /// </summary>
        public override void Undo() {
            _pipe.Input = _old;

            _old.Pipes.Add(_pipe);
            _conn.Pipes.Remove(_pipe);
        }

        public override string Message() {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEPIPEINPUT", _pipe.Name);
        }
    }

}
