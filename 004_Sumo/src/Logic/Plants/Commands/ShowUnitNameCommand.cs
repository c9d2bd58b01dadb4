/*
 * Undoable command that sets whether a process unit shows its name, using the ShowName flag.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class ShowUnitNameCommand : ProjectModifyingCommand
    {
        private ProcUnit _unit;
        private bool _show;
        private bool _old;

        /// <summary>
        /// The current ShowName is captured here, so Undo restores the value present when the
        /// command was built, even if show equals it and the command changes nothing.
        /// </summary>
        public ShowUnitNameCommand(BasicProject project, ProcUnit unit, bool show)
            : base(project)
        {
            _unit = unit;
            _show = show;

            _old = unit.ShowName;
        }

        public override void Execute()
        {
            _unit.ShowName = _show;
        }

        public override void Redo()
        {
            _unit.ShowName = _show;
        }

        public override void Undo()
        {
            _unit.ShowName = _old;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_SHOWNAME", _unit.Name);
        }
    }
}
