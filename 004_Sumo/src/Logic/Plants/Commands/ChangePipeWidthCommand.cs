/*
 * Undoable command that changes the Width of a pipe's PipeStyle, remembering the width present at
 * construction so Undo can write it back.
 */
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands {
    class ChangePipeWidthCommand : ProjectModifyingCommand {
        private Pipe _pipe;
        private float _old;
        private float _new;

        public ChangePipeWidthCommand(BasicProject project, Pipe pipe, float width)
            : base(project) {
            _pipe = pipe;
            _old = pipe.PipeStyle.Width;
            _new = width;
        }

        /// <summary>
        /// Execute and Redo assign the absolute new width, e.g. old 1.5 to new 3.0, and Undo sets
        /// 1.5 again rather than subtracting a delta.
        /// </summary>
        public override void Execute() {
            _pipe.PipeStyle.Width = _new;
        }

        public override void Redo() {
            _pipe.PipeStyle.Width = _new;
        }

        public override void Undo() {
            _pipe.PipeStyle.Width = _old;
        }

        public override string Message() {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEPIPEWIDTH", _pipe.Name);
        }
    }

}
