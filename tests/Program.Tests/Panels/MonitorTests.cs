using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.OutputConfiguration.Commands;
using Sumo.GUI.Panels.Simulation;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Xunit;

namespace Program.Tests.Panels
{
    /// <summary>The output configuration panel: its chart tabs and the data import.</summary>
    [Collection("Engine")]
    public class MonitorTests : IDisposable
    {
        private PanelHost _host;
        private Monitor _monitor;
        private DyPanelTC _tc;

        public MonitorTests() => Ui.Run(() =>
        {
            // MainForm: the results panel and the simulation panel share the chart tabs
            var env = new BasicEnvironment { OutputSetup = new Monitor(), Simulate = new Sumo.GUI.Panels.Simulation.Simulate() };
            _host = new PanelHost(env);
            _monitor = env.OutputSetup;
            _monitor.Project = _host.Project;
            _monitor.Init(_host.Plant, env.Settings, _host.Engine);
            _tc = _monitor.GetChartTabs();
        });

        public void Dispose() => Ui.Run(() => _host.Dispose());

        /// <summary>
        /// This is a fresh snapshot of the project's saved outputs on each access, so assertions
        /// see the order after every command.
        /// </summary>
        private List<OutputTab> Outputs => _host.Project.Results.Outputs.ToList();

        [Fact]
        public void Add_buttons_are_refused_and_the_tab_commands_add_clone_rename_and_delete_charts() => Ui.Run(() =>
        {
            // Each of the six add buttons is refused once and must create no tab.
            foreach (string button in new[] { "Btn_AddTable_Click", "Btn_AddTimechart_Click", "Btn_AddXYChart_Click", "Btn_AddBarchart_Click", "Btn_AddPiechart_Click", "Btn_AddSankey_Click" })
                PanelHost.Call(_monitor, button, this, EventArgs.Empty);
            Assert.Equal(6, _host.Refused);
            Assert.Equal(0, _tc.TabCount);

            var chart = new TimeChartTab(_host.Project, 10.0);
            new CommandAddOutputTab(_host.Project, chart, _tc).Execute();
            new CommandAddOutputTab(_host.Project, new TableTab(_host.Plant, _host.Engine), _tc).Execute();
            // The clone is appended after the two added tabs, so it lands at index 2 and becomes
            // the selected tab.
            var clone = new CommandCloneOutputTab(_host.Project, chart, _tc);
            clone.Execute();
            Assert.Equal(3, _tc.TabCount);
            Assert.Equal(2, _tc.SelectedIndex);
            OutputTab copy = Outputs[2];
            Assert.IsType<TimeChartTab>(copy);
            // The copy is a new object of the same tab type, not the original tab.
            Assert.NotSame(chart, copy);

            string old = chart.Text;
            var rename = new CommandRenameOutputTab(_host.Project, chart, _tc, "Effluent");
            rename.Execute();
            Assert.Equal("Effluent", chart.Text);
            rename.Undo();
            Assert.Equal(old, chart.Text);

            var delete = new CommandDeleteOutputTab(_host.Project, chart, _tc);
            delete.Execute();
            Assert.DoesNotContain(chart, Outputs);
            // The simulation panel shows the same chart tabs, so it must drop to 2 as well.
            Assert.Equal(2, _host.Project.Environment.Simulate.GetChartTabs().TabCount);
            delete.Undo();
            // the deleted tab comes back at the end
            Assert.Same(chart, Outputs.Last());
            // Undoing the clone after the delete has been undone must remove only the copy.
            clone.Undo();
            Assert.DoesNotContain(copy, Outputs);
        });

        [Fact]
        public void Reordered_tabs_reorder_the_saved_outputs_and_a_dropped_variable_is_refused() => Ui.Run(() =>
        {
            var a = new TimeChartTab(_host.Project, 10.0);
            var b = new TableTab(_host.Plant, _host.Engine);
            new CommandAddOutputTab(_host.Project, a, _tc).Execute();
            new CommandAddOutputTab(_host.Project, b, _tc).Execute();
            // Removing and re-adding the page moves it to the end. The test raises PagesReordered
            // itself, and the saved outputs must then follow the tab order.
            _tc.TabPages.Remove(a);
            _tc.TabPages.Add(a);
            _tc.PagesReordered.Invoke(_tc, EventArgs.Empty);
            Assert.Equal(new OutputTab[] { b, a }, Outputs);

            // a variable dragged from the tree onto the tab strip makes a table through UndoManager
            var data = new DataObject(new VariableItemsArgs(new List<VariableItem>()));
            var enter = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            PanelHost.Call(_monitor, "tc_DragEnter", _tc, enter);
            Assert.Equal(DragDropEffects.Move, enter.Effect);
            var other = new DragEventArgs(new DataObject("text"), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            PanelHost.Call(_monitor, "tc_DragEnter", _tc, other);
            Assert.Equal(DragDropEffects.None, other.Effect);
            // The drop is refused once, and the tab count stays at the two tabs added above.
            PanelHost.Call(_monitor, "tc_DragDrop", _tc, enter);
            Assert.Equal(1, _host.Refused);
            Assert.Equal(2, _tc.TabCount);
        });

        [Fact]
        public void Pasted_measurements_are_read_by_symbol_column_and_unit() => Ui.Run(() =>
        {
            using (var form = new ImportDataTableForm())
            {
                // Columns are tab separated. The header names the data columns between Symbol and
                // Unit. The blank line between V and Q becomes a row with no symbol, while the
                // blank lines at the end add no row.
                ClipboardWrapper.SetText("Symbol\tInfluent\tEffluent\tUnit\r\nV\t100\t2,5\tm3\r\n\r\nQ\t7\r\n\r\n");
                PanelHost.Call(form, "bt_paste_Click", this, EventArgs.Empty);
                Assert.Equal(new[] { "Influent", "Effluent" }, form.Headers);
                Assert.Equal(new[] { "V", null, "Q" }, form.Symbols);
                Assert.Equal(new[] { "m3", null, null }, form.Units);
                // Cells is indexed as [column, row]. Q has no second value, so that cell reads 0
                // and its unit is null.
                Assert.Equal(100, form.Cells[0, 0]);
                Assert.Equal(7, form.Cells[0, 2]);
                Assert.Equal(0, form.Cells[1, 2]);
            }
        });
    }
}
