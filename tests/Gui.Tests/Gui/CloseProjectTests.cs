using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sumo.GUI.Main;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Gui
{
    /// <summary>
    /// Closing a modified project from the menu, answered with Cancel, keeps the project open
    /// with its handlers, so a later save finishes.
    /// </summary>
    [Collection("Engine")]
    public class CloseProjectTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sumo-close-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            UndoManager.Instance.Core = null;
            Set(SumoStart.MainWindow(), "_demo", true);
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void CancelledCloseThenSaveFinishes()
        {
            MainForm form = SumoStart.MainWindow();
            // What a full licence would set behind the check (demo mode never offers to save).
            Set(form, "_demo", false);
            Directory.CreateDirectory(_dir);
            string file = Path.Combine(_dir, "Example plant.sumo");
            File.Copy(Path.Combine(SumoStart.Dir, "Examples", "Example plant", "Example plant.sumo"), file);
            SumoStart.OpenProject(file);
            // Hidden: the save is awaited by pumping messages on this thread, and painting the
            // opened window from here hangs in libgdiplus.
            form.Hide();
            var project = MainForm.CurrentProject;
            // The example opens with project issues, which turn Save into Save As (a file dialog);
            // the file is named already, so Save writes it.
            Set(form, "_firstSave", false);
            UndoManager.Instance.Execute(new ChangeUnitNameCommand(project, project.Plant.Units.Values.Single(u => u.Name == "T1"), "T9"));
            Assert.True(project.IsProjectModified);

            // The "save changes?" question is closed with its window's close button: Cancel.
            string title = LanguageSupport.Instance().Translate("@TR_GUI_QUIT_TITLE");
            var answer = new Thread(() =>
            {
                for (int i = 0; i < 120 && !X11Windows.Close(title); i++) Thread.Sleep(500);
            });
            answer.Start();
            SumoStart.Call(form, "mi_closeProject_Click", null, EventArgs.Empty);
            answer.Join();
            Assert.Same(project, MainForm.CurrentProject);

            DateTime before = File.GetLastWriteTimeUtc(file);
            SumoStart.Call(form, "mi_save_Click", null, EventArgs.Empty);
            DateTime end = DateTime.Now.AddSeconds(60);
            while (SumoStart.Get<SaveState>(form, "_savestate") != SaveState.None && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.Equal(SaveState.None, SumoStart.Get<SaveState>(form, "_savestate"));
            Assert.NotEqual(before, File.GetLastWriteTimeUtc(file));
            Assert.False(project.IsProjectModified);
        }

        private static void Set(MainForm form, string field, object value) =>
            typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
    }
}
