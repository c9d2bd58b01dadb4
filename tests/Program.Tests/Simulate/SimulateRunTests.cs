using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.GUI.Basic.Buttons;
using Xunit;

namespace Program.Tests.Simulate
{
    /// <summary>
    /// The Simulate panel's runs through its own button handlers, the engine and the stand-in core.
    /// </summary>
    [Collection("Engine")]
    public class SimulateRunTests
    {
        /// <summary>
        /// The cold start must bring V back to the 100 mapped to initial conditions, not keep the
        /// 250 set after maptoic.
        /// </summary>
        private const string V = "Sumo__Plant__Tank1__V";

        /// <summary>
        /// Unit indices as the runs below use them: stop unit 0 is a week, 1 days, 2 hours;
        /// communication unit 2 is hours, 4 seconds.
        /// </summary>
        private static void Times(SimulateHost h, string stop, int stopUnit, string comm, int commUnit)
        {
            // WinForms controls are set through Ui so they are touched only on the thread that
            // owns them.
            h.Ui(() =>
            {
                h.Field<TextBox>("tb_stopTime").Text = stop;
                h.Field<ComboBox>("cb_stunit").SelectedIndex = stopUnit;
                h.Field<TextBox>("tb_dataComm").Text = comm;
                h.Field<ComboBox>("cb_dcunit").SelectedIndex = commUnit;
            });
        }

        [Fact]
        public void Dynamic_run_cold_start_hot_start_pause_and_continue_to_the_stop_time()
        {
            using (var h = SimulateHost.Begin())
            {
                // Hot start is already enabled before any run has been made.
                Assert.True(h.Ui(() => h.Field<SimulateButton>("bt_hotstart").Enabled));

                // maptoic takes V as 100 into the initial conditions; the later 250 changes only
                // the current value.
                h.Engine.SendCommand("set " + V + " 100; maptoic; set " + V + " 250");
                h.Click("bt_coldstart_Click");
                SimulateHost.WaitFor(() => h.Finished == 1);
                Assert.Equal("Cold start", h.Panel.LastSimulation.StartType);
                Assert.Equal(0, h.Engine.GetCurrentSimTimeInDays());
                Assert.Equal(100, h.Engine.GetCurrentValue(V));

                // 2 days in hours
                Times(h, "2", 1, "1", 2);
                h.Click("bt_hotstart_Click");
                SimulateHost.WaitFor(() => h.Finished == 2);
                Assert.Equal(2.0, h.Engine.GetCurrentSimTimeInDays());
                Assert.Equal("Hot start", h.Panel.LastSimulation.StartType);
                // Wait for the states file and the re-enabled button before the next click, or
                // that click may come while this run is still being wound up.
                SimulateHost.WaitFor(() => File.Exists(h.Project.GetSystemStatesPathInvariant("dynamic")));
                SimulateHost.WaitFor(() => h.Ui(() => h.Field<SimulateButton>("bt_hotstart").Enabled));

                // a week in seconds runs long enough to be paused
                Times(h, "1", 0, "1", 4);
                h.Click("bt_hotstart_Click");
                // Pause only once the run is seen running; an earlier click could come before it
                // begins.
                SimulateHost.WaitFor(() => h.Ui(() => h.Field<bool>("_isRunning")));
                h.Click("bt_pause_Click");
                // Finished stays at 2, so a paused run does not count as finished.
                SimulateHost.WaitFor(() => h.Codes.Any(c => c.StartsWith("530003")) && !h.Ui(() => h.Field<bool>("_isRunning")));
                double paused = h.Engine.GetCurrentSimTimeInDays();
                Assert.True(paused < 7, paused.ToString());
                Assert.Equal(2, h.Finished);

                // continue to 8 days in hours
                Times(h, "8", 1, "1", 2);
                // On a paused run the pause button continues it, up to the new stop time of 8
                // days.
                h.Click("bt_pause_Click");
                SimulateHost.WaitFor(() => h.Finished == 3);
                Assert.Equal("Continue", h.Panel.LastSimulation.StartType);
                // Compared to six decimals because the time is built up from hourly steps.
                Assert.Equal(8.0, h.Engine.GetCurrentSimTimeInDays(), 6);
            }
        }
            [Fact]
        public void Steady_state_start_runs_steady_then_the_dynamic_run_and_the_algebraic_run_stops_at_zero()
        {
            using (var h = SimulateHost.Begin())
            {
                Times(h, "3", 2, "1", 2);
                h.Click("bt_steadystatestart_Click");
                // A steady-state start finishes twice: the steady run, then the dynamic run after
                // it.
                SimulateHost.WaitFor(() => h.Finished == 2);
                Assert.Contains(h.Codes, c => c == "530020 mode: steady");
                Assert.Equal("dynamic", h.Engine.RunningMode);
                // 3 hours is 3 / 24 = 0.125 days.
                Assert.Equal(3 / 24.0, h.Engine.GetCurrentSimTimeInDays(), 6);
                Assert.Equal("Hot start", h.Panel.LastSimulation.StartType);
                SimulateHost.WaitFor(() => File.Exists(h.Project.GetSystemStatesPathInvariant("steady")));
                SimulateHost.WaitFor(() => h.Ui(() => h.Field<SimulateButton>("bt_hotstart").Enabled));

                // the algebraic tab is off for an integrated model; its run as the handler starts it
                Assert.False(h.Ui(() => h.Field<Control>("pn_algebraic").Enabled));
                h.Click("bt_startalgebraic_Click");
                SimulateHost.WaitFor(() => h.Finished == 3);
                Assert.Equal("algebraic", h.Engine.RunningMode);
                // The algebraic run has a stop time of zero, and its history shows the stop time
                // as "-".
                Assert.Equal(0, h.Engine.GetStopTimeInDays());
                Assert.Equal("Algebraic", h.Panel.LastSimulation.StartType);
                Assert.Equal("-", h.Panel.LastSimulation.StopTime);
            }
        }
    }
}
