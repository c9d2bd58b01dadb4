using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Main {
    /// <summary>
    /// Help > About: the logo and the program's version.
    /// </summary>
    internal class AboutForm : Form {
        public AboutForm() {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            Icon = ImageCache.Icon;
            Text = "About " + Constants.Versioning.AppType;

            Image logo = ImageCache.LongLogo;
            // At least 320 pixels wide, so the version label and the OK button fit when the logo
            // is narrow or missing.
            int width = logo != null ? Math.Max(logo.Width, 320) : 320;
            int top = 10;
            if (logo != null) {
                PictureBox pb_logo = new PictureBox();
                pb_logo.Image = logo;
                pb_logo.SizeMode = PictureBoxSizeMode.CenterImage;
                pb_logo.Bounds = new Rectangle(0, 0, width, logo.Height);
                Controls.Add(pb_logo);
                top = logo.Height + 10;
            }

            Label lb_version = new Label();
            lb_version.AutoSize = false;
            lb_version.TextAlign = ContentAlignment.MiddleCenter;
            lb_version.Bounds = new Rectangle(0, top, width, 20);
            lb_version.Text = Constants.Versioning.AppType + " " + Constants.Versioning.VersionNumber;
            Controls.Add(lb_version);

            Button bt_ok = new Button();
            bt_ok.Text = "OK";
            bt_ok.DialogResult = DialogResult.OK;
            // Centred horizontally; with a width of 320 the button starts at x = 120.
            bt_ok.Bounds = new Rectangle((width - 80) / 2, top + 30, 80, 25);
            Controls.Add(bt_ok);
            AcceptButton = bt_ok;
            // Both Enter and Esc close the dialog with OK.
            CancelButton = bt_ok;

            // The button starts at top + 30 and is 25 high, which leaves a 10-pixel bottom margin.
            ClientSize = new Size(width, top + 65);
        }
    }
}
