/*
 * Makes a popup drag undoable by recording both the board's popup order and the dragged popup's
 * position. The constructor captures the state before the drag, and Execute captures the state
 * after it, so the drag must finish between the two calls. Undo and Redo put back the matching
 * list and coordinates.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class DraggedPopupCommand : ProjectModifyingCommand
    {
        private BasicDrawingBoard _bdboard;
        private Popup _draggedpopup;
        private float _oldx, _oldy, _newx, _newy;
        List<Popup> _oldpopups = new List<Popup>();
        List<Popup> _newpopups = new List<Popup>();

        public DraggedPopupCommand(BasicProject project, BasicDrawingBoard bdboard, Popup draggedpopup) : base(project)
        {
            _bdboard = bdboard;
            _draggedpopup = draggedpopup;
            _oldpopups.AddRange(bdboard.Popups);
            // The starting position must be read here, before the popup moves; Execute later reads
            // the final position from the same popup.
            _oldx = draggedpopup.X;
            _oldy = draggedpopup.Y;
        }

        public override void Execute()
        {
            _newpopups.Clear();
            _newpopups.AddRange(_bdboard.Popups);
            _newx = _draggedpopup.X;
            _newy = _draggedpopup.Y;
        }

        public override void Undo()
        {
            // The list is replaced rather than reordered, since a drag can change which popup is
            // on top.
            _bdboard.Popups.Clear();
            _bdboard.Popups.AddRange(_oldpopups);
            _draggedpopup.X = _oldx;
            _draggedpopup.Y = _oldy;
        }

        public override void Redo()
        {
            _bdboard.Popups.Clear();
            _bdboard.Popups.AddRange(_newpopups);
            _draggedpopup.X = _newx;
            _draggedpopup.Y = _newy;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_DRAGPOPUP");
        }
    }
}
