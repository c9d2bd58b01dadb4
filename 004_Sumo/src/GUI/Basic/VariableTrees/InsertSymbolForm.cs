using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sumo.Logic.SystemCodes;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Basic.VariableTrees {
    /// <summary>
    /// Picker for the special characters that variable names may hold (the human side of the
    /// system code's Sumoconv table, e.g. Greek letters). A click raises InsertSymbol with the
    /// character and closes the window. Init must run once the system code is parsed.
    /// </summary>
    internal class InsertSymbolForm : Form {
        private static List<string> _symbols = new List<string>();

        public Event<StringEventArgs> InsertSymbol = new Event<StringEventArgs>(false);

        public static void Init(ISystemCode systemcode) {
            _symbols = systemcode.SumoConv.Keys.Where(k => !string.IsNullOrEmpty(k)).Distinct().ToList();
        }

        public InsertSymbolForm() {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Insert symbol";
            ClientSize = new Size(330, 200);

            FlowLayoutPanel fp_symbols = new FlowLayoutPanel();
            fp_symbols.Dock = DockStyle.Fill;
            fp_symbols.AutoScroll = true;
            foreach (string symbol in _symbols) {
                Button bt = new Button();
                bt.Text = symbol;
                bt.Size = new Size(36, 30);
                bt.Click += bt_symbol_Click;
                fp_symbols.Controls.Add(bt);
            }
            Controls.Add(fp_symbols);
        }

        private void bt_symbol_Click(object sender, EventArgs e) {
            InsertSymbol.Invoke(this, new StringEventArgs(((Button)sender).Text));
            DialogResult = DialogResult.OK;
        }
    }
}
