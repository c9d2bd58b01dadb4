/*
 * Menu entry created by SumoMenu.AddMenuItem that plugins can check, uncheck and subscribe to. Its
 * text is registered with LanguageSupport under the given text instead of being set directly. Each
 * click raises Clicked, so only plugins registered in SumoAPI.Plugins can receive it.
 */
using System;
using System.Windows.Forms;
using Sumo.Support.Conversion;

namespace Sumo.SumoExport
{
    public class SumoMenuItem
    {
        internal ToolStripMenuItem _tsmi;

        public string Name
        {
            get { return _tsmi.Name; }
        }

        public string Text
        {
            get { return _tsmi.Text; }
        }

        public bool Checked
        {
            get { return _tsmi.Checked; }
            set { _tsmi.Checked = value; }
        }
        public SumoEvent<SumoVoid> Clicked { get; private set; }

        internal SumoMenuItem(SumoAPI api, string name, string text)
        {
            _tsmi = new ToolStripMenuItem();
            _tsmi.Name = name;
            LanguageSupport.Instance().AddControl(_tsmi, LanguageSupport.MenuItemText, text);
            Clicked = new SumoEvent<SumoVoid>(api);
            _tsmi.Click += _tsmi_Click;
        }

        void _tsmi_Click(object sender, EventArgs e)
        {
            Clicked.Raise(SumoVoid.Instance);
        }
    }
}
