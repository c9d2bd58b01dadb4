using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Main {
    /// <summary>
    /// Asked when the program is closed while a simulation runs and the project is modified:
    /// Yes saves the project first, No quits without saving (the core is then force-quit by
    /// the caller), Cancel keeps the program open.
    /// </summary>
    internal class ForceQuitForm : Form {
        private ForceQuitForm(ProtoEngine engine) {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Icon = ImageCache.Icon;
            Text = "Simulation is running";
            ClientSize = new Size(400, 110);

            Label lb_msg = new Label();
            lb_msg.AutoSize = false;
            lb_msg.Bounds = new Rectangle(10, 10, 380, 55);
            lb_msg.Text = string.Format("A simulation is still running (simulation time {0:0.###} d).\n" +
                "Quitting stops it. Do you want to save the project before quitting?", engine.GetCurrentSimTimeInDays());
            Controls.Add(lb_msg);

            Button bt_save = new Button() { Text = "Save and quit", DialogResult = DialogResult.Yes, Bounds = new Rectangle(10, 75, 120, 25) };
            Button bt_quit = new Button() { Text = "Quit", DialogResult = DialogResult.No, Bounds = new Rectangle(140, 75, 120, 25) };
            Button bt_cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(270, 75, 120, 25) };
            Controls.Add(bt_save);
            Controls.Add(bt_quit);
            Controls.Add(bt_cancel);
            AcceptButton = bt_save;
            CancelButton = bt_cancel;
        }

        public static DialogResult Show(ProtoEngine engine) {
            using (ForceQuitForm f = new ForceQuitForm(engine)) {
                return f.ShowDialog();
            }
        }
    }
}
