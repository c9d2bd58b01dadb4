/*
 * Deletes a scenario tab by swapping the tab control's pages between two snapshots taken in the
 * constructor: all pages, and all but the deleted one. If only one page would remain, all pages
 * are removed instead, and a copy of the project's parameter selection is kept so Undo can restore
 * it along with each parameter's simulate-tab flags.
 */
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.GUI.Panels.Simulation.Commands
{
    internal class CommandDeleteScenario : ProjectModifyingCommand
    {
        private DyPanelTC _scenarios;
        private DyVerticalLayout _tab;
        private ParameterSelection _parsel;
        private List<ITCPage> _old = new List<ITCPage>();
        private List<ITCPage> _new = new List<ITCPage>();
        public CommandDeleteScenario(BasicProject project, DyPanelTC scenarios, DyVerticalLayout tab)
            : base(project)
        {
            _tab = tab;
            _scenarios = scenarios;
            // Undo puts back exactly this list, so the command must be built before the pages
            // change.
            _old.AddRange(scenarios.TabPages);
            _new.AddRange(scenarios.TabPages);
            _new.Remove(tab);
            // For pages A and B, deleting A leaves only B, so no page is kept and the selection is
            // saved.
            if (_new.Count == 1)
            {
                _new.Clear();
                _parsel = new ParameterSelection();
                _parsel.CopyFrom(project.Environment.Simulate.ParameterSelection);
            }
        }
        /// <summary>
        /// Sets the availability flag on every parameter of the saved selection, and sets the
        /// view's AOST where a view exists. It does nothing when no selection was saved, which is
        /// the case when pages remain.
        /// </summary>
        private void UpdateAOST(bool on)
        {
            if (_parsel == null) return;
            foreach (KeyValuePair<Parameter, ParameterSelection.ParameterValues> kv in _parsel.Parameters)
            {
                kv.Key.AvailableOnSimulateTab = on;
                if (kv.Key.View != null)
                        kv.Key.View.AOST = on;
            }
        }
        public override void Execute()
        {
            _scenarios.TabPages.Clear();
            _scenarios.TabPages.AddRange(_new);
            if (_new.Count > 0)
            {
                // If the deleted tab was selected, the first page whose control Tag is 0 is
                // selected and enabled, and its former Enabled state moves to _tab.
                if (_scenarios.SelectedTab == _tab)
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
            }
            else
            {
                UpdateAOST(false);
                _project.Environment.Simulate.ParameterSelection.Clear();
                _scenarios.SelectTab(-1, false);
            }
        }
        public override void Undo()
        {
            _scenarios.TabPages.Clear();
            if (_new.Count == 0)
            {
                UpdateAOST(true);
                // The selection and flags are restored before the pages return, and page 0 is
                // selected only when all pages had been removed.
                _project.Environment.Simulate.ParameterSelection.CopyFrom(_parsel);
            }
            _scenarios.TabPages.AddRange(_old);
            if (_new.Count == 0)
            {
                _scenarios.SelectTab(0, true);
            }
        }
        public override void Redo()
        {
            // Unlike Execute, Redo does not move the selection when pages remain.
            _scenarios.TabPages.Clear();
            _scenarios.TabPages.AddRange(_new);
            if (_new.Count == 0)
            {
                UpdateAOST(false);
                _project.Environment.Simulate.ParameterSelection.Clear();
                _scenarios.SelectTab(-1, false);
            }
        }
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_SIMULATE_SCENARIOS_REMOVE_COMMAND");
        }
    }
}
