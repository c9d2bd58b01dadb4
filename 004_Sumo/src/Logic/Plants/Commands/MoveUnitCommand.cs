/*
 * Undoable command that places a process unit at absolute coordinates by writing a point's X into
 * Left and its Y into Top.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using System.Drawing;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class MoveUnitCommand : ProjectModifyingCommand
    {
        public PointF _from;
        public PointF _to;
        public ProcUnit _unit;

        public MoveUnitCommand(BasicProject project, ProcUnit unit, PointF from, PointF to)
            : base(project)
        {
            _unit = unit;
            _from = from;
            _to = to;
        }

        /// <summary>
        /// Example: from (10,20) to (30,40) sets Left 30 and Top 40; Undo sets 10 and 20, and since
        /// the values are absolute, Redo can run again without drift.
        /// </summary>
        public override void Execute()
        {
            _unit.Left = _to.X;
            _unit.Top = _to.Y;
        }

        public override void Undo()
        {
            _unit.Left = _from.X;
            _unit.Top = _from.Y;
        }

        public override void Redo() {
            _unit.Left = _to.X;
            _unit.Top = _to.Y;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_MOVEUNIT", _unit.Name);
        }
    }
}
