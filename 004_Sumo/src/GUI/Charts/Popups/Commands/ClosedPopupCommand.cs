/*
 * Records a drawing board's popup list before and after a popup is closed or brought to the front,
 * so the change can be undone. The constructor snapshots the list, and Execute changes nothing but
 * snapshots the list as it stands. The change must therefore happen between construction and
 * Execute. Undo and Redo restore the matching snapshot and ask the board to repaint.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class ClosedPopupCommand : ProjectModifyingCommand
    {
        private BasicDrawingBoard _bdboard;
        List<Popup> _oldpopups = new List<Popup>();
        List<Popup> _newpopups = new List<Popup>();

        public ClosedPopupCommand(BasicProject project, BasicDrawingBoard bdboard) : base(project)
        {
            _bdboard = bdboard;
            _oldpopups.AddRange(bdboard.Popups);
        }

        public override void Execute()
        {
            _newpopups.Clear();
            _newpopups.AddRange(_bdboard.Popups);
        }

        public override void Undo()
        {
            _bdboard.Popups.Clear();
            _bdboard.Popups.AddRange(_oldpopups);
            _bdboard.PleaseRefresh();
        }

        public override void Redo()
        {
            _bdboard.Popups.Clear();
            _bdboard.Popups.AddRange(_newpopups);
            _bdboard.PleaseRefresh();
        }

        public override string Message()
        {
            // Equal counts mean the popups were only reordered, which is reported as bringing one
            // to the front; a different count is reported as closing.
            return LanguageSupport.Instance().Translate(_newpopups.Count == _oldpopups.Count ? "@TR_GUI_UNDO_POPUPTOFOREGROUND" : "@TR_GUI_UNDO_CLOSEPOPUP");
        }
    }
}
