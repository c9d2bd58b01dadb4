using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.InputFields;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Main;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Simulate
{
    /// <summary>
    /// States, scenarios, the user script and the core window, as the Simulate panel
    /// and the Advanced menu run them.
    /// </summary>
    [Collection("Engine")]
    public class SimulateJobTests
    {
        /// <summary>
        /// This is the engine symbol for the V of the first tank.
        /// </summary>
        private const string V = "Sumo__Plant__Tank1__V";

        /// <summary>
        /// Stop time and data interval are both set to 1 on the UI thread, with the unit at index 2
        /// of each list.
        /// </summary>
        private static void OneHour(SimulateHost h)
        {
            h.Ui(() =>
            {
                h.Field<TextBox>("tb_stopTime").Text = "1";
                h.Field<ComboBox>("cb_stunit").SelectedIndex = 2;
                h.Field<TextBox>("tb_dataComm").Text = "1";
                h.Field<ComboBox>("cb_dcunit").SelectedIndex = 2;
            });
        }

        [Fact]
        public void Saved_states_load_back_through_the_panel_and_a_file_that_fails_takes_the_430030_path()
        {
            using (var h = SimulateHost.Begin())
            {
                string states = Path.Combine(h.Project.ProjectDataPath, "mine.ss");
                // V is 250 when the states are saved, and is then changed to 9 so a load becomes
                // visible.
                h.Engine.SendCommand("set " + V + " 250");
                // bt_savestates_Click after its dialog
                h.Engine.SaveSystemState(states, true);
                Assert.True(File.Exists(states));
                h.Engine.SendCommand("set " + V + " 9");

                // A cancelled dialog loads nothing, so V stays at 9.
                h.ClickAnswering("LoadState", DialogResult.Cancel, states);
                Assert.Equal(9, h.Engine.GetCurrentValue(V));

                h.ClickAnswering("LoadState", DialogResult.OK, states);
                // Finished counts completed jobs, and each load below waits for its own increment.
                SimulateHost.WaitFor(() => h.Finished == 1);
                Assert.Equal(250, h.Engine.GetCurrentValue(V));
                Assert.Contains(h.Codes, c => c.StartsWith("530041"));
                Assert.True(h.Panel.HasRun);

                // The missing file must not change V, must add no second 530041 and must raise
                // only a warning.
                h.ClickAnswering("LoadState", DialogResult.OK, Path.Combine(h.Project.ProjectDataPath, "missing.ss"));
                SimulateHost.WaitFor(() => h.Finished == 2);
                Assert.Contains(h.Codes, c => c.StartsWith("430030 states not loaded"));
                Assert.Single(h.Codes, c => c.StartsWith("530041"));
                Assert.Contains(h.Messages, m => m.MessageType == BasicErrorTypes.Warning && m.Message == "@WARNING_CORE");
                Assert.Equal(250, h.Engine.GetCurrentValue(V));
            }
        }

        [Fact]
        public void Stop_time_and_interval_rules_and_a_run_without_a_loaded_model()
        {
            using (var h = SimulateHost.Begin())
            {
                var stop = h.Field<TextBox>("tb_stopTime");
                var comm = h.Field<TextBox>("tb_dataComm");
                // 0.1 ms stop time and a zero interval are refused; a stop time of 0 is allowed
                h.Ui(() => { stop.Text = "0.0001"; h.Field<ComboBox>("cb_stunit").SelectedIndex = 4; comm.Text = "1"; });
                // An invalid stop time turns the box red and makes StopTime NaN.
                Assert.Equal(System.Drawing.Color.Red, h.Ui(() => stop.BackColor));
                Assert.True(double.IsNaN(h.Panel.StopTime));
                h.ClickAnswering("bt_hotstart_Click", DialogResult.OK);
                h.Ui(() => { stop.Text = "0"; comm.Text = "0"; });
                Assert.Equal(System.Drawing.Color.White, h.Ui(() => stop.BackColor));
                Assert.Equal(System.Drawing.Color.Red, h.Ui(() => comm.BackColor));
                Assert.Equal(0, h.Panel.StopTime);
                // The zero interval must keep the cold start from reaching the core, so no 530002
                // code appears and the core is not left busy.
                h.ClickAnswering("bt_coldstart_Click", DialogResult.OK);
                Assert.DoesNotContain(h.Codes, c => c.StartsWith("530002"));
                Assert.False(h.Field<bool>("_coreIsBusy"));

                // the model unloaded: the buttons go off, and a start the core refuses is reported
                h.Engine.UnloadModel();
                Assert.False(h.Ui(() => h.Field<SimulateButton>("bt_hotstart").Enabled));
                OneHour(h);
                // Click calls the handler directly, so it runs even though the button is disabled,
                // and the core's refusal is reported.
                h.Click("bt_hotstart_Click");
                SimulateHost.WaitFor(() => h.Codes.Any(c => c.StartsWith("230002")));
                Assert.Contains(h.Messages, m => m.MessageType == BasicErrorTypes.Error && m.Message == "@ERROR_CORE");

                // built again as a tab switch loads it
                h.Engine.OnBuildFinished(this, new BuildFinishedArgs(h.Project.ModelDllPath, h.Table));
                SimulateHost.WaitFor(() => h.Finished == 1 && h.Ui(() => h.Field<SimulateButton>("bt_hotstart").Enabled));
            }
        }

        [Fact]
        public void Scenario_value_and_user_script_go_to_the_core_with_the_run()
        {
            using (var h = SimulateHost.Begin())
            {
                Parameter v = h.Tank.Parameters.ParameterBySymbol["V"];
                h.Ui(() => h.Panel.ParameterSelection.Add(h.Tank, null, v));
                var tabs = h.Field<DyPanelTC>("tc_scenarios");
                // Adding the parameter gives one scenario tab plus the "+" tab.
                Assert.Equal(2, h.Ui(() => tabs.TabPages.Count));
                VariableSetter setter = h.Ui(() => ((Control)tabs.TabPages[0]).Controls.OfType<VariableSetter>().Single());
                h.Ui(() =>
                {
                    // Validating is invoked by reflection because setting the text alone does not
                    // store the value.
                    var tb = (TextBox)typeof(VariableSetter).GetField("tb_value", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(setter);
                    tb.Text = "44";
                    typeof(VariableSetter).GetMethod("tb_value_Validating", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(setter, new object[] { tb, new CancelEventArgs() });
                });
                // The scenario keeps the value as the text typed, at index 0.
                Assert.Equal("44", h.Panel.ParameterSelection.Parameters[v].GetValue(0));

                h.Ui(() => h.Script.SetText("set " + V + " 33", false));
                OneHour(h);
                h.Click("bt_hotstart_Click");
                SimulateHost.WaitFor(() => h.Finished == 1);
                // the scenario script runs before the user script
                Assert.Equal(33, h.Engine.GetCurrentValue(V));
                // The scenario is written to scenario.scs in the project data folder, and the run
                // records the scenario tab's text.
                Assert.Contains("44", File.ReadAllText(Path.Combine(h.Project.ProjectDataPath, "scenario.scs")));
                Assert.Equal(h.Ui(() => ((Control)tabs.TabPages[0]).Text), h.Panel.LastSimulation.Scenario);

                // With the user script empty, the scenario's 44 is the value left in the core.
                h.Ui(() => h.Script.SetText("", false));
                h.Click("bt_hotstart_Click");
                SimulateHost.WaitFor(() => h.Finished == 2);
                Assert.Equal(44, h.Engine.GetCurrentValue(V));

                // the "+" tab adds a scenario through UndoManager, whose licence gate refuses it
                int refused = 0;
                UndoManager.Instance.LicenseInactive.RegisterProject((s, e) => refused++);
                h.Ui(() => tabs.SelectTab(1, true));
                Assert.Equal(1, refused);
                // The refused add leaves the tab count at 2.
                Assert.Equal(2, h.Ui(() => tabs.TabPages.Count));
                h.Ui(() => h.Panel.ClearControl());
            }
        }

        [Fact]
        public void Core_window_sends_typed_commands_logs_the_answers_and_keeps_the_history()
        {
            using (var h = SimulateHost.Begin())
            {
                // Advanced > core window: a command typed and sent, its answer in the log, the history
                AdvancedCoreWindow w = h.Ui(() => new AdvancedCoreWindow());
                h.Ui(() => { w.Init(h.Core); w.Show(); });
                var tb = (TextBox)typeof(AdvancedCoreWindow).GetField("tb", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
                MethodInfo enter = typeof(AdvancedCoreWindow).GetMethod("tb_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (string cmd in new[] { "set " + V + " 7", "nosuchcommand" })
                    h.Ui(() => { tb.Text = cmd; enter.Invoke(w, new object[] { tb, new KeyPressEventArgs('\r') }); });
                SimulateHost.WaitFor(() => h.Engine.GetCurrentValue(V) == 7);
                var rtb = (Control)typeof(AdvancedCoreWindow).GetField("rtb", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
                SimulateHost.WaitFor(() => h.Ui(() => rtb.Text).Contains("unknown command: nosuchcommand"));
                Assert.Contains("> set " + V + " 7", h.Ui(() => rtb.Text));
                var history = (CommandList)typeof(AdvancedCoreWindow).GetField("_commands", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
                // Prev walks the history from newest to oldest, gives an empty entry after the
                // oldest, and then wraps back to the newest.
                Assert.Equal(new[] { "nosuchcommand", "set " + V + " 7", "", "nosuchcommand" }, new[] { history.Prev(), history.Prev(), history.Prev(), history.Prev() });
                h.Ui(() => w.Close());
                // Close leaves the window neither disposed nor visible.
                Assert.False(h.Ui(() => w.IsDisposed || w.Visible));
            }
        }
    }
}
