using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Program.Tests.Gui
{
    /// <summary>
    /// Sumo.exe started as a user starts it, after the installer wrote its keys (in a private
    /// HOME, so Mono's registry and the AppData folders are the test's own).
    /// </summary>
    [Collection("Engine")]
    public class StartTests
    {
        private static string SumoDir => AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void StartShowsMainWindowThenLicenceWindowWhoseCloseEndsTheProgram()
        {
            string home = Path.Combine(Path.GetTempPath(), "sumo-start-" + Guid.NewGuid().ToString("N"));
            try
            {
                WriteRegistryValue(home, "paths", "INST", SumoDir);
                WriteRegistryValue(home, "core", "buildPath", SumoDir);
                WriteRegistryValue(home, "paths", "License", Path.Combine(SumoDir, "demo.dynlic"));

                var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(SumoDir, "Sumo.exe") + "\"")
                {
                    UseShellExecute = false,
                    WorkingDirectory = SumoDir,
                };
                psi.EnvironmentVariables["HOME"] = home;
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
                        Assert.True(sumo.WaitForExit(60000), "Sumo.exe still runs after the licence window was closed");
                    }
                    finally
                    {
                        if (!sumo.HasExited) sumo.Kill();
                    }
                }
            }
            finally
            {
                if (Directory.Exists(home)) Directory.Delete(home, true);
            }
        }

        /// <summary>A value as Mono keeps it for HKCU\SOFTWARE\Zenlania\Sumo21\&lt;key&gt;.</summary>
        private static void WriteRegistryValue(string home, string key, string name, string value)
        {
            string dir = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "zenlania", "sumo21", key);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "values.xml");
            string entries = File.Exists(file) ? File.ReadAllText(file).Replace("<values>", "").Replace("</values>", "") : "";
            entries += string.Format("<value name=\"{0}\" type=\"string\">{1}</value>\n", name, System.Security.SecurityElement.Escape(value));
            File.WriteAllText(file, "<values>\n" + entries + "</values>\n");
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
