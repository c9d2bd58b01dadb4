/*
 * Undoable command that changes a process unit's Rotates count by a signed step.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class RotateUnitCommand : ProjectModifyingCommand
    {
        private ProcUnit _unit;
        private int _val;
        public RotateUnitCommand(BasicProject project, ProcUnit unit, int val)
            : base(project)
        {
            _unit = unit;
            _val = val;
        }

        public override void Execute()
        {
            // Relative change: with Rotates 1 and step 2, Execute and Redo give 3 and Undo
            // subtracts back to 1, so Undo must follow a matching Execute or Redo.
            _unit.Rotates += _val;
        }

        public override void Redo()
        {
            _unit.Rotates += _val;
        }

        public override void Undo()
        {
            _unit.Rotates -= _val;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_ROTATE", _unit.Name);
        }
    }
}
