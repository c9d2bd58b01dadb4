/*
 * Lets the user pick the installer language from a grid of flags, three per row. The chosen index
 * is stored both in Language.CurrentIndex and, as a string, in the shared state's Config, and the
 * window title is refreshed in the new language. The single static Instance keeps the last choice,
 * so revisiting the page restores it; Init always sets WelcomePage as the next step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Install.Pages
{
    class LanguagePage : IPage
    {
        static public IPage Instance = new LanguagePage();
        private StateInfo _info;
        private Form1 _form;
        public void ButtonPress(RegisteredButton button)
        {
            // Button codes are the language indexes written by Paint, so the code converts
            // straight back to an index. Config keeps the same string for Init to restore later.
            Language.CurrentIndex = Convert.ToInt32(button.Code);
            _form.Text = String.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), "21.0.2");
            _info.Config = button.Code;
        }

        public void Init(Form1 form, StateInfo info, String config)
        {
            _form = form;
            // The first visit starts at "auto"; later visits carry the earlier Config into the new
            // state object.
            if (_info == null)
            {
                info.Config = "auto";
            }
            else
            {
                info.Config = _info.Config;
            }
            _info = info;
            _info.NextState = WelcomePage.Instance;

            // Any value other than blank or "auto" must be a numeric index, because
            // Convert.ToInt32 throws on anything else.
            if (!String.IsNullOrWhiteSpace(config) && config != "auto")
            {
                _info.Config = config;
                Language.CurrentIndex = Convert.ToInt32(config);
                if (form != null)
                {
                    form.Text = String.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), "21.0.2");
                }
            }
        }

        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {        
            Int32 x = 0;
            Int32 y = 0;
            // Rows needed for Length - 1 languages in three columns, rounded up. With 8 entries (7
            // languages): (8 - 2) / 3 + 1 = 3 rows; with 7 entries: 5 / 3 + 1 = 2.
            Int32 rowCount = (Language.Langs.Length - 2 /*0th element is not a real language*/) / 3 + 1;
            float areaHeight = _form.ClientRectangle.Height * Utility.UsableHeight;
            float itemHeight = areaHeight / rowCount;
            float delta = itemHeight / 8f;
            // Cells are square, itemHeight on each side, and xpad centres the three columns
            // horizontally.
            float xpad = (_form.ClientRectangle.Width - itemHeight * 3f) * 0.5f;
			Int32 buttonSize = (int)(itemHeight - delta * 2f);
			float y0 = (areaHeight - rowCount * itemHeight)/2f;
            using (Font fnt = Utility.GetFont(_form, 5))
            {
                using (StringFormat stringFormat = new StringFormat())
                {
                    stringFormat.Alignment = StringAlignment.Center;
                    stringFormat.LineAlignment = StringAlignment.Far;
                    for (Int32 i = 1; i < Language.Langs.Length; i++)
                    {
                        RegisteredButton button = new RegisteredButton(i.ToString(), x * itemHeight + delta + xpad, y * itemHeight + delta + y0, buttonSize, buttonSize, false);
			            buttons.Add(button);
			            gr.DrawImage(Utility.GetBitmap(Language.Langs[i], Language.Flags[i], buttonSize * 4/5, buttonSize*3/5), x * itemHeight + delta + xpad + buttonSize * 0.1f, y * itemHeight + delta + y0 + buttonSize * 0.1f);
			            // The label box starts 20% of the button size into the cell and aligns
			            // text to its bottom edge, which places the name below the flag.
			            gr.DrawString(Language.Langs[i], fnt, Utility.TextBrush, new RectangleF(x * itemHeight + xpad, y * itemHeight + y0 + buttonSize*0.2f, itemHeight, buttonSize), stringFormat);
                        if (Language.Langs[i] == Language.CurrentLanguage)
                        {
                            button.Selected = true;
                        }
                        x++;
                        if (x >= 3)
                        {
                            x = 0;
                            y++;
                        }
                    }
                }
            }
            _form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Enabled);

			
        }
    }
}
