using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.Plugins;
using Sumo.Plugins.Testing;
using Sumo.Support.Initialization;
using Xunit;

namespace Program.Tests.Plugins
{
    /// <summary>
    /// The Testing plug-in's verdict and report. Loading, building and running each test project goes
    /// through the main window (LoadNewProject, the Simulate tab buttons), so the test hands the plug-in
    /// its finished runs and its main form the way GUILoaded and the run would.
    /// </summary>
    [Collection("Plugins")]
    public class TestingPluginTests : IDisposable
    {
        private static readonly BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        public void Dispose()
        {
            ClosedWindows.DropHandlers();
            GlobalSumo.CommandLineArguments.IniOverride = null;
        }

        private static object Call(TestingMain testing, string method, params object[] args)
        {
            return typeof(TestingMain).GetMethod(method, Private).Invoke(testing, args);
        }

        private static void Set(TestingMain testing, string field, object value)
        {
            typeof(TestingMain).GetField(field, Private).SetValue(testing, value);
        }

        /// <summary>One finished run: the result TSV compared to the reference, the row written to lasttest.txt.</summary>
        private static TestEntry Run(TestingMain testing, string name, string result, out bool valuesOk)
        {
            string data = Path.Combine(PluginHost.Data, "Testing");
            var entry = new TestEntry(name);
            entry.Entry.ReferenceHeaders = Path.Combine(data, "tsvheaders.tsv");
            entry.Entry.ReferenceTSV = Path.Combine(data, "reference.tsv");
            entry.Entry.ResultTSV = Path.Combine(data, result);
            ((List<TestEntry>)typeof(TestingMain).GetField("_testentries", Private).GetValue(testing)).Add(entry);
            Set(testing, "_currentEntry", entry);
            Set(testing, "_currentRun", entry.Entry);
            valuesOk = (bool)Call(testing, "CheckTSVValues");
            Call(testing, "FinishedThisRun", true, valuesOk);
            return entry;
        }

        [Fact]
        public void Results_are_compared_to_the_reference_and_the_report_is_written()
        {
            string dir = PluginHost.NewDir("testing");
            string output = Path.Combine(dir, "out");
            var settings = PluginHost.Start(dir, "WorkingDirectory=" + dir,
                "Testing_InputDirectory=" + Path.Combine(dir, "in"), "Testing_OutputDirectory=" + output);
            var testing = PluginList.Testing;
            Assert.Contains(testing, PluginList.Plugins);
            Set(testing, "_outputpath", output);
            Directory.CreateDirectory(output);

            // the last rows count: 0.05 against 0.1 passes (differs by less than 0.1), pH 7.2 against 7.0 fails (0.1 or more)
            var bad = Run(testing, "bad.sumo", "result_bad.tsv", out bool badOk);
            Assert.False(badOk);
            Assert.Equal("red", bad.Entry.PassedColor);
            Assert.Contains("<td>Sumo__Plant__Effluent__pH</td>", bad.Entry.Passed);
            Assert.DoesNotContain("SNHx", bad.Entry.Passed);
            Assert.Equal("", bad.Entry.Notes);

            // columns are found by name in either order; within 10 % passes
            var ok = Run(testing, "ok.sumo", "result_ok.tsv", out bool okOk);
            Assert.True(okOk);
            Assert.Equal("OK", ok.Entry.Passed);
            Assert.Equal(ok.GetTestResultRow(), File.ReadAllText(Path.Combine(output, "lasttest.txt")).Trim());

            // a session over an empty input folder writes the report of the runs and closes the main form
            var mainform = new MainForm(settings, null, new ProtoEngine(settings, new SumoCore()));
            Assert.NotEqual(IntPtr.Zero, mainform.Handle);
            Set(testing, "_mainform", mainform);
            bool closed = false;
            mainform.FormClosed += (s, e) => closed = true;
            testing.Execute(null, false);
            PluginHost.Pump(() => closed);
            Assert.True(closed);
            string html = File.ReadAllText(Path.Combine(output, "Dynamic", "testresults.html"));
            Assert.Contains(bad.GetTestResultRow(), html);
            Assert.Contains(ok.GetTestResultRow(), html);
            Assert.Equal("1/2/2", File.ReadAllText(Path.Combine(output, "Dynamic", "tldr.txt")).Trim());
            mainform.Dispose();
        }

        [Fact]
        public void A_result_of_the_opposite_sign_to_the_reference_fails()
        {
            string dir = PluginHost.NewDir("testing");
            PluginHost.Start(dir, "WorkingDirectory=" + dir);
            var testing = PluginList.Testing;
            string data = Path.Combine(PluginHost.Data, "Testing");
            var entry = new TestEntry("sign.sumo");
            entry.Entry.ReferenceHeaders = Path.Combine(data, "tsvheaders.tsv");
            entry.Entry.ReferenceTSV = Path.Combine(data, "reference.tsv");
            entry.Entry.ResultTSV = Path.Combine(data, "result_sign.tsv");
            Set(testing, "_currentRun", entry.Entry);

            // SNHx -0.1 against the reference 0.1: neither is 1.1 times the other, yet they differ by 0.2
            Assert.False((bool)Call(testing, "CheckTSVValues"));
            Assert.Equal("red", entry.Entry.PassedColor);
            Assert.Contains("<td>Sumo__Plant__Effluent__SNHx</td>", entry.Entry.Passed);
        }
    }
}
