/*
 * Undoable command that appends an equation tab page to a tab control and selects it. The
 * constructor captures the selection that was current when the command was created, so Undo can
 * return to it after removing the page. Only Execute calls Init on the tab; Redo re-adds the same
 * page without initialising it again.
 */
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    ///<summary>Add an equation tab</summary>
    internal class CommandAddEquationTab : PlantModifyingCommand
    {
        private DyPanelTC _parent;
        private GeneralEquationTab _tab;
        private int _fallbackTab = -1;
        public CommandAddEquationTab(BasicProject project, GeneralEquationTab tab, DyPanelTC parent)
            : base(project)
        {
            _tab = tab;
            _parent = parent;
            // Taken at construction, not at Execute, so Undo restores the selection from creation
            // time.
            _fallbackTab = parent.SelectedIndex;
        }

        public override void Execute()
        {
            _parent.TabPages.Add(_tab);
            _tab.Init();
            // After Add the new page is last, so Count - 1 is its index; with three pages before,
            // it is index 3.
            _parent.SelectTab(_parent.TabPages.Count - 1, true);
        }

        public override void Undo()
        {
            _parent.TabPages.Remove(_tab);
            _parent.SelectTab(_fallbackTab, true);
        }

        public override void Redo()
        {
            _parent.TabPages.Add(_tab);
            _parent.SelectTab(_parent.TabPages.Count - 1, true);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_UNDO_ADD_TAB", _tab.Text);
        }
    }
}
