using Sumo.Engine;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.InputConfiguration
{
    /// <summary>
    /// UI to represent the input data for the plant config
    /// </summary>
    internal partial class DataInputForm : UserControl
    {
        /// <summary>
        /// Internal State
        /// </summary>
        private bool _applying;

        /// <summary>
        /// The current data input if any
        /// </summary>
        public InputDataTable InputData { get; set; }
        /// <summary>
        /// The currently worked on project
        /// </summary>
        public WorkingTable WorkingTable { get; set; }
        /// <summary>
        /// The engine of the currently workd on project
        /// </summary>
        public ProtoEngine Engine { get; set; }
        /// <summary>
        /// Whether or not to verify the input data headers
        /// </summary>
        public bool ValidateHeaders { get; set; }

        /// <summary>
        /// The owner Process Unit if relevant
        /// </summary>
        public int OwnerProcUnit { get; set; }

        /// <summary>
        /// Event to be triggered when there is a new input data to be emitted
        /// </summary>
        public Event NewInputData = new Event(true);
        /// <summary>
        /// Event to trigger when the user types a new name for the data input
        /// </summary>
        public Event<StringEventArgs> InputNameChange = new Event<StringEventArgs>(true);

        /// <summary>
        /// Creator
        /// </summary>
        public DataInputForm()
        {
            //This is added so that we "undo" all the changes that we do on a first step, so 
            //when undoes start to be issued, we are fine
            _applying = true;//Start not applying
            // While the designer builds the controls their change handlers can fire; _applying
            // keeps those first changes from becoming undo steps.
            InitializeComponent();

            LanguageSupport.Instance().LanguageChanged.RegisterPermanent(DataInputForm_LanguageChanged);
            LanguageSupport.Instance().AddControl(bt_paste, LanguageSupport.ControlText, "@TR_DATAINPUT_PASTE");
            LanguageSupport.Instance().AddControl(cb_cycle, LanguageSupport.ControlText, "@TR_DATAINPUT_CYCLE_START");
            LanguageSupport.Instance().AddControl(lb_cyclemid, LanguageSupport.ControlText, "@TR_DATAINPUT_CYCLE_MID");
            LanguageSupport.Instance().AddControl(lb_cycleend, LanguageSupport.ControlText, "@TR_DATAINPUT_CYCLE_END");
            _applying = false;//End not applying
            // This runs once so the interpolation list is filled and the layout fits the current
            // language before anything is shown.
            DataInputForm_LanguageChanged(this, EventArgs.Empty);
            UndoManager.Instance.Executed.RegisterPermanent(Instance_Executed);
            UndoManager.Instance.Undone.RegisterPermanent(Instance_Executed);
            UndoManager.Instance.Redone.RegisterPermanent(Instance_Executed);
            ValidateHeaders = true;
            HoverFocusHelper.RegisterBreaker(tb_cyclestart);
            HoverFocusHelper.RegisterBreaker(tb_cycletime);
            HoverFocusHelper.RegisterBreaker(tb_name);
        }
        /// <summary>
        /// Hides the labels and other stuff and only shows the column names
        /// </summary>
        /// <param name="hide"></param>
        public void HideExtra(bool hide = true)
        {
            // The cycle start box and its middle label stay hidden whatever the value of hide.
            tb_cyclestart.Visible = false;
            lb_cyclemid.Visible = false;
            tb_name.Visible = tb_cycletime.Visible = cb_interpolation.Visible =
                cb_cycle.Visible = lb_cycleend.Visible = !hide;
            bt_help.Visible = !hide;
        }

        /// <summary>
        /// Whenever an undo operation is issued
        /// </summary>
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            // This runs after every execute, undo and redo of any command, not only those from
            // this panel, so it has to cope with no table being shown.
            if (InputData == null) return;
            // Writing the controls raises their change handlers; _applying stops
            // cb_cycle_CheckedChanged from recording this refresh as a new undoable command.
            _applying = true;
            // Cycle values are kept in milliseconds and shown in hours, for example 2 h shows as 2
            // once divided by HOURS_TO_MS. The double cast keeps the fraction, so 1.5 h is not
            // truncated to 1.
            tb_cyclestart.Text = SumoConverter.ToString(((double)InputData.CycleStartMs / Constants.UnitConversion.HOURS_TO_MS));
            tb_cycletime.Text = SumoConverter.ToString(((double)InputData.CycleTimeMs / Constants.UnitConversion.HOURS_TO_MS));
            cb_cycle.Checked = InputData.Cycle;
            cb_interpolation.SelectedIndex = (int)InputData.Interpolation;
            _applying = false;
        }
        /// <summary>
        /// When the language changes
        /// </summary>
        private void DataInputForm_LanguageChanged(object sender, EventArgs e)
        {
            _applying = true;//Start not applying
            // The selection index is kept across the rebuild, because clearing the items resets
            // it. With no selection it falls back to the first entry.
            int i = cb_interpolation.SelectedIndex;
            if (i < 0) i = 0;//If there was no selection, set the selection to something
            cb_interpolation.Items.Clear();
            // There is one item per InterpolationType from None up to end, excluded, in enum
            // order. This lets the item index be cast straight to InterpolationType elsewhere, so
            // the enum order and the translation keys must stay in step.
            for (InterpolationType type = InterpolationType.None; type <= InterpolationType.MaxIT; type++) //No warning is supposed to be raised here
                cb_interpolation.Items.Add(LanguageSupport.Instance().Translate("@TR_DATAINPUT_INTERPOLATION_" + type.ToString().ToUpperInvariant()));
            // Setting the index fires SelectedIndexChanged. The handler only issues a command when
            // the index differs from the table's interpolation, so restoring the same index
            // records nothing.
            cb_interpolation.SelectedIndex = i;

            //When there is a major change in language, some controls get resized, when that happens the ones that already exist should be left adjacent
            tb_name.Left = bt_paste.Right + 5;
            // Each control is placed 5 px right of the one before it, so a longer translation
            // pushes the rest along instead of overlapping them.
            cb_interpolation.Left = tb_name.Right + 5;
            cb_cycle.Left = cb_interpolation.Right + 5;
            tb_cycletime.Left = cb_cycle.Right + 5;
            lb_cycleend.Left = tb_cycletime.Right + 5;
            bt_help.Left = lb_cycleend.Right + 5;

            _applying = false;//End not applying
        }
        /// <summary>
        /// Allows to show messages as errors
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="args">String arguments to use in the "format" style</param>
        private void MessageError(string msg, params string[] args)
        {
            SumoMessageBox.Show(LanguageSupport.Instance().Translate(
                                msg, args),
                                LanguageSupport.Instance().Translate("@TR_DATAINPUT_INFORMATIONTITLE"),
                                   MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Whenever the button copy clipboard is pressed
        /// </summary>
        private void bt_paste_Click(object sender, EventArgs e)
        {
            // The current table is dropped first, so a paste that fails leaves the panel with no
            // input data at all.
            InputData = null;
            InputDataTable id = new InputDataTable(WorkingTable.Project);

            if (!ClipboardWrapper.ContainsText())
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }
            // Carriage returns are stripped so rows split on '\n' alone, whatever line ending the
            // clipboard used.
            string cb = ClipboardWrapper.GetText(true).Replace("\r", "");
            if (cb == "")
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            ProcUnit unit = WorkingTable.GetUnitByID(OwnerProcUnit);

            if (!id.PastedData(cb, ValidateHeaders, unit))
            {
                // LastError is passed as a key or as text; when it is already translated it is
                // shown as it is.
                MessageError(id.LastError);// The string is already translated when needed
                return;
            }
            ShowTable(id);

            InputData = id;
            // Listeners are told before the name and interpolation are set from the controls.
            NewInputData.Invoke(this, EventArgs.Empty);//Submit the new data input

            // InputData is public and can be changed by NewInputData handlers, so it is checked
            // again.
            if (InputData != null)
            {
                tb_name.Text = InputData.Name;
                // The pasted table takes the interpolation already chosen in the combo box. This
                // is set directly and not as an undoable command.
                InputData.Interpolation = (InterpolationType)cb_interpolation.SelectedIndex;
            }
        }
        /// <summary>
        /// Shows the given table in the dgv_Data environment
        /// </summary>
        /// <param name="table"></param>
        private void ShowTable(InputDataTable table)
        {
            dgv_data.Columns.Clear();
            dgv_data.Rows.Clear();

            //Create the columns
            for (int x = 0; x < table.Columns.Count; x++)
            {
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
                // The header has two lines, the name and then the unit in brackets. The full TSV
                // header is only used when headers are validated; otherwise just the parameter
                // symbol is shown.
                col.HeaderText = string.Format("{0}\n({1})",
                    ValidateHeaders ? table.Columns[x].GetTSVHeader(table.Owner == null ? "" : table.Owner.VisibleName) : table.Columns[x].ParameterSymbol,
                    table.Columns[x].UnitConversion.UnitName);
                dgv_data.Columns.Add(col);
            }
            // A table with no columns has no rows to show, and Columns[0] would fail.
            if (table.Columns.Count == 0)
                return;

            //Create the rows
            for (int x = 0; x < table.Columns[0].Data.Count; x++)
            {
                dgv_data.Rows.Add();
                DataGridViewRow row = dgv_data.Rows[dgv_data.Rows.Count - 1];
                //Write each of the columns to the rows
                for (int y = 0; y < table.Columns.Count; y++)
                {
                    // NaN marks a missing value and shows as "?". Other values are converted from
                    // native units back into the column's unit.
                    if (!double.IsNaN(table.Columns[y].Data[x]))
                        //Convert back to the given unit
                        row.Cells[y].Value = table.Columns[y].UnitConversion.ConvertFromNative(table.Columns[y].Data[x]);
                    else
                        row.Cells[y].Value = "?";
                }
            }
        }

        /// <summary>
        /// Shows the given table in the dgv_data environment
        /// </summary>
        public void ShowTable(InputDataTable table, WorkingTable wtable)
        {
            InputData = table;
            WorkingTable = wtable;
            dgv_data.Columns.Clear();
            dgv_data.Rows.Clear();

            if (table == null)
            {
                SumoMessageBox.Show("no table");
                return;
            }
            _applying = true;
            // The combo box is set before the grid and text boxes while _applying is true; the
            // interpolation handler skips the command only because the index already matches.
            cb_interpolation.SelectedIndex = (int)table.Interpolation;
            ShowTable(table);
            tb_cyclestart.BackColor = Color.White;
            tb_cycletime.BackColor = Color.White;
            tb_cyclestart.Text = SumoConverter.ToString((double)table.CycleStartMs / Constants.UnitConversion.HOURS_TO_MS);
            tb_cycletime.Text = SumoConverter.ToString((double)table.CycleTimeMs / Constants.UnitConversion.HOURS_TO_MS);
            cb_cycle.Checked = table.Cycle;
            tb_name.Text = table.Name;
            _applying = false;
        }
        /// <summary>
        /// Makes blank the table data used in the different controls OJO! this is really important
        /// </summary>
        public void ClearTable()
        {
            _applying = true;
            dgv_data.Columns.Clear();
            dgv_data.Rows.Clear();
            tb_name.Clear();
            tb_cyclestart.Clear();
            tb_cycletime.Clear();
            cb_cycle.Checked = false;
            // InputData is cleared last, after the controls, so handlers fired while clearing
            // still see the old table and _applying.
            InputData = null;
            _applying = false;
        }
        /// <summary>
        /// When a key is pressed on the name label
        /// </summary>
        private void tb_name_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter commits the name at once instead of waiting for focus to leave. Handled stops
            // the beep of a single-line box.
            if (e.KeyChar == '\r' && InputData != null)
            {
                if (tb_name.Text != InputData.Name && InputNameChange != null)
                    InputNameChange.Invoke(this, new StringEventArgs(tb_name.Text));
                e.Handled = true;
            }
        }
        /// <summary>
        /// When we change the interpolation type
        /// </summary>
        private void cb_interpolation_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (WorkingTable == null || InputData == null) return;
            // The index is checked against the enum range before casting, and unchanged values are
            // ignored, so a rebuilt list does not add undo steps.
            if (cb_interpolation.SelectedIndex >= 0 && 
                cb_interpolation.SelectedIndex <= (int)InterpolationType.MaxIT &&
                cb_interpolation.SelectedIndex != (int)InputData.Interpolation)
                UndoManager.Instance.Execute(new ChangeInputInterpolationCommand(InputData,
                    (InterpolationType)cb_interpolation.SelectedIndex, Engine, WorkingTable.Project));
        }
        /// <summary>
        /// Whenever the name validation gets triggered
        /// </summary>
        private void tb_name_Validated(object sender, EventArgs e)
        {
            // A blank name is never sent on validation; the Leave handler has no such check.
            if (InputData == null || string.IsNullOrWhiteSpace(tb_name.Text)) return;
            if (tb_name.Text != InputData.Name && InputNameChange != null)
                InputNameChange.Invoke(this, new StringEventArgs(tb_name.Text));
        }
        /// <summary>
        /// Whenever the cycle time is changed using the text box
        /// </summary>
        private void tb_cyclestart_Leave(object sender, EventArgs e)
        {
            if (InputData == null && !_applying) return;

            double num = 0;
            if (SumoConverter.DoubleTryParse(tb_cyclestart.Text, out num))
            {
                // Hours are turned back into whole milliseconds. Convert.ToInt64 rounds to the
                // nearest value (ties to even), and it throws OverflowException for values outside
                // the long range.
                long ms = Convert.ToInt64(num * Constants.UnitConversion.HOURS_TO_MS);
                // A command is only issued when the value really changes, so leaving the box
                // unedited adds nothing to the undo history.
                if (ms != InputData.CycleStartMs)
                    UndoManager.Instance.Execute(new ChangeCycleStartCommand(InputData, ms, Engine, WorkingTable.Project));
                tb_cyclestart.BackColor = Color.White;
            }
            else
            {
                // Text that fails to parse leaves the table untouched and only marks the box red;
                // it turns white again once a valid value is accepted.
                tb_cyclestart.BackColor = Color.Red;
            }
        }
        /// <summary>
        /// Whenever the cycle time is changed using the text box
        /// </summary>
        private void tb_cycletime_Leave(object sender, EventArgs e)
        {
            if (InputData == null && !_applying) return;

            double num = 0;
            if (SumoConverter.DoubleTryParse(tb_cycletime.Text, out num))
            {
                // Hours are turned back into whole milliseconds in the same way as the cycle
                // start, rounding to the nearest value.
                long ms = Convert.ToInt64(num * Constants.UnitConversion.HOURS_TO_MS);
                if (ms != InputData.CycleTimeMs)
                    UndoManager.Instance.Execute(new ChangeCycleTimeCommand(InputData, ms, Engine, WorkingTable.Project));
                tb_cycletime.BackColor = Color.White;
            }
            else
            {
                tb_cycletime.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// When a key is pressed on the name Text Box
        /// </summary>
        private void tb_cycletime_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter runs the same commit as leaving the box.
            if (e.KeyChar == '\r')
            {
                tb_cycletime_Leave(sender, e);
                e.Handled = true;
            }
        }
        /// <summary>
        /// When a key is pressed on the name Text Box
        /// </summary>
        private void tb_cyclestart_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                tb_cyclestart_Leave(sender, e);
                e.Handled = true;
            }
        }
        /// <summary>
        /// When the name text box loses focus
        /// </summary>
        private void tb_name_Leave(object sender, EventArgs e)
        {
            if (InputData != null && tb_name.Text != InputData.Name && InputNameChange != null)
                InputNameChange.Invoke(this, new StringEventArgs(tb_name.Text));
        }
        /// <summary>
        /// When the cycle checkbox is changed
        /// </summary>
        private void cb_cycle_CheckedChanged(object sender, EventArgs e)
        {
            // Only user clicks create commands; programmatic changes happen while _applying is
            // true.
            if (InputData != null && !_applying)
                UndoManager.Instance.Execute(new ChangeCycleActiveCommand(InputData, cb_cycle.Checked, Engine,
                    WorkingTable.Project));
        }

        /// <summary>
        /// Whenever the dpi changes
        /// </summary>
        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            // The top strip is 40 px at 100 % scale and grows in step with the DPI scale.
            sc.SplitterDistance = (int)(40 * Constants.DPI.DPIScale);
        }
        /// <summary>
        /// Whenever the user asks for help
        /// </summary>
        private void bt_help_Click(object sender, EventArgs e)
        {
            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.QuickHelp,
               LanguageSupport.Instance().Translate("@TR_QUICKHELP_DYNAMICDATA_GENERAL"), "", BasicErrorTypes.Info));
        }

        /// <summary>
        /// Releases the resources and stops listening to language changes
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The language handler is registered as permanent, so it is removed here to stop a
            // disposed control from being laid out again.
            LanguageSupport.Instance().LanguageChanged.Unregister(DataInputForm_LanguageChanged);
            base.Dispose(disposing);
        }
    }
}
