using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Program.Tests.Gui
{
    /// <summary>
    /// Sumo21.exe started as a user starts it from the install folder, after an unattended install
    /// (in a private HOME, so Mono's registry and the AppData folders are the test's own).
    /// </summary>
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void StartShowsMainWindowThenLicenceWindowWhoseCloseEndsTheProgram()
        {
            using (var run = new Installer.InstallerRun())
            {
                run.Run("config", "1|install|ok|tome|" + run.InstallDir + "#;#" + run.WorkDir, "exitonfinish");

                var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(run.InstallDir, "Sumo21.exe") + "\"")
                {
                    UseShellExecute = false,
                    WorkingDirectory = run.InstallDir,
                };
                psi.EnvironmentVariables["HOME"] = run.Home;
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process sumo = Process.Start(psi))
                {
                    try
                    {
                        // The stand-in core refuses every licence, so the licence window comes up
                        // over the opened main window.
                        Assert.True(WaitFor(() => X11Windows.Titles().Contains("Sumo licence"), 180), "no licence window");
                        Assert.Contains("SUMO", X11Windows.Titles());

                        Assert.True(X11Windows.Close("Sumo licence"));
                        Assert.True(sumo.WaitForExit(60000), "Sumo21.exe still runs after the licence window was closed");
                    }
                    finally
                    {
                        if (!sumo.HasExited) sumo.Kill();
                    }
                }
            }
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(500);
            }
            return false;
        }
    }
}
