/*
 * Dialog that reads tab-separated text from the clipboard. The first row must start with a Symbol
 * cell and end with a Unit cell. Each later row is parsed into a symbol, one number per value
 * column and a unit, which fill the public arrays and show in the read-only grid. The OK button is
 * enabled only after a paste passes every check. It closes the dialog with OK, and the caller then
 * reads Headers, Cells, Symbols and Units.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;

namespace Sumo.GUI.Charts.Tables
{
    partial class ImportDataTableForm : Form
    {
        public string[] Headers;
        /// <summary>
        /// Indexed as [column, row]: columns match Headers, and rows match Symbols and Units.
        /// </summary>
        public double[,] Cells;
        public string[] Symbols;
        public string[] Units;

        public ImportDataTableForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each failed check calls this and returns before the grid or the arrays are cleared, so
        /// data from an earlier successful paste stays in place.
        /// </summary>
        private void MessageError(string msg, params string[] args)
        {
            SumoMessageBox.Show(
                LanguageSupport.Instance().Translate(msg, args),
                LanguageSupport.Instance().Translate("@TR_DATAINPUT_INFORMATIONTITLE"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
        }

        private void bt_paste_Click(object sender, EventArgs e)
        {
            if (!ClipboardWrapper.ContainsText())
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            // Carriage returns are dropped so that Windows line ends split cleanly on '\n'.
            string ctext = ClipboardWrapper.GetText(true).Replace("\r", "");
            if (ctext == "")
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            string[] crows = ctext.Split('\n');
            // Needs a header row plus at least one more line.
            if (crows == null || crows.Length < 2 || crows[0] == "")
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            string[] cols = crows[0].Split('\t');
            if (cols == null || cols.Length < 2)
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            if (cols[0].ToLowerInvariant() != "symbol")
            {
                MessageError("@ERROR_DATAINPUT_FIRSTROWNOSYMBOL");
                return;
            }

            if (cols[cols.Length - 1].ToLowerInvariant() != "unit")
            {
                MessageError("@ERROR_DATAINPUT_FIRSTROWNOUNIT");
                return;
            }

            this.dgv_data.Columns.Clear();
            this.dgv_data.Rows.Clear();
            
            // Example: the header Symbol, A, B, Unit (tab separated) gives two value columns, A
            // and B.
            int numberOfColumns = cols.Length - 2;
            this.Headers = new string[numberOfColumns];
            for (int i = 1; i < cols.Length - 1; i++)
                this.Headers[i - 1] = cols[i];
            //First(Symbol) and last(unit) column are omitted
            //last non-empty row of copied data
            int lastRow = crows.Length - 1;
            // Trailing blank lines, such as the one left by a final line break, are not counted.
            // The loop cannot pass row 0, which was checked to be non-empty. lastRow then equals
            // the number of data rows: header, r1, r2 and a final break split into four parts and
            // give lastRow = 2.
            while (string.IsNullOrWhiteSpace(crows[lastRow]))
            {
                lastRow--;
            }
            this.Cells = new double[numberOfColumns, lastRow];
            this.Symbols = new string[lastRow];
            this.Units = new string[lastRow];
            //going from second line of data
            for (int index = 1; index <= lastRow; index++)
            {
                crows[index] = crows[index].Trim();
                // A blank line inside the data keeps its slot, with a null symbol and unit and all
                // values 0.
                if (crows[index] != "")
                {
                    cols = crows[index].Split('\t');
                    this.Symbols[index - 1] = cols[0];
                    //going from second cell (first is omitted)
                    for (int i = 1; i <= numberOfColumns && i < cols.Length; i++)
                    {
                        this.Cells[i - 1, index - 1] = SumoConverter.ToDouble(cols[i]);
                        
                    }
                    // The unit comes from the position of the header's Unit column, not from the
                    // row's last cell.
                    if (cols.Length > numberOfColumns + 1)
                    {
                        this.Units[index - 1] = cols[numberOfColumns + 1];
                    }
                }
            }
            // The grid is rebuilt as Symbol, then one column per header, then Unit. Columns are
            // not sortable, so grid rows keep the order of the arrays.
            this.dgv_data.Columns.Clear();
            var colSym = new DataGridViewTextBoxColumn();
            colSym.SortMode = DataGridViewColumnSortMode.NotSortable;
            colSym.HeaderText = "Symbol";
            this.dgv_data.Columns.Add(colSym);
            foreach (var item in Headers)
            {
                var col = new DataGridViewTextBoxColumn();
                col.HeaderText = item;
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
                this.dgv_data.Columns.Add(col);
            }
            var colUnit = new DataGridViewTextBoxColumn();
            colUnit.HeaderText = "Unit";
            colUnit.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.dgv_data.Columns.Add(colUnit);
            for (int i = 0; i < this.Symbols.Length; i++)
            {
                this.dgv_data.Rows.Add();
                var row = this.dgv_data.Rows[this.dgv_data.Rows.Count - 1];
                row.Cells[0].Value = this.Symbols[i];
                row.Cells[this.Headers.Length + 1].Value = this.Units[i];
                for (int j = 0; j < this.Headers.Length; j++)
                {
                    row.Cells[j + 1].Value = this.Cells[j, i];
                }
            }
            this.bt_ok.Enabled = true;
        }
    }
}
