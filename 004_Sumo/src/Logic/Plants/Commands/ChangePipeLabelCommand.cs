/*
 * Undoable command that sets a pipe's Label and restores the previous label on Undo. The old label
 * is read once at construction, while Execute and Redo write the same new value, so repeating them
 * is harmless. Unlike the pipe rename, it derives from ProjectModifyingCommand.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands {
    class ChangePipeLabelCommand : ProjectModifyingCommand, INameManipulatingCommand {

        private Pipe _pipe;
        private string _oldname;
        private string _newname;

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
        /// Reports the pipe and both its end connectors as affected; no units are listed.
        /// </summary>
        public ChangePipeLabelCommand(BasicProject project, Pipe pipe, string name)
            : base(project) {
            _pipe = pipe;
            _oldname = _pipe.Label;
            _newname = name;

            _affectedconnectors.Add(pipe.Input);
            _affectedconnectors.Add(pipe.Output);
            _affectedpipes.Add(pipe);
        }

        public override void Execute() {
            _pipe.Label = _newname;
        }

        public override void Redo() {
            _pipe.Label = _newname;
        }

        public override void Undo() {
            _pipe.Label = _oldname;
        }

        /// <summary>
        /// The undo text is translated with the pipe's Name and the new label as arguments.
        /// </summary>
        public override string Message() {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RELABELPIPE", _pipe.Name, _newname);
        }
    }
}
