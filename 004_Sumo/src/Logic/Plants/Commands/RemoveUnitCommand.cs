/*
 * Undoable command that removes a process unit from a working table's Units collection by its
 * Identifier and puts it back on Undo; Redo simply runs Execute again.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class RemoveUnitCommand : PlantModifyingCommand
    {
        private WorkingTable _table;
        private ProcUnit _unit;

        public RemoveUnitCommand(BasicProject project, WorkingTable table, ProcUnit unit)
            : base(project)
        {
            _table = table;
            _unit = unit;
        }

        public override void Execute()
        {
            _table.Units.Remove(_unit.Identifier);
        }

        public override void Undo() {
            // Reinserts through the indexer under the same Identifier rather than calling Add.
            _table.Units[_unit.Identifier] = _unit;
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_REMOVEUNIT", _unit.Name);
        }
    }
}
