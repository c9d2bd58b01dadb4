/*
 * Window where the user builds filters. It offers each filter type as a target, the chosen
 * target's operators, a value box and a Require/Remove choice, and Add puts the resulting filter
 * object into the list box. The combo box items are index-aligned with _filters and with the
 * chosen type's Operators, and setting a selected index cascades through the change handlers.
 */
using Sumo.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sumo.Plugins.VariableFilter
{
    class VariableFilterForm : Form
    {
        public SumoCore Core { get; set; }

        private List<FilterType> _filters = new List<FilterType>();

        public VariableFilterForm()
        {
            InitializeComponent();

            _filters.Add(new SymbolFilterType());
        }

        /// <summary>
        /// Closing by the user only hides the form, so the single instance owned by VariableFilterMain keeps
        /// its filter list and can be shown again. The plugin disposes it.
        /// </summary>
        private void VariableFilterForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            this.Hide();
            e.Cancel = true;
        }

        private void VariableFilterForm_Load(object sender, EventArgs e)
        {
            foreach (FilterType ft in _filters)
            {
                cb_filterTarget.Items.Add(ft.Target);
            }
            // Setting index 0 fires the target handler, which fills the operators and selects the
            // first one; that in turn enables or disables the value box. This needs at least one
            // filter type and one operator, or the assignment throws.
            cb_filterTarget.SelectedIndex = 0;
            // Index 0 is Require, which bt_add_Click passes on as include true.
            cb_include.SelectedIndex = 0;
        }

        private void cb_filterTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            cb_operator.Items.Clear();
            if (cb_filterTarget.SelectedIndex < 0)
            {
                return;
            }
            
            // Item positions follow the order of the Operators list, which the operator handler
            // and bt_add_Click rely on when they look up operators by index.
            foreach (OperatorType o in _filters[cb_filterTarget.SelectedIndex].Operators)
            {
                cb_operator.Items.Add(o.OperatorName);
            }

            cb_operator.SelectedIndex = 0;
        }

        private void cb_operator_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_filterTarget.SelectedIndex < 0)
            {
                return;
            }
            if (cb_operator.SelectedIndex < 0)
            {
                return;
            }

            tb_value.Enabled = _filters[cb_filterTarget.SelectedIndex].Operators[cb_operator.SelectedIndex].NeedValue;
        }

        private void bt_add_Click(object sender, EventArgs e)
        {
            // The list box shows each filter through its ToString. For example, Require with
            // Contains and the value Motor appears as Require that Symbol contains 'Motor'.
            lb_filters.Items.Add(
                _filters[cb_filterTarget.SelectedIndex].CreateFilter(
                _filters[cb_filterTarget.SelectedIndex].Operators[cb_operator.SelectedIndex], 
                tb_value.Text, 
                cb_include.SelectedIndex == 0));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cb_filterTarget = new System.Windows.Forms.ComboBox();
            this.cb_operator = new System.Windows.Forms.ComboBox();
            this.tb_value = new System.Windows.Forms.TextBox();
            this.bt_add = new System.Windows.Forms.Button();
            this.lb_filters = new System.Windows.Forms.ListBox();
            this.cb_include = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cb_filterTarget
            // 
            this.cb_filterTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_filterTarget.FormattingEnabled = true;
            this.cb_filterTarget.Location = new System.Drawing.Point(139, 12);
            this.cb_filterTarget.Name = "cb_filterTarget";
            this.cb_filterTarget.Size = new System.Drawing.Size(121, 24);
            this.cb_filterTarget.TabIndex = 0;
            this.cb_filterTarget.SelectedIndexChanged += new System.EventHandler(this.cb_filterTarget_SelectedIndexChanged);
            // 
            // cb_operator
            // 
            this.cb_operator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_operator.FormattingEnabled = true;
            this.cb_operator.Location = new System.Drawing.Point(266, 12);
            this.cb_operator.Name = "cb_operator";
            this.cb_operator.Size = new System.Drawing.Size(121, 24);
            this.cb_operator.TabIndex = 1;
            this.cb_operator.SelectedIndexChanged += new System.EventHandler(this.cb_operator_SelectedIndexChanged);
            // 
            // tb_value
            // 
            this.tb_value.Location = new System.Drawing.Point(393, 12);
            this.tb_value.Name = "tb_value";
            this.tb_value.Size = new System.Drawing.Size(134, 22);
            this.tb_value.TabIndex = 2;
            // 
            // bt_add
            // 
            this.bt_add.Location = new System.Drawing.Point(533, 11);
            this.bt_add.Name = "bt_add";
            this.bt_add.Size = new System.Drawing.Size(93, 23);
            this.bt_add.TabIndex = 3;
            this.bt_add.Text = "Add";
            this.bt_add.UseVisualStyleBackColor = true;
            this.bt_add.Click += new System.EventHandler(this.bt_add_Click);
            // 
            // lb_filters
            // 
            this.lb_filters.FormattingEnabled = true;
            this.lb_filters.ItemHeight = 16;
            this.lb_filters.Location = new System.Drawing.Point(12, 42);
            this.lb_filters.Name = "lb_filters";
            this.lb_filters.Size = new System.Drawing.Size(614, 196);
            this.lb_filters.TabIndex = 4;
            // 
            // cb_include
            // 
            this.cb_include.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_include.FormattingEnabled = true;
            this.cb_include.Items.AddRange(new object[] {
            "Require",
            "Remove"});
            this.cb_include.Location = new System.Drawing.Point(12, 12);
            this.cb_include.Name = "cb_include";
            this.cb_include.Size = new System.Drawing.Size(121, 24);
            this.cb_include.TabIndex = 5;
            // 
            // VariableFilterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 423);
            this.Controls.Add(this.cb_include);
            this.Controls.Add(this.lb_filters);
            this.Controls.Add(this.bt_add);
            this.Controls.Add(this.tb_value);
            this.Controls.Add(this.cb_operator);
            this.Controls.Add(this.cb_filterTarget);
            this.Name = "VariableFilterForm";
            this.Text = "VariableFilterForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VariableFilterForm_FormClosing);
            this.Load += new System.EventHandler(this.VariableFilterForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private ComboBox cb_filterTarget;
        private ComboBox cb_operator;
        private TextBox tb_value;
        private Button bt_add;
        private ListBox lb_filters;
        private ComboBox cb_include;
    }
}
