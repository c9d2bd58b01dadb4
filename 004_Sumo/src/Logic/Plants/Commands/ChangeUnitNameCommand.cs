/*
 * Undoable command that renames a process unit, switching its Name between the value read at
 * construction and the requested one. It derives from PlantModifyingCommand and lists the unit
 * alone among its affected objects, so a NameManipulatingGroupCommand can collect it.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class ChangeUnitNameCommand : PlantModifyingCommand, INameManipulatingCommand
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

        public ChangeUnitNameCommand(BasicProject project, ProcUnit unit, string name)
            : base(project)
        {
            _unit = unit;
            _oldname = _unit.Name;
            _newname = name;

            _affectedunits.Add(unit);
        }

        /// <summary>
        /// Execute and Redo set the same target name, so running either again leaves the unit
        /// unchanged after the first; Undo always writes the captured old name.
        /// </summary>
        public override void Execute()
        {
            _unit.Name = _newname;
        }

        public override void Redo()
        {
            _unit.Name = _newname;
        }

        public override void Undo()
        {
            _unit.Name = _oldname;
        }

        public override string Message()
        {
            // Old and new names are both passed to the translation.
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_RENAMEUNIT",_oldname, _newname);
        }
    }
}
