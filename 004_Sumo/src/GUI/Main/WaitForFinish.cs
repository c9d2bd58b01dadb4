using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Main {
    /// <summary>
    /// Modal "please wait" window shown while a save is still running when the program closes.
    /// Quit, called when the save has finished (from any thread), closes it.
    /// </summary>
    internal class WaitForFinish : Form {
        private bool _quit;

        public WaitForFinish() {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Icon = ImageCache.Icon;
            Text = "Sumo";
            ClientSize = new Size(320, 60);

            Label lb_wait = new Label();
            lb_wait.AutoSize = false;
            lb_wait.Dock = DockStyle.Fill;
            lb_wait.TextAlign = ContentAlignment.MiddleCenter;
            lb_wait.Text = "Please wait until the project has been saved...";
            Controls.Add(lb_wait);

            Shown += WaitForFinish_Shown;
        }

        public void Quit() {
            if (IsHandleCreated && InvokeRequired) {
                BeginInvoke((MethodInvoker)Quit);
                return;
            }
            _quit = true;
            if (Visible)
                Close();
        }

        private void WaitForFinish_Shown(object sender, EventArgs e) {
            if (_quit)
                Close();
        }
    }
}
