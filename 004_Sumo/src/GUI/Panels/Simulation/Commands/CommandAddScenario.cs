/*
 * Turns the given tab into a named scenario and appends a fresh "+" tab holding one VariableSetter
 * row per parameter in the selection, and Undo and Redo reverse and replay this. Execute stores
 * the new tab in _plustab, which Undo and Redo reuse, so Execute must run first.
 */
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.InputFields;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.Simulation.Commands
{
    internal class CommandAddScenario : ProjectModifyingCommand
    {
        private DyPanelTC _scenarios;
        private DyVerticalLayout _tab;
        private DyVerticalLayout _plustab;
        private ParameterSelection _selection;
        public CommandAddScenario(BasicProject project, DyPanelTC scenarios, DyVerticalLayout tab, ParameterSelection selection)
            : base(project)
        {
            _scenarios = scenarios;
            _tab = tab;
            _selection = selection;
        }
        /// <summary>
        /// Counts up from 1 and returns the first "scenarioN" that no page's text matches; with
        /// pages scenario1, scenario3 and "+" it returns scenario2.
        /// </summary>
        private string GetNewScenarioName()
        {
            int i = 0;
            bool good = false;
            string name = "";
            while (!good)
            {
                i++;
                name = "scenario" + i;
                good = true;
                foreach (ITCPage z in _scenarios.TabPages)
                {
                    if (z.ITCPage_Control.Text == name)
                    {
                        good = false;
                        break;
                    }
                }
            }
            return name;
        }
        public override void Execute()
        {
            // The name is chosen while _tab still has its old text, so it is checked only against
            // the other pages.
            _tab.Text = GetNewScenarioName();

            DyVerticalLayout newtab = new DyVerticalLayout();
            newtab.Text = "+";
            // Tag is set before the loop because each setter's Init reads it back as the scenario
            // id.
            newtab.Tag = _selection.GetId();
            _scenarios.TabPages.Add(newtab);
            _scenarios.RefreshButtons();

            newtab.Controls.Clear();
            newtab.Rows.Clear();
            foreach (System.Collections.Generic.KeyValuePair<Parameter, ParameterSelection.ParameterValues> z in _selection.Parameters)
            {
                VariableSetter vs = new VariableSetter();
                vs.Init(TableViewParameter.FromParameter(z.Key), _project.Plant, _selection, (int)newtab.Tag, z.Value.OwnerSelection.Model, z.Value.OwnerSelection.ProcUnit);
                // Each parameter gets one row of height 35, linked back to its setter, and the
                // layout is updated once after all rows are added.
                DyLayoutRow row = new DyLayoutRow(vs, 35, true, 0);
                vs.DyLayoutRow = row;
                newtab.Rows.Add(row);
                newtab.Controls.Add(vs);
            }
            newtab.UpdateLayout();
            _plustab = newtab;
        }
        public override void Undo()
        {
            _scenarios.TabPages.Remove(_plustab);
            _tab.Text = "+";
            // If either tab was selected, selection moves to the first page whose control Tag is
            // 0. _tab takes that page's Enabled state, and the page is then enabled.
            if (_scenarios.SelectedTab == _plustab || _scenarios.SelectedTab == _tab)
            {
                for (int i = 0; i < _scenarios.TabPages.Count; i++)
                {
                    if ((int)_scenarios.TabPages[i].ITCPage_Control.Tag == 0)
                    {
                        _scenarios.SelectTab(i, true);
                        _tab.Enabled = _scenarios.SelectedTab.Enabled;
                        _scenarios.SelectedTab.Enabled = true;
                        break;
                    }
                }
            }
            _scenarios.RefreshButtons();
        }
        public override void Redo()
        {
            // The name is picked afresh, so it can differ from the one Execute chose if tab texts
            // changed in between.
            _tab.Text = GetNewScenarioName();
            _plustab.Enabled = _tab.Enabled;
            _scenarios.TabPages.Add(_plustab);
            _scenarios.RefreshButtons();
        }
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_SIMULATE_SCENARIOS_ADD_COMMAND");
        }
    }
}
