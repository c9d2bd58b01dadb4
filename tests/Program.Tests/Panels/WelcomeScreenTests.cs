using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.GUI.Panels.WelcomeToSumo;
using Sumo.Support.Examples;
using Sumo.Logic.Projects;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Xunit;

namespace Program.Tests.Panels
{
    /// <summary>The welcome page: recent projects, new/open and the examples.</summary>
    [Collection("Engine")]
    public class WelcomeScreenTests : IDisposable
    {
        private PanelHost _host;
        private WelcomeScreen _welcome;
        /// <summary>
        /// Each test instance gets its own temporary folder, and Dispose deletes it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "welcome_" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _opened = new List<string>();

        public WelcomeScreenTests() => Ui.Run(() =>
        {
            Directory.CreateDirectory(_dir);
            _host = new PanelHost();
            _welcome = new WelcomeScreen();
            _welcome.Init(_host.Plant);
            // Every recent-project open is recorded by its message, which the tests compare
            // against file paths.
            _welcome.WE_RecentProject.RegisterPermanent((s, e) => _opened.Add(e.Message));
        });

        public void Dispose() => Ui.Run(() =>
        {
            _host.Dispose();
            Directory.Delete(_dir, true);
        });

        [Fact]
        public void Recent_projects_that_exist_become_buttons_that_open_them() => Ui.Run(() =>
        {
            string kept = Path.Combine(_dir, "Plant A.sumo");
            // An empty file is enough, since only its existence is checked.
            File.WriteAllText(kept, "");
            // gone.sumo is never created, so it must be skipped and leave a single button.
            _welcome.FillRecentProjects(new List<string> { kept, Path.Combine(_dir, "gone.sumo") });
            Control button = Assert.Single(_welcome.GetRecentProject().Keys);
            Assert.Equal(kept, _welcome.GetRecentProject()[button]);
            // The button is passed as the sender. The path opened is the one the page mapped to
            // that button.
            PanelHost.Call(_welcome, "lb_name_Click", button, EventArgs.Empty);
            Assert.Equal(new[] { kept }, _opened);

            // a recent list that could not be read leaves the page empty with a warning
            var warnings = new List<SumoMessage>();
            TextBroadcaster.BroadcastingMsg.RegisterProject((s, e) => warnings.Add(e.Message));
            // A null list stands for a recent list that could not be read.
            _welcome.FillRecentProjects(null);
            Assert.Empty(_welcome.GetRecentProject());
            Assert.Equal(BasicErrorTypes.Warning, Assert.Single(warnings).MessageType);
        });

        [Fact]
        public void New_open_examples_and_dropped_files_raise_the_page_events() => Ui.Run(() =>
        {
            int news = 0, opens = 0;
            _welcome.WE_NewProject.RegisterPermanent((s, e) => news++);
            _welcome.WE_OpenProject.RegisterPermanent((s, e) => opens++);
            PanelHost.Call(_welcome, "bt_new_Click", this, EventArgs.Empty);
            PanelHost.Call(_welcome, "bt_open_Click", this, EventArgs.Empty);
            Assert.Equal(1, news);
            Assert.Equal(1, opens);

            // The example sits in a folder with the same name as its .sumo file.
            Directory.CreateDirectory(Path.Combine(_dir, "Two tanks"));
            string example = Path.Combine(_dir, "Two tanks", "Two tanks.sumo");
            File.WriteAllText(example, "");
            var examples = new ExampleCollection();
            examples.LoadExamples(_dir, Path.Combine(_dir, "viewed"));
            _welcome.SetExamples(examples);
            Control pn_examples = PanelHost.Field<Control>(_welcome, "pn_examples");
            Control button = pn_examples.Controls.Cast<Control>().Single(c => c.Tag is Example);
            // Clicking an example raises the recent-project event with the example's path, which
            // is why it appears in _opened.
            PanelHost.Call(_welcome, "example_Click", button, EventArgs.Empty);

            // only .sumo files dropped on the recent list are opened
            var data = new DataObject("FileNameW", new[] { Path.Combine(_dir, "b.SUMO"), Path.Combine(_dir, "notes.txt") });
            var drop = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            PanelHost.Call(_welcome, "pn_recent_DragEnter", this, drop);
            Assert.Equal(DragDropEffects.Move, drop.Effect);
            PanelHost.Call(_welcome, "pn_recent_DragDrop", this, drop);
            // The example comes first because it was opened before the drop.
            Assert.Equal(new[] { example, Path.Combine(_dir, "b.SUMO") }, _opened);
        });
    }
}
