/*
 * Switches which tab a popup shows, remembering the tab it showed when the command was built so
 * the switch can be undone. Execute sets the new tab without asking the board to repaint, while
 * Undo and Redo also request a repaint.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Popups.Commands
{
    internal class SelectPopupTabCommand : ProjectModifyingCommand
    {
        private BasicDrawingBoard _bdboard;
        private Popup _popup;
        private int _oldt, _newt;

        public SelectPopupTabCommand(BasicProject project, BasicDrawingBoard bdboard, Popup popup, int newtab) : base(project)
        {
            _bdboard = bdboard;
            _popup = popup;
            _oldt = popup.SelectedTab;
            _newt = newtab;
        }

        public override void Execute()
        {
            _popup.SelectedTab = _newt;
        }

        public override void Undo()
        {
            _popup.SelectedTab = _oldt;
            _bdboard.PleaseRefresh();
        }

        public override void Redo()
        {
            _popup.SelectedTab = _newt;
            _bdboard.PleaseRefresh();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_SELECTPOPUPTAB");
        }
    }
}
