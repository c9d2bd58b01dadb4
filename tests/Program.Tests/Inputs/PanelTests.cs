using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sumo.GUI.Basic.DecimalControls;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.GUI.Main;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.GUI.Panels.ModelConfiguration.Commands;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests.Inputs
{
    /// <summary>
    /// The model and input panels as the main window sets them up (Init, the shared drawing
    /// board, a selected unit), driven through their own handlers. Every change they make goes
    /// through the undo manager, which the refused licence stops.
    /// </summary>
    [Collection("Engine")]
    public class PanelTests
    {
        private readonly ITestOutputHelper _out;
        public PanelTests(ITestOutputHelper o) { _out = o; }

        /// <summary>
        /// GetField on a derived type does not return private fields declared in a base class, so
        /// the lookup climbs the hierarchy until one declares the name.
        /// </summary>
        private static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                    return (T)f.GetValue(o);
            }
        }

        /// <summary>
        /// Only non-public instance methods are searched, so this reaches the panels' private event
        /// handlers by name, inherited ones included.
        /// </summary>
        private static void Handler(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (m != null)
                {
                    m.Invoke(o, args);
                    return;
                }
            }
        }

        /// <summary>Shows the panel in a window, as the main window's tab does.</summary>
        private static Form Show(Control panel)
        {
            var f = new Form { Width = 1000, Height = 700 };
            panel.Dock = DockStyle.Fill;
            f.Controls.Add(panel);
            f.Show();
            // Pumps the messages queued by Show, so the panel is laid out before the test drives
            // it.
            Application.DoEvents();
            return f;
        }

        /// <summary>Lets the grids' deferred repositioning run before the window goes.</summary>
        private static void Settle()
        {
            // About 200 ms of message pumping in all (10 × 20 ms).
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(20);
                Application.DoEvents();
            }
        }

        private static BasicDrawingBoard Board(InputProject p)
        {
            var bdb = new BasicDrawingBoard();
            bdb.Init(p.Plant);
            // Stored on the project environment as well; each panel must still be connected to it.
            p.Project.Environment.DrawingBoard = bdb;
            return bdb;
        }

        [Fact]
        public void Dynamic_input_panel_shows_a_pasted_table_of_the_selected_unit_and_its_changes_are_refused()
        {
            using (var p = new InputProject())
            {
                var bdb = Board(p);
                var panel = new InputDynamicSetup();
                panel.Init(p.Plant, p.Engine);
                using (Show(panel))
                {
                panel.ConnectBDBToPanel(bdb);
                bdb.PlantView.Selected = p.Tank;
                // Setting the selection alone is not relied on; the panel's selection handler is
                // called directly.
                panel.Table_SelectionChanged(bdb, EventArgs.Empty);
                var form = Field<DataInputForm>(panel, "dif_data");
                Assert.Equal(p.Tank.Identifier, form.OwnerProcUnit);

                // A header line of names, a line of units, then rows; "?" stands as a cell value.
                ClipboardWrapper.SetText("Time\tV\r\nd\tm3\r\n0\t1\r\n1\t?\r\n");
                Handler(form, "bt_paste_Click", form, EventArgs.Empty);
                // the add is refused; the panel shows the unit again, without tables
                Assert.Equal(1, p.Refused);
                // Refused adds leave the unit without tables and the form without data or columns.
                Assert.Empty(p.Tank.InputData);
                Assert.Null(form.InputData);
                Assert.Empty(Field<DataGridView>(form, "dgv_data").Columns);

                // the table as the add command (run on its own) leaves it, shown for the unit
                var idt = new InputDataTable(p.Project);
                // Units here are hours, so the second row's time shows as 6.
                Assert.True(idt.PastedData("Time\tV\nh\tm3\n0\t1\n6\t?\n", true, p.Tank));
                new AddDynamicDataTableCommand(idt, p.Tank, p.Project).Execute();
                panel.Table_SelectionChanged(bdb, EventArgs.Empty);
                Assert.Same(idt, form.InputData);
                var grid = Field<DataGridView>(form, "dgv_data");
                // Each header is the name with its unit in brackets on a second line.
                Assert.Equal(new[] { "Time\n(h)", "V\n(m3)" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal(6.0, grid.Rows[1].Cells[0].Value);
                Assert.Equal("?", grid.Rows[1].Cells[1].Value);

                // interpolation, cycle and disabling go to the undo manager and are refused
                Field<ComboBox>(form, "cb_interpolation").SelectedIndex = (int)InterpolationType.Linear;
                Field<CheckBox>(form, "cb_cycle").Checked = true;
                Field<ListBox>(panel, "lb_partable").SelectedIndex = 0;
                Handler(panel, "mi_disabletable_Click", panel, EventArgs.Empty);
                // The paste before makes 1, then interpolation, cycle and disabling add one each:
                // 4.
                Assert.Equal(4, p.Refused);
                Assert.Equal(InterpolationType.None, idt.Interpolation);
                Assert.False(idt.Cycle);
                Assert.True(idt.Enabled);
                // Pumps once more before the form is disposed.
                Settle();
                }
            }
        }

        private static void Run(InputProject p, double stopMs, double commMs)
        {
            int finished = 0;
            // Registered before Start, so a quick finish is still counted.
            p.Engine.SimulationFinished.RegisterProject((o, e) => finished++);
            p.Engine.Start(stopMs, commMs);
            // Waits at most 300 × 10 ms = 3 s, and exactly one finish must come.
            for (int i = 0; i < 300 && finished == 0; i++)
                System.Threading.Thread.Sleep(10);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void Added_input_table_is_loaded_by_the_core_with_its_interpolation_and_cycle_and_unloaded_when_disabled_or_undone()
        {
            // One hour in milliseconds.
            const double Hour = 3600000;
            using (var p = new InputProject())
            {
                var idt = new InputDataTable(p.Project);
                Assert.True(idt.PastedData("Time\tV\nh\tm3\n0\t10\n2\t30\n", true, p.Tank), idt.LastError);
                var add = new AddDynamicDataTableCommand(idt, p.Tank, p.Project);
                add.Execute();
                Assert.Equal("Table1", idt.Name);
                Assert.Same(idt, Assert.Single(p.Tank.InputData));
                Assert.True(idt.Loaded);
                Assert.True(File.Exists(idt.Filename));

                var linear = new ChangeInputInterpolationCommand(idt, InterpolationType.Linear, p.Engine, p.Project);
                linear.Execute();
                Run(p, Hour, Hour);
                // Linear between (0 h, 10) and (2 h, 30): at 1 h that is 20.
                Assert.Equal(20, p.Engine.GetCurrentValue("Sumo__Plant__Tank1__param__V"), 6);
                linear.Undo();
                Assert.Equal(InterpolationType.None, idt.Interpolation);

                // a one-hour cycle: at 2.5 h the table is read at 0.5 h (without it, at 2 h: 30)
                new ChangeCycleTimeCommand(idt, (long)Hour, p.Engine, p.Project).Execute();
                new ChangeCycleActiveCommand(idt, true, p.Engine, p.Project).Execute();
                // V is zeroed, so the 10 asserted below must come from the table.
                p.Engine.SendCommand("set Sumo__Plant__Tank1__param__V 0;");
                Run(p, 2.5 * Hour, Hour / 2);
                // 2.5 h is 2.5 / 24 ≈ 0.104167 days.
                Assert.Equal(2.5 / 24, p.Engine.GetCurrentSimTimeInDays(), 9);
                // Interpolation is back to None after the undo, so 0.5 h reads the step value of
                // the 0 h row: 10.
                Assert.Equal(10, p.Engine.GetCurrentValue("Sumo__Plant__Tank1__param__V"), 6);

                var disable = new ToggleEnabledInputTableCommand(idt, false, p.Engine, p.Project);
                disable.Execute();
                Assert.False(idt.Loaded);
                disable.Undo();
                Assert.True(idt.Loaded);

                string file = idt.Filename;
                add.Undo();
                Assert.Empty(p.Tank.InputData);
                Assert.False(File.Exists(file));
                Assert.False(idt.Loaded);
            }
        }

        [Fact]
        public void Constants_panel_shows_the_unit_table_a_changed_value_is_refused_and_reset_and_number_format_apply()
        {
            using (var p = new InputProject())
            {
                var bdb = Board(p);
                var panel = new InputConstantsSetup();
                panel.Project = p.Project;
                panel.Init(p.Plant, p.Engine);
                panel.ConnectBDBToPanel(bdb);
                using (Show(panel))
                {
                    bdb.PlantView.Selected = p.Tank;
                    Handler(panel, "Table_SelectionChanged", bdb, EventArgs.Empty);
                    var list = Field<ListBox>(panel, "lb_partable");
                    ParameterTableEntry entry = list.Items.Cast<ParameterTableEntry>().First();
                    list.SelectedIndex = 0;
                    Parameter v = p.Tank.Parameters.ParameterBySymbol["V"];
                    var stv = Field<SumoFinalTableView>(panel, "stv_parameters");
                    var grid = stv.DataGridView;
                    int row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[NameDescriptor.Instance.Title].Value == v.Name).Index;
                    var cell = grid.Rows[row].Cells[ValueDescriptor.Instance.Title];
                    Assert.Equal("Tank parameters", entry.Table.Name);
                    // The panel shows the value with three decimals.
                    Assert.Equal("100.000", cell.Value);

                    // a typed value goes to the undo manager in a group, whose push is refused
                    string undo = UndoManager.Instance.GetUndoString();
                    grid.ClearSelection();
                    cell.Selected = true;
                    ClipboardWrapper.SetText("250");
                    stv.PasteFromClipboard();
                    Assert.Equal(1, p.Refused);
                    // An unchanged undo string shows that nothing was pushed.
                    Assert.Equal(undo, UndoManager.Instance.GetUndoString());

                    // reset to default (the main window's project is the one the table resets in)
                    FieldInfo current = typeof(MainForm).GetField("_currentProject", BindingFlags.Static | BindingFlags.NonPublic);
                    current.SetValue(null, p.Project);
                    try
                    {
                        Handler(panel, "bt_resettodefault_Click", panel, EventArgs.Empty);
                    }
                    finally
                    {
                        // Cleared in finally, so later tests never see this project as the main
                        // window's.
                        current.SetValue(null, null);
                    }
                    Assert.Equal("100", v.Value);
                    Assert.Equal("100.000", cell.Value);
                    // The reset value is also sent to the core.
                    p.WaitForValue("Sumo__Plant__Tank1__param__V", 100);

                    // number format: the decimals control over the hovered value cell
                    var dc = Field<DecimalControl>(stv, "dc_decimals");
                    Handler(stv, "dgv_CellMouseEnter", grid, new DataGridViewCellEventArgs(cell.ColumnIndex, row));
                    Assert.True(dc.Visible);
                    // A click at the right edge adds a decimal (3 to 4); below, two clicks at x =
                    // 0 each remove one (4 to 3 to 2).
                    Handler(dc, "DecimalControl_MouseClick", dc, new MouseEventArgs(MouseButtons.Left, 1, dc.Width - 1, 1, 0));
                    Assert.Equal(4, v.Decimals);
                    Assert.Equal("100.0000", cell.Value);
                    Handler(dc, "DecimalControl_MouseClick", dc, new MouseEventArgs(MouseButtons.Left, 1, 0, 1, 0));
                    Handler(dc, "DecimalControl_MouseClick", dc, new MouseEventArgs(MouseButtons.Left, 1, 0, 1, 0));
                    Assert.Equal("100.00", cell.Value);
                    Settle();
                }
            }
        }

        /// <summary>The growth rate of the shipped model workbook's parameter table (Kinetics).</summary>
        private static Parameter Rate(InputProject p)
        {
            return p.Plant.GlobalModel.Parameters.ParameterBySymbol["mu"];
        }

        [Fact]
        public void Model_panel_shows_the_global_model_tables_and_a_changed_global_parameter_is_refused()
        {
            using (var p = new InputProject())
            {
                Parameter mu = Rate(p);
                var bdb = Board(p);
                var sc = p.Project.Environment.SystemCode;
                sc.ModelOptions.Init(p.Project);
                var panel = new ModelSetup();
                panel.Project = p.Project;
                panel.Init(p.Plant, p.Engine, sc.ModelOptions);
                panel.CalculateMOPs();
                panel.ConnectBDBToPanel(bdb);
                using (Show(panel))
                {
                    var list = Field<ListBox>(panel, "lb_partable");
                    Assert.Equal("Kinetics", Assert.Single(list.Items.Cast<ParameterTableEntry>()).Table.Name);
                    list.SelectedIndex = 0;
                    var stv = Field<SumoFinalTableView>(panel, "stv_globalParameters");
                    var cell = stv.DataGridView.Rows[0].Cells[ValueDescriptor.Instance.Title];
                    // Shown with two decimals while the stored value is "6".
                    Assert.Equal("6.00", cell.Value);
                    stv.DataGridView.ClearSelection();
                    cell.Selected = true;
                    // Counted from here, so only the paste is measured.
                    int refused = p.Refused;
                    ClipboardWrapper.SetText("8");
                    stv.PasteFromClipboard();
                    Assert.Equal(refused + 1, p.Refused);
                    Assert.Equal("6", mu.Value);
                    Settle();
                }
            }
        }

        [Fact]
        public void Global_parameter_command_sets_the_model_rate_in_the_core_and_undo_sets_it_back()
        {
            using (var p = new InputProject())
            {
                Parameter mu = Rate(p);
                var cmd = new ChangeGlobalParameterCommand(p.Project, p.Plant.GlobalModel, mu, 8, null, p.Engine);
                cmd.Execute();
                Assert.Equal("8", mu.Value);
                p.WaitForValue("Sumo__Plant__param__Sumo1__mu", 8);
                cmd.Undo();
                Assert.Equal("6", mu.Value);
                p.WaitForValue("Sumo__Plant__param__Sumo1__mu", 6);
            }
        }

        [Fact]
        public void Local_override_is_kept_per_unit_written_to_the_core_script_and_removed_by_undo()
        {
            using (var p = new InputProject())
            {
                Parameter mu = Rate(p);
                var cmd = new ChangeLocalParameterCommand(p.Project, p.Tank, mu, 9, null, p.Engine);
                cmd.Execute();
                Assert.Equal("9", p.Tank.CustomParameters[mu].Value);
                // The override is held per unit; the global parameter keeps 6.
                Assert.Equal("6", mu.Value);
                // the first override needs a new model: it reaches the core through the script of the next load
                string script = p.Plant.GetInputCommandsForCore(p.Core, SCSType.Initialize, true)[0];
                p.Core.CSumo_Command_Send(script);
                p.WaitForValue("Sumo__Plant__Tank1__param__Sumo1__mu", 9);
                // The global value in the core is untouched by the local override.
                Assert.Equal(6, p.Engine.GetCurrentValue("Sumo__Plant__param__Sumo1__mu"));

                cmd.Undo();
                Assert.Empty(p.Tank.CustomParameters);
            }
        }
    }
}
