/*
 * Undoable command that mirrors a process unit along the axis selected by the vertical flag passed
 * in.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands {
    class MirrorUnitCommand : ProjectModifyingCommand {

        private ProcUnit _unit;
        private bool _vertical;

        public MirrorUnitCommand(BasicProject project, ProcUnit unit, bool vertical)
            : base(project){
            _unit = unit;
            _vertical = vertical;
        }

        public override void Execute() {
            _unit.Mirror(_vertical);
        }

        public override void Redo() {
            _unit.Mirror(_vertical);
        }

        /// <summary>
        /// Undo repeats the very same Mirror call, so it restores the unit only if mirroring twice
        /// along one axis returns it to its earlier state.
        /// </summary>
        public override void Undo() {
            _unit.Mirror(_vertical);
        }

        public override string Message() {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_MIRROR", _unit.Name);
        }
    }
}
