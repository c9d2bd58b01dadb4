/*
 * Undoable command that renames a plant-wide equation tab. It stores the previous title at
 * construction so Undo can restore it. Each action sets the tab's Text and Title together, then
 * refreshes the parent panel.
 */
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.PlantWide.Commands
{
    class RenamePlantwideTabCommand : PlantModifyingCommand
    {

        #region Private members

        PlantWideCode _parent;
        GeneralEquationTab _tab;

        string _old;
        string _new;

        #endregion

        #region Properties

        /// <summary>
        /// Gives access to the tab this command renames.
        /// </summary>
        public GeneralEquationTab Tab
        {
            get
            {
                return _tab;
            }
        }

        #endregion

        public RenamePlantwideTabCommand(Logic.Projects.V1.BasicProject project, PlantWideCode parent, GeneralEquationTab tab, string title)
            : base(project)
        {
            _parent = parent;
            _tab = tab;

            // Captured when the command is built, not when Execute runs.
            _old = tab.Title;
            _new = title;

        }

        public override void Execute()
        {
            // The chained assignment keeps the shown Text and the stored Title equal.
            _tab.Text = _tab.Title = _new;
            _parent.Refresh();
        }

        public override void Redo()
        {
            _tab.Text = _tab.Title = _new;
            _parent.Refresh();
        }

        public override void Undo()
        {
            _tab.Text = _tab.Title = _old;
            _parent.Refresh();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_UNDO_DELETETAB");
        }

    }
}
