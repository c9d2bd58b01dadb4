using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Xunit;

namespace Program.Tests.Charts
{
    [Collection("Engine")]
    public class SumoTableViewTests
    {
        /// <summary>
        /// The parameter table of the model setup (name, value, unit columns) over two volumes in
        /// m3, shown in litres.
        /// </summary>
        private static SumoFinalTableView ParameterTable(ChartProject p, out List<TableViewParameter> rows)
        {
            UnitConverter.MasterInstance.Add("m3", "SI", "m3", 1);
            UnitConverter.MasterInstance.Add("m3", "SI", "L", 1000);
            rows = new List<TableViewParameter>();
            foreach (var s in new[] { "V1", "V2" })
            {
                var par = new Parameter { Key = s, Symbol = s, Name = "Volume " + s, Unit = "m3", Value = "2", DefaultValue = "1", LowLimit = 0, HighLimit = 100, Decimals = 0 };
                var view = TableViewParameter.FromParameter(par);
                view.CurrentUnit = "L";
                rows.Add(view);
            }
            var stv = new SumoFinalTableView();
            stv.ParameterDescriptor = ParameterDescriptor.Instance;
            stv.Columns = new List<IColumnDescriptor<TableViewParameter>> { NameDescriptor.Instance, ValueDescriptor.Instance, UnitDescriptor.Instance };
            stv.UnitConverter = UnitConverter.MasterInstance;
            stv.DataSource = rows;
            return stv;
        }

        private static void PasteAt(SumoFinalTableView stv, int row, string column, string text)
        {
            var cell = stv.DataGridView.Rows[row].Cells[column];
            stv.DataGridView.ClearSelection();
            cell.Selected = true;
            ClipboardWrapper.SetText(text);
            stv.PasteFromClipboard();
        }

        [Fact]
        public void Parameter_table_shows_values_in_the_chosen_unit_and_takes_a_pasted_value()
        {
            using (var p = new ChartProject())
            {
                var stv = ParameterTable(p, out var rows);
                var grid = stv.DataGridView;
                Assert.Equal("2000", grid.Rows[0].Cells[ValueDescriptor.Instance.Title].Value);
                Assert.Equal("L", grid.Rows[0].Cells[UnitDescriptor.Instance.Title].Value);

                PasteAt(stv, 0, ValueDescriptor.Instance.Title, "3500");
                Assert.Equal(3.5, rows[0].Value, 6);
                Assert.Equal("3500", grid.Rows[0].Cells[ValueDescriptor.Instance.Title].Value);
            }
        }

        [Fact]
        public void Paste_splits_rows_and_tabs_skips_empty_lines_and_fields_and_leaves_read_only_columns()
        {
            using (var p = new ChartProject())
            {
                var stv = ParameterTable(p, out var rows);

                PasteAt(stv, 0, NameDescriptor.Instance.Title, "new name\t4000\r\n\r\n\t5000\n");
                Assert.Equal("Volume V1", rows[0].Name);
                Assert.Equal(new[] { 4.0, 5.0 }, rows.Select(r => r.Value).ToArray());

                // An empty line does not move to the next row.
                PasteAt(stv, 0, ValueDescriptor.Instance.Title, "\n7000");
                Assert.Equal(new[] { 7.0, 5.0 }, rows.Select(r => r.Value).ToArray());
            }
        }
    }
}
