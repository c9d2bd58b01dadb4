/*
 * Runs the licence step of the installer. Init records the next state and a config string, and
 * when a form is given it places a read-only rich text box of licence text in the form's client
 * area. Paint draws a title and a review caption, then the control buttons, then an accept label.
 * It registers that label's area as a "NEXT" button. Paint reads _form, so Init must have run with
 * a non-null form before Paint is called.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Install.Pages
{
    internal class EULAPage : IPage
    {
        /// <summary>
        /// This is one shared instance, so the text box field below belongs to it and every Init
        /// call configures the same control.
        /// </summary>
        public static IPage Instance = new EULAPage();
        private StateInfo _info;
        private Form1 _form;
        private RichTextBox rtb = new RichTextBox();

        public void Init(Form1 form, StateInfo info, string config)
        {
            _form = form;
            _info = info;

            // The next state and Config are set before the form check, so a call with a null form
            // still advances the installer. Config stays "ok" unless the given string has
            // non-whitespace text.
            _info.NextState = InstallTypePage.Instance;
            _info.Config = "ok";
            if (!string.IsNullOrWhiteSpace(config))
                _info.Config = config;

            // With no form, only the state is updated and no control is created or placed.
            if (form == null)
                return;

            rtb.Font = Utility.GetFont(_form, 3f);
            rtb.ReadOnly = true;
            rtb.BorderStyle = BorderStyle.Fixed3D;
            rtb.BackColor = SumoSettings.CommonColors.Col_Back;
            rtb.LinkClicked += Rtb_LinkClicked;
            rtb.Text = Language.EULA[Language.CurrentIndex];
            form.Controls.Add(rtb);
            // The box is placed by fractions of the client area, with 13% margins on the left and
            // right and rows from 20% down to 72% down. On an 800x600 client area it gets left
            // 104, width 592, top 120 and height 312.
            rtb.Left = (int) (_form.ClientRectangle.Width * 0.13f);
            rtb.Top = (int) (_form.ClientRectangle.Height * 0.2f);
            rtb.Width = (int) (_form.ClientRectangle.Width * 0.74f);
            rtb.Height = (int) (_form.ClientRectangle.Height * 0.52f);
        }

        private void Rtb_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // The clicked link text is handed to the shell, which opens it with the default
            // handler.
            System.Diagnostics.Process.Start(e.LinkText);
        }

        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {
            using (Font font = Utility.GetFont(_form, 4f))
            {
                using (Font minifont = Utility.GetFont(_form, 3.5f))
                {
                    using (StringFormat format = new StringFormat())
                    {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;

                        // The rectangle starts 13% across and 5% down but keeps the full client
                        // size, so the title is not clipped.
                        RectangleF rect = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
                        gr.DrawString(Language.Entry("LICENSE_TITLE"), font, Utility.TextBrush, rect, format);

                        rect = new RectangleF(_form.ClientRectangle.Width * 0.15f, _form.ClientRectangle.Height * 0.12f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
                        gr.DrawString(Language.Entry("LICENSE_REVIEW"), minifont, Utility.TextBrush, rect, format);
                        _form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Disabled);
                    }
                }
            }

            using (Font bottomFont = Utility.GetFont(_form, 3.5f))
            {
                float bottomRowY = _form.ClientRectangle.Height * 0.9f;
                string button = Language.Entry("LICENSE_ACCEPT");
                SizeF size = gr.MeasureString(button, bottomFont);
                float bottomX = _form.ClientRectangle.Width * 0.05f;
                // The hit area is padded by 10% of the text height on every side. With a text
                // height of 20 the padding is 2, so the button box starts 2 px up and left and is
                // 4 px larger each way.
                float dist = size.Height * 0.1f;
                gr.DrawString(button, bottomFont, Utility.TextBrush, bottomX, bottomRowY);
                RegisteredButton bB = new RegisteredButton("NEXT", bottomX - dist, bottomRowY - dist, size.Width + 2 * dist, size.Height + 2 * dist, false);
                buttons.Add(bB);
            }
        }

        public void ButtonPress(RegisteredButton button)
        {
        }
    }
}
