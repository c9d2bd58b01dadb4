/*
 * Undoable command that renames a pipe by setting its Name, restoring the name captured at
 * construction on Undo. It derives from PlantModifyingCommand and reports the pipe plus both end
 * connectors through INameManipulatingCommand, so a grouping command can gather them.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Models;

namespace Sumo.Logic.Plants.Commands
{
    class ChangePipeNameCommand : PlantModifyingCommand, INameManipulatingCommand
    {
        private Pipe _pipe;
        private string _oldname;
        private string _newname;

        private Model _model;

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
        /// The old name is read before any change; if the pipe is renamed elsewhere between
        /// construction and Undo, Undo still writes back this captured value.
        /// </summary>
        public ChangePipeNameCommand(BasicProject project, Pipe pipe, string name, Model model)
            : base(project)
        {
            _newname = name;
            _pipe = pipe;
            _oldname = pipe.Name;
            _model = model;

            _affectedconnectors.Add(pipe.Input);
            _affectedconnectors.Add(pipe.Output);
            _affectedpipes.Add(pipe);
        }

        public override void Execute()
        {
            _pipe.Name = _newname;
        }

        public override void Redo()
        {
            _pipe.Name = _newname;
        }

        public override void Undo()
        {
            _pipe.Name = _oldname;
        }

        public override string Message()
        {
            // Both old and new name go into the translated undo text, since the pipe's current
            // Name depends on whether the command is done or undone.
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RENAMEPIPE", _oldname, _newname);
        }
    }
}
