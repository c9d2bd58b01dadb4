using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Main;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Gui
{
    /// <summary>
    /// Behind the licence check: a file that is not a project is refused the way a failed load
    /// is (message, loading window closed, a new project), and a project opens after it.
    /// </summary>
    [Collection("Engine")]
    public class OpenNotAProjectTests : IDisposable
    {
        public void Dispose()
        {
            UndoManager.Instance.Core = null;
        }

        [Fact]
        public void FileThatIsNoProjectIsRefusedThenAProjectOpens()
        {
            MainForm form = SumoStart.MainWindow();
            var loading = SumoStart.Get<LoadingForm>(form, "form_loading");
            string bad = Path.Combine(Path.GetTempPath(), "x" + Guid.NewGuid().ToString("N") + ".sumo");
            File.WriteAllText(bad, "not a project");
            bool message = false, loadingLeftOpen = false;
            DateTime end = DateTime.Now.AddSeconds(60);
            // The user closes the error message; a loading window still up after 15 s is ended.
            var user = new Thread(() =>
            {
                while (!message && DateTime.Now < end)
                    if (!(message = X11Windows.Close("Fatal Error"))) Thread.Sleep(200);
            });
            user.Start();
            var guard = new System.Windows.Forms.Timer { Interval = 15000 };
            guard.Tick += (s, e) => { guard.Stop(); loadingLeftOpen = loading.Visible; loading.DialogResult = DialogResult.Cancel; };
            guard.Start();
            // As under a debugger on Windows: a control touched from a thread that did not make it throws.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                SumoStart.OpenProject(bad);
                while (MainForm.CurrentProject == null || SumoStart.Get<bool>(form, "_loadingFile") || user.IsAlive)
                {
                    Assert.True(DateTime.Now < end, "the refused load did not end");
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                guard.Stop();
                end = DateTime.Now;
                user.Join();
                File.Delete(bad);
            }
            Assert.True(message, "no message");
            Assert.False(loadingLeftOpen, "the loading window stayed open");
            Assert.Equal("Unnamed_plant", MainForm.CurrentProject.Name);
            Assert.False(SumoStart.Get<BasicDrawingBoard>(form, "_basicDrawingBoard").DoNotRefresh);

            SumoStart.OpenProject(Path.Combine(SumoStart.Dir, "Examples", "Example plant", "Example plant.sumo"));
            Assert.Equal("Example plant", MainForm.CurrentProject.Name);
        }
    }
}
