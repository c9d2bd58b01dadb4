/*
 * Undoable command that inserts a process unit into a working table's Units collection, keyed by
 * the unit's Identifier, and takes it out again on Undo.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands {
    class AddUnitCommand : PlantModifyingCommand {

        private ProcUnit _procunit;
        private WorkingTable _table;

        public AddUnitCommand(BasicProject project, WorkingTable table, ProcUnit procunit)
            : base(project) {
            _procunit = procunit;
            _table = table;
        }

        /// <summary>
        /// Registers the unit under its Identifier and points its Parent at the table; Undo leaves
        /// Parent as set, so Redo only re-inserts the entry.
        /// </summary>
        public override void Execute() {
            _table.Units.Add(_procunit.Identifier, _procunit);
            _procunit.Parent = _table;
        }

        public override void Undo() {
            _table.Units.Remove(_procunit.Identifier);
        }

        public override void Redo() {
            _table.Units.Add(_procunit.Identifier, _procunit);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_ADDUNIT", _procunit.Name);
        }
    }
}
