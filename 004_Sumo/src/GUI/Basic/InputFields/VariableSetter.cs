/*
 * Edits one parameter value for one scenario with a value text box and a unit combo. A caption
 * naming the parameter and its owner (a unit, the model, or "plantwide") is drawn above them. Init
 * must run before the control is used: it stores the parameter, working table, selection,
 * scenario, model and unit index, then fills both fields. When the text is validated (on leaving
 * focus or pressing Enter), it is parsed, written into the selection for that scenario, and sent
 * to the engine core as a command. Resize lays out the controls and works out how tall the caption
 * needs to be, passing that to an attached DyLayoutRow.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.GUI.Main;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.InputFields
{
    class VariableSetter : UserControl
    {
        public GUI.Basic.Panels.DyLayoutRow DyLayoutRow { get; set; }
        public int ExpectedRows { get; private set; }
        public int ExpectedHeight { get; private set; }

        private TableViewParameter _tvp;
        private Logic.Models.Model _model;
        private Logic.Plants.WorkingTable _table;
        private ParameterSelection _parameters;
        private int _scenarioId;
        /// <summary>
        /// Key into the working table's units. At -1, the caption falls back to the model name or
        /// "plantwide" unless the table has a unit under that key.
        /// </summary>
        private int _pu = -1;
        /// <summary>
        /// Starts at 3 decimals, but each GetStringValue call overwrites this with the parameter's
        /// own Decimals.
        /// </summary>
        private Support.Conversion.IFormatter _formatter = new Support.Conversion.DecimalFormatter(3);

        private System.ComponentModel.IContainer components;
        private TextBox tb_value;
        private ComboBox cb_unit;

        public VariableSetter()
        {
            InitializeComponent();
            Support.Conversion.HoverFocusHelper.RegisterBreaker(this.tb_value);
        }

        /// <summary>
        /// The descriptor formats whatever is in _tvp.Value, so the given value is swapped in and
        /// the old one is put back afterwards, leaving the parameter unchanged.
        /// </summary>
        private string GetStringValue(double value)
        {
            double tmp = _tvp.Value;
            _tvp.Value = value;
            this._formatter.Decimals = _tvp.Decimals;
            string res = ValueDescriptor.Instance.GetStringValue(_tvp, this._formatter, Support.Conversion.UnitConverter.MasterInstance);
            _tvp.Value = tmp;
            return res;
        }

        private double GetValue()
        {
            // Reads this scenario's stored string from the selection and converts it, with NaN as
            // the fallback when conversion fails.
            return Support.Conversion.SumoConverter.ToDouble(_parameters.Parameters[_tvp.Tag].GetValue(_scenarioId), double.NaN);
        }

        public void Init(TableViewParameter param, Logic.Plants.WorkingTable table, ParameterSelection ps, int scenario, Logic.Models.Model m, int pu)
        {
            _parameters = ps;
            _scenarioId = scenario;
            _tvp = param;
            _pu = pu;
            _table = table;
            _model = m;

            tb_value.Text = this.GetStringValue(this.GetValue());
            // Bold marks a parameter whose value differs from its default.
            tb_value.Font = param.Tag.IsDefault(false) ? SystemFonts.DefaultFont : Constants.DPI.BoldFont;
            // Setting Text above fires TextChanged, which applies the hover colour, so the normal
            // background must be restored after it.
            tb_value.BackColor = SumoSettings.CommonColors.Col_Back;

            cb_unit.Items.Clear();
            // Only the current unit is offered, as the single item at index 0.
            string selected = UnitDescriptor.Instance.GetStringValue(_tvp, this._formatter, Support.Conversion.UnitConverter.MasterInstance);
            int idx = 0;
            cb_unit.Items.Add(selected);
            cb_unit.SelectedIndex = idx;
        }

        private void VariableSetter_Resize(object sender, EventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: variable setter");
            // Before Init, _table is null, so layout waits until Init has run.
            if (_table == null || this.Width <= 0)
            {
                return;
            }

            cb_unit.Top = this.Height - cb_unit.Height;
            tb_value.Top = cb_unit.Top + (cb_unit.Height - tb_value.Height) / 2;
            tb_value.Left = 0;
            // At width 300, the text box takes 180, the combo starts at 185 and gets the remaining
            // 115.
            tb_value.Width = (int)(this.Width * 0.6f);
            cb_unit.Left = tb_value.Right + 5;
            cb_unit.Width = this.Width - cb_unit.Left;

            //figure how many rows we need:
            Size sz = TextRenderer.MeasureText(GetString(), SystemFonts.DefaultFont);
            // Integer division of caption width by control width gives extra wrapped lines. A
            // 450-pixel caption in a 300-wide control gives 450/300 + 1 = 2 rows.
            this.ExpectedRows = sz.Width / this.Width + 1;
            this.ExpectedHeight = ExpectedRows * sz.Height + cb_unit.Height;
            if(DyLayoutRow != null)
            {
                // Converted back to unscaled pixels, with 1 added to cover truncation. For
                // example, 100 at scale 1.5 gives 66 + 1 = 67.
                DyLayoutRow.UnscaledHeight = (int)(this.ExpectedHeight / Constants.DPI.DPIScale) + 1;
            }
        }

        private string GetString()
        {
            string u = "";
            // The owner name is taken from the table's unit first, then the model, then the fixed
            // word "plantwide".
            if (_table.Units.ContainsKey(_pu))
            {
                u = _table.Units[_pu].VisibleName;
            }
            else if (_model != null)
            {
                u = _model.Name;
            }
            else
            {
                u = "plantwide";
            }

            return _tvp.Name + "(" + u + ")";
        }

        private void VariableSetter_Paint(object sender, PaintEventArgs e)
        {
            // The caption fills the space above the combo, aligned to its bottom-left so it sits
            // just over the edit row.
            Rectangle r = new Rectangle(0, 0, this.Width, cb_unit.Top);
            using (var sf = new StringFormat())
            { 
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Far;

                e.Graphics.DrawString(GetString(), SystemFonts.DefaultFont, SumoSettings.CommonColors.Br_Black, r, sf);
            }
        }

        private void tb_value_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                double oldValue = _tvp.Value;
                // The parsed value lives in _tvp only long enough to read it and compare it with
                // the default. _tvp.Value is then restored, and AOST is cleared while this
                // happens.
                _tvp.AOST = false;
                TableViews.Interfaces.SetEvent se = ValueDescriptor.Instance.SetStringValue(_tvp, this._formatter, Support.Conversion.UnitConverter.MasterInstance, tb_value.Text);
                bool isDefault = _tvp.Value == _tvp.Default;
                double newValue = _tvp.Value;
                _tvp.Value = oldValue;
                _tvp.AOST = true;
                if (se.HasFlag(TableViews.Interfaces.SetEvent.ValueChanged))
                {
                    // The new value is stored as a string in the selection for this scenario only.
                    _parameters.Parameters[_tvp.Tag].SetValue(_scenarioId, Support.Conversion.SumoConverter.ToString(newValue));
                    string val = _tvp.Tag.Value;
                    // Tag.Value is set temporarily so GetCoreCommand builds its command from the
                    // new value, and restored after sending. ScenarioValue keeps the new value.
                    _tvp.Tag.Value = _tvp.Tag.ScenarioValue = Support.Conversion.SumoConverter.ToString(GetValue());
                    _table.Project.Engine.Core.CSumo_Command_Send(_tvp.Tag.GetCoreCommand(true));
                    _tvp.Tag.Value = val;

                    // After a change that leaves the box empty, the text is refilled from the
                    // stored value.
                    if (tb_value.Text == "")
                    {
                        tb_value.Text = this.GetStringValue(this.GetValue());
                    }
                }
                else
                {
                    // When nothing changed, the box reverts to the formatted stored value,
                    // discarding unparsed input.
                    tb_value.Text = this.GetStringValue(this.GetValue());
                }
                tb_value.Font = isDefault ? SystemFonts.DefaultFont : Constants.DPI.BoldFont;
                tb_value.BackColor = SumoSettings.CommonColors.Col_Back;
            }
            catch (Exception ex)
            {
                // Errors are only logged. e.Cancel is never set, so focus can always leave the
                // box.
                SumoLogger.LogException(ex);
            }
        }

        private void tb_value_Validated(object sender, EventArgs e)
        {

        }

        private void tb_value_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Carriage return (13) and line feed (10) both commit the value. The key is marked
            // handled so it never reaches the text box.
            if(e.KeyChar == 13 || e.KeyChar == 10)
            {
                e.Handled = true;
                this.tb_value_Validating(sender, new CancelEventArgs());
                
            }
        }

        private void tb_value_TextChanged(object sender, EventArgs e)
        {
            // The hover colour marks text that has been edited but not yet validated; validation
            // resets it to the normal background.
            tb_value.BackColor = SumoSettings.CommonColors.Col_Hover;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer positions and sizes are placeholders that VariableSetter_Resize replaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.tb_value = new TextBox();
            this.cb_unit = new ComboBox();
            this.SuspendLayout();
            // 
            // tb_value
            // 
            this.tb_value.Location = new Point(3, 125);
            this.tb_value.Name = "tb_value";
            this.tb_value.Size = new Size(190, 22);
            this.tb_value.TabIndex = 0;
            this.tb_value.TextChanged += new EventHandler(this.tb_value_TextChanged);
            this.tb_value.KeyPress += new KeyPressEventHandler(this.tb_value_KeyPress);
            this.tb_value.Validating += new CancelEventHandler(this.tb_value_Validating);
            this.tb_value.Validated += new EventHandler(this.tb_value_Validated);
            // 
            // cb_unit
            // 
            this.cb_unit.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cb_unit.FormattingEnabled = true;
            this.cb_unit.Location = new Point(199, 125);
            this.cb_unit.Name = "cb_unit";
            this.cb_unit.Size = new Size(99, 24);
            this.cb_unit.TabIndex = 1;
            // 
            // VariableSetter
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.cb_unit);
            this.Controls.Add(this.tb_value);
            this.Name = "VariableSetter";
            this.Size = new Size(301, 150);
            this.Paint += new PaintEventHandler(this.VariableSetter_Paint);
            this.Resize += new EventHandler(this.VariableSetter_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
