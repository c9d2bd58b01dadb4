using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Sumo.GUI.Main;
using Sumo.Logic.Plants;
using Sumo.Support.Examples;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Gui
{
    /// <summary>
    /// The main window's panels as the program makes them (InitializeComponent, SplashInit),
    /// then, behind the licence check, the project from Examples/ opened the way the program
    /// opens the one named on its command line.
    /// </summary>
    [Collection("Engine")]
    public class MainWindowPanelTests : IDisposable
    {
        public void Dispose()
        {
            // The start points the undo manager at its core (which refuses every licence).
            UndoManager.Instance.Core = null;
        }

        [Fact]
        public void ExampleProjectOpensIntoEveryPanel()
        {
            MainForm form = SumoStart.MainWindow();
            Assert.Contains("Example plant", SumoStart.Get<ExampleCollection>(form, "_examples").Examples.Keys);

            SumoStart.OpenProject(Path.Combine(SumoStart.Dir, "Examples", "Example plant", "Example plant.sumo"));

            var project = MainForm.CurrentProject;
            Assert.Equal("Example plant", project.Name);
            Assert.Equal("Sumo1", project.Plant.GlobalModel.Name);
            ProcUnit tank = project.Plant.Units.Values.Single(u => u.Name == "T1");
            Assert.Equal("Tank", tank.Shared.CompName);
            Assert.Equal(2, tank.Connectors.Count);

            foreach (string panel in new[] { "dboard", "msetup", "inputconstants", "inputsetup", "monitor", "plantwide", "sim", "_welcome" })
                Assert.True(ReferenceEquals(project.Plant, TableOf(SumoStart.Get<object>(form, panel))), panel + " does not show the opened plant");
        }

        /// <summary>The plant a panel works on (its WorkingTable field).</summary>
        private static WorkingTable TableOf(object panel)
        {
            for (Type t = panel.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(x => x.FieldType == typeof(WorkingTable));
                if (f != null) return (WorkingTable)f.GetValue(panel);
            }
            return null;
        }
    }
}
