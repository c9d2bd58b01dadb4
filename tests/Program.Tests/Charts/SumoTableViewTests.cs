using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sumo.GUI.Basic.DecimalControls;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ArrayDescriptors;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.GUI.Main;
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
            // 1 m3 = 1000 L, so the stored value "2" m3 shows as "2000".
            UnitConverter.MasterInstance.Add("m3", "SI", "m3", 1);
            UnitConverter.MasterInstance.Add("m3", "SI", "L", 1000);
            rows = new List<TableViewParameter>();
            foreach (var s in new[] { "V1", "V2" })
            {
                // With zero decimals, values show as whole litres. The value 2 differs from the
                // default 1, so a reset can be seen.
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
            // Clearing the selection first makes the paste start at this one cell only.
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
                // The pasted litres go back to the row in m3: 3500 / 1000 = 3.5.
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

                // The paste starts in the read-only Name column, so "new name" is dropped. 4000
                // goes to row 0 and the blank line is skipped. The empty first field of "\t5000"
                // is skipped, so 5000 lands in row 1's value: 4 and 5 m3.
                PasteAt(stv, 0, NameDescriptor.Instance.Title, "new name\t4000\r\n\r\n\t5000\n");
                Assert.Equal("Volume V1", rows[0].Name);
                Assert.Equal(new[] { 4.0, 5.0 }, rows.Select(r => r.Value).ToArray());

                // An empty line does not move to the next row.
                PasteAt(stv, 0, ValueDescriptor.Instance.Title, "\n7000");
                // Only row 0 changes (7000 L = 7 m3). Row 1 keeps its 5.
                Assert.Equal(new[] { 7.0, 5.0 }, rows.Select(r => r.Value).ToArray());
            }
        }

        [Fact]
        public void Reset_shows_the_default_without_writing_the_rounded_text_back()
        {
            using (var p = new ChartProject())
            {
                var stv = ParameterTable(p, out var rows);
                rows[0].Default = 1.2345;
                rows[0].Tag.DefaultValue = "1.2345";
                // Reset reads the current project from a private static field of MainForm. It is
                // set here and cleared in finally, so later tests in the collection never see this
                // project.
                FieldInfo current = typeof(MainForm).GetField("_currentProject", BindingFlags.Static | BindingFlags.NonPublic);
                current.SetValue(null, p.Project);
                try
                {
                    stv.Reset();
                }
                finally
                {
                    current.SetValue(null, null);
                }
                // The row keeps the exact default. Only the cell shows 1.2345 m3 = 1234.5 L
                // rounded to zero decimals.
                Assert.Equal(1.2345, rows[0].Value, 6);
                Assert.Equal("1235", stv.DataGridView.Rows[0].Cells[ValueDescriptor.Instance.Title].Value);
            }
        }

        [Fact]
        public void Hovering_the_value_cell_next_to_the_last_column_shows_the_decimals_control()
        {
            using (var p = new ChartProject())
            {
                var stv = ParameterTable(p, out var rows);
                // The decimals control and the mouse-enter handler are private, so they are
                // reached by reflection.
                var dc = (DecimalControl)typeof(SumoTableView<TableViewParameter>).GetField("dc_decimals", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stv);
                int col = stv.DataGridView.Columns[ValueDescriptor.Instance.Title].Index;
                typeof(SumoTableView<TableViewParameter>).GetMethod("dgv_CellMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(stv, new object[] { stv.DataGridView, new DataGridViewCellEventArgs(col, 0) });
                Assert.True(dc.Visible);
            }
        }

        [Fact]
        public void A_long_comment_with_a_character_outside_the_basic_plane_gets_a_wrapped_tooltip()
        {
            using (var p = new ChartProject())
            {
                var stv = ParameterTable(p, out var rows);
                // The character outside the basic plane takes two UTF-16 chars. With its line
                // breaks turned back into spaces, the tooltip must equal the comment, so breaks
                // fall only at spaces.
                string comment = "Maximum specific growth rate \U0001D707 of the heterotrophic biomass at 20 degrees";
                rows[0].Comment = comment;
                stv.Columns = new List<IColumnDescriptor<TableViewParameter>> { NameDescriptor.Instance, ValueDescriptor.Instance, CommentDescriptor.Instance };
                // The rows are bound again after the column list changes.
                stv.DataSource = rows;
                string tip = stv.DataGridView.Rows[0].Cells[CommentDescriptor.Instance.Title].ToolTipText;
                Assert.Equal(comment, tip.Replace(System.Environment.NewLine, " "));
            }
        }

        [Fact]
        public void Choosing_the_system_default_unit_in_the_array_table_shows_that_unit_and_the_value_in_it()
        {
            using (var p = new ChartProject())
            {
                // The table is built for its m3 and L conversions and for rows[0].Tag as the row's
                // owner.
                ParameterTable(p, out var rows);
                var row = new ArrayRow { Index = 1, Owner = rows[0].Tag, Name = "Volume V1", NativeUnit = "m3", CurrentUnit = "L", Default = 1, Value = 2, Decimals = 0 };
                var stv = new SumoFinalArrayTable();
                stv.Columns = new List<IColumnDescriptor<ArrayRow>> { ArrayValueDescriptor.Instance, ArrayUnitDescriptor.Instance };
                stv.ParameterDescriptor = ArrayDescriptor.Instance;
                stv.UnitConverter = UnitConverter.MasterInstance;
                stv.DataSource = new List<ArrayRow> { row };
                var cells = stv.DataGridView.Rows[0].Cells;

                // The translated "system default" entry, not a unit name, is written into the unit
                // cell.
                cells[ArrayUnitDescriptor.Instance.Title].Value = LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT");
                string unit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit("m3");
                // A non-empty unit keeps the checks below from passing on an empty cell.
                Assert.NotEqual("", unit);
                Assert.Equal(unit, cells[ArrayUnitDescriptor.Instance.Title].Value);
                // The expected value is 2 m3 converted into that unit and formatted with zero
                // decimals, as Decimals = 0.
                Assert.Equal(UnitConverter.MasterInstance.FromNative(2, unit, "m3").ToString("0"), cells[ArrayValueDescriptor.Instance.Title].Value);
            }
        }
    }
}
