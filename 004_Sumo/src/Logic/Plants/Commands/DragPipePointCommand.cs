/*
 * Undoable command that moves one end point of a pipe, chosen by a PipeSelection value, between a
 * start and an end position. Execute and Redo move the selected end to the target point and Undo
 * moves it back to the start point, each through the pipe's MoveInputPoint or MoveOutputPoint.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using System.Drawing;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class DragPipePointCommand : ProjectModifyingCommand
    {
        public PointF _from;
        public PointF _to;

        private Pipe _pipe;
        private PipeSelection _sel;

        public DragPipePointCommand(BasicProject project, Pipe pipe, PipeSelection sel, PointF from, PointF to)
            : base(project)
        {
            _pipe = pipe;
            _sel = sel;
            _from = from;
            _to = to;
        }

        /// <summary>
        /// Only InputPoint and OutputPoint are handled; any other selection makes Execute, Undo and
        /// Redo do nothing. Example: OutputPoint with from (0,0) and to (5,2) places the output end
        /// at (5,2).
        /// </summary>
        public override void Execute()
        {
            if (_sel == PipeSelection.InputPoint)
            {
                _pipe.MoveInputPoint(_to);
            }
            else if (_sel == PipeSelection.OutputPoint)
            {

                _pipe.MoveOutputPoint(_to);
            }
        }
        public override void Undo()
        {
            if (_sel == PipeSelection.InputPoint)
            {
                _pipe.MoveInputPoint(_from);
            }
            else if (_sel == PipeSelection.OutputPoint)
            {

                _pipe.MoveOutputPoint(_from);
            }
        }

        public override void Redo()
        {
            if (_sel == PipeSelection.InputPoint)
            {
                _pipe.MoveInputPoint(_to);
            }
            else if (_sel == PipeSelection.OutputPoint)
            {

                _pipe.MoveOutputPoint(_to);
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_MOVEPIPEPOINT", _pipe.Name);
        }
    }
}
