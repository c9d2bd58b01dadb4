using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Main {
    /// <summary>
    /// Borderless window centred on a screen: the start-up splash (with the logo) and the
    /// "loading project" window (without an image). It shows the last message and progress
    /// passed to project_LoadingEvent; in project mode it closes when the progress reaches
    /// Constants.Loading.LoadingFinished.
    /// </summary>
    internal class LoadingForm : Form {
        private readonly Image _image;
        private readonly Label lb_info;
        private readonly ProgressBar pb_progress;
        private BasicProject _project;
        private bool _finished;

        public LoadingForm(Screen screen, Image image, bool showProgress) {
            _image = image;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.White;
            Icon = ImageCache.Icon;
            Text = "Sumo";

            int width = image != null ? Math.Max(image.Width, 300) : 400;
            int height = image != null ? image.Height + 50 : 70;
            ClientSize = new Size(width, height);

            lb_info = new Label();
            lb_info.AutoSize = false;
            lb_info.Bounds = new Rectangle(10, height - 45, width - 20, 18);
            lb_info.Text = image == null ? "Loading project..." : "";
            Controls.Add(lb_info);

            pb_progress = new ProgressBar();
            pb_progress.Bounds = new Rectangle(10, height - 22, width - 20, 12);
            pb_progress.Minimum = 0;
            pb_progress.Maximum = 100;
            pb_progress.Visible = showProgress;
            Controls.Add(pb_progress);

            Rectangle area = screen.WorkingArea;
            Location = new Point(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height) / 2);
            VisibleChanged += LoadingForm_Shown;
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (_image != null)
                e.Graphics.DrawImage(_image, (ClientSize.Width - _image.Width) / 2, 0, _image.Width, _image.Height);
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        /// <summary>
        /// Shows the text (when not empty) and the progress (when not -1). May come from any thread.
        /// </summary>
        public void project_LoadingEvent(object sender, ProgressEventArgs e) {
            if (InvokeRequired) {
                BeginInvoke((MethodInvoker)(() => project_LoadingEvent(sender, e)));
                return;
            }
            if (!string.IsNullOrEmpty(e.Message))
                lb_info.Text = e.Message;
            if (e.Progress >= 0)
                pb_progress.Value = Math.Min(e.Progress, pb_progress.Maximum);

            if (_project != null && e.Progress >= Constants.Loading.LoadingFinished) {
                _project.LoadingEvent.Unregister(project_LoadingEvent);
                _project = null;
                _finished = true;
                // Not Close(): that is ignored while a message box of the loader thread disables
                // this window.
                if (Visible)
                    DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Shows this window modally until the project reports that loading finished (or aborted).
        /// </summary>
        public void ShowLoadingProject(BasicProject project) {
            // The handle must exist before the loader thread posts its progress here.
            IntPtr handle = Handle;
            _finished = false;
            lb_info.Text = "Loading project...";
            pb_progress.Value = 0;
            _project = project;
            project.LoadingEvent.RegisterProject(project_LoadingEvent);
            ShowDialog();
        }

        private void LoadingForm_Shown(object sender, EventArgs e) {
            if (_finished && Visible)
                DialogResult = DialogResult.Cancel;
        }
    }
}
