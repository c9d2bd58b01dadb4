/*
 * Undoable command that replaces a process unit's Label with a new string and writes the earlier
 * label back on Undo. The earlier label is read in the constructor, so the command must be created
 * right before it is executed. It reports only the unit as affected, leaving the connector and
 * pipe lists empty.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class ChangeUnitLabelCommand : ProjectModifyingCommand, INameManipulatingCommand
    {
        private ProcUnit _unit;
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

        public ChangeUnitLabelCommand(BasicProject project, ProcUnit unit, string name)
            : base(project)
        {
            _unit = unit;
            _oldname = _unit.Label;
            _newname = name;

            _affectedunits.Add(unit);
        }

        public override void Execute()
        {
            _unit.Label = _newname;
        }

        public override void Redo()
        {
            _unit.Label = _newname;
        }

        public override void Undo()
        {
            _unit.Label = _oldname;
        }

        public override string Message()
        {
            // The translated undo text is built from the unit's Name and the new label; the label
            // change itself leaves Name as it is.
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RELABELUNIT", _unit.Name, _newname);
        }
    }
}
