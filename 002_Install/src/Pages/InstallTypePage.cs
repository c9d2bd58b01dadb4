/*
 * Lets the user choose between installing for the current user ("tome") and for all users ("all").
 * The choice is kept both in the shared StateInfo.Config and in the public AllInstall flag, which
 * the installing step reads to pick the registry hive and the PYTHONPATH scope. Init must run
 * before Paint or ButtonPress, since both use the form and the state it stores. The single static
 * Instance keeps the choice between visits to the page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;

namespace Install.Pages
{
    class InstallTypePage : IPage
    {
        static public InstallTypePage Instance = new InstallTypePage();
        private StateInfo _info;
        private Form1 _form;
        public Boolean AllInstall;

        public void Init(Form1 form, StateInfo info, String config)
        {
            _form = form;
            // On the first Init there is no earlier state, so the default is "tome". On later
            // visits the earlier choice is copied into the new StateInfo, so going back to this
            // page keeps it.
            if (_info == null)
            {
                info.Config = "tome";
            }
            else
            {
                info.Config = _info.Config;
            }
            _info = info;
            _info.NextState = PathPage.Instance;

            // A non-blank config overrides the remembered choice. Only the exact string "all" sets
            // AllInstall; any other non-blank value clears it, and a blank config leaves it
            // unchanged.
            if (!String.IsNullOrWhiteSpace(config))
            {
                AllInstall = config == "all";
                _info.Config = config;
            }
        }


        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {
            // The usable height is split into 3.5 equal bands, and the two options fill the second
            // and third bands. d is 10% of a band and is used as the inner margin around icons,
            // text and buttons.
            float spaceH = _form.ClientRectangle.Height * Utility.UsableHeight / (2 + 1.5f);
            float d = spaceH * 0.1f;

            float radioPosX = _form.ClientRectangle.Width * 0.4f;

            Bitmap bitmap = Utility.GetBitmapWithHeight("user", Utility.User, (int)(spaceH - 4.0f * d));
            gr.DrawImage(bitmap, radioPosX - bitmap.Width - d, spaceH + 2.0f * d);
            bitmap = Utility.GetBitmapWithHeight("userall", Utility.UserAll, (int)(spaceH - 4.0f * d));
            gr.DrawImage(bitmap, radioPosX - bitmap.Width - d, 2.0f*spaceH + 2.0f * d);

            using (Font fntRadio = Utility.GetFont(_form, 3.5f))
            {
                using (StringFormat strFormatRadio = new StringFormat())
                {
                    strFormatRadio.Alignment = StringAlignment.Near;
                    strFormatRadio.LineAlignment = StringAlignment.Center;
                    RectangleF rRadio = new RectangleF(radioPosX, spaceH + 2.0f * d, _form.ClientRectangle.Width * 0.4f, spaceH - 4.0f * d);
                    gr.DrawString(Language.Entry("INSTALLTYPE_TOME"), fntRadio, Utility.TextBrush, rRadio, strFormatRadio);
                    rRadio = new RectangleF(radioPosX, 2.0f * spaceH + 2.0f * d, _form.ClientRectangle.Width * 0.4f, spaceH - 4.0f * d);
                    gr.DrawString(Language.Entry("INSTALLTYPE_ALL"), fntRadio, Utility.TextBrush, rRadio, strFormatRadio);
                }
            }
            // Each button spans from 20% to 80% of the width, so a click on either the icon or the
            // text selects it. Its code is exactly the string that ButtonPress stores, and the
            // button shown as selected is the one matching Config.
            buttons.Add(new RegisteredButton("tome", _form.ClientRectangle.Width * 0.2f, spaceH + d, _form.ClientRectangle.Width * 0.6f, spaceH - 2.0f * d, _info.Config == "tome"));
            buttons.Add(new RegisteredButton("all", _form.ClientRectangle.Width * 0.2f, 2.0f * spaceH + d, _form.ClientRectangle.Width * 0.6f, spaceH - 2.0f * d, _info.Config == "all"));
            _form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Enabled);
        }

        public void ButtonPress(RegisteredButton button)
        {
            _info.Config = button.Code;
            AllInstall = _info.Config == "all";
        }
    }
}
