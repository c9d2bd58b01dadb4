using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Main {
    /// <summary>
    /// Debug window listing key/value pairs (Debug menu, unit information).
    /// </summary>
    internal class DebugTableForm : Form {
        private readonly DataGridView dgv;

        public DebugTableForm() {
            Icon = ImageCache.Icon;
            Text = "Debug";
            ClientSize = new Size(600, 400);

            dgv = new DataGridView();
            dgv.Dock = DockStyle.Fill;
            // Display only: no editing and no empty new-row line.
            dgv.ReadOnly = true;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.RowHeadersVisible = false;
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgv.Columns.Add("key", "Key");
            dgv.Columns.Add("value", "Value");
            Controls.Add(dgv);
        }

        /// <summary>
        /// Replaces all rows. A null list throws at the foreach.
        /// </summary>
        public void SetDataSource(List<KeyValuePair<string, string>> items) {
            dgv.Rows.Clear();
            foreach (KeyValuePair<string, string> item in items)
                dgv.Rows.Add(item.Key, item.Value);
        }
    }
}
