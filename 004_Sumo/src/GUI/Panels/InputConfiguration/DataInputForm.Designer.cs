namespace Sumo.GUI.Panels.InputConfiguration
{
    partial class DataInputForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.sc = new System.Windows.Forms.SplitContainer();
            this.lb_cycleend = new System.Windows.Forms.Label();
            this.tb_cycletime = new System.Windows.Forms.TextBox();
            this.lb_cyclemid = new System.Windows.Forms.Label();
            this.tb_cyclestart = new System.Windows.Forms.TextBox();
            this.cb_cycle = new System.Windows.Forms.CheckBox();
            this.cb_interpolation = new System.Windows.Forms.ComboBox();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.bt_paste = new System.Windows.Forms.Button();
            this.dgv_data = new System.Windows.Forms.DataGridView();
            this.bt_help = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
            this.sc.Panel1.SuspendLayout();
            this.sc.Panel2.SuspendLayout();
            this.sc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_data)).BeginInit();
            this.SuspendLayout();
            // 
            // sc
            // 
            this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.sc.IsSplitterFixed = true;
            this.sc.Location = new System.Drawing.Point(0, 0);
            this.sc.Margin = new System.Windows.Forms.Padding(4);
            this.sc.Name = "sc";
            this.sc.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // sc.Panel1
            // 
            this.sc.Panel1.AutoScroll = true;
            this.sc.Panel1.Controls.Add(this.bt_help);
            this.sc.Panel1.Controls.Add(this.lb_cycleend);
            this.sc.Panel1.Controls.Add(this.tb_cycletime);
            this.sc.Panel1.Controls.Add(this.lb_cyclemid);
            this.sc.Panel1.Controls.Add(this.tb_cyclestart);
            this.sc.Panel1.Controls.Add(this.cb_cycle);
            this.sc.Panel1.Controls.Add(this.cb_interpolation);
            this.sc.Panel1.Controls.Add(this.tb_name);
            this.sc.Panel1.Controls.Add(this.bt_paste);
            // 
            // sc.Panel2
            // 
            this.sc.Panel2.Controls.Add(this.dgv_data);
            this.sc.Size = new System.Drawing.Size(1707, 345);
            this.sc.SplitterDistance = 40;
            this.sc.SplitterWidth = 5;
            this.sc.TabIndex = 0;
            // 
            // lb_cycleend
            // 
            this.lb_cycleend.AutoSize = true;
            this.lb_cycleend.Location = new System.Drawing.Point(919, 11);
            this.lb_cycleend.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_cycleend.Name = "lb_cycleend";
            this.lb_cycleend.Size = new System.Drawing.Size(44, 17);
            this.lb_cycleend.TabIndex = 7;
            this.lb_cycleend.Text = "hours";
            // 
            // tb_cycletime
            // 
            this.tb_cycletime.Location = new System.Drawing.Point(861, 7);
            this.tb_cycletime.Margin = new System.Windows.Forms.Padding(4);
            this.tb_cycletime.Name = "tb_cycletime";
            this.tb_cycletime.Size = new System.Drawing.Size(59, 22);
            this.tb_cycletime.TabIndex = 7;
            this.tb_cycletime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_cycletime_KeyPress);
            this.tb_cycletime.Leave += new System.EventHandler(this.tb_cycletime_Leave);
            // 
            // lb_cyclemid
            // 
            this.lb_cyclemid.AutoSize = true;
            this.lb_cyclemid.Location = new System.Drawing.Point(767, 11);
            this.lb_cyclemid.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_cyclemid.Name = "lb_cyclemid";
            this.lb_cyclemid.Size = new System.Drawing.Size(87, 17);
            this.lb_cyclemid.TabIndex = 6;
            this.lb_cyclemid.Text = "hours, every";
            this.lb_cyclemid.Visible = false;
            // 
            // tb_cyclestart
            // 
            this.tb_cyclestart.BackColor = System.Drawing.Color.LightGray;
            this.tb_cyclestart.Enabled = false;
            this.tb_cyclestart.Location = new System.Drawing.Point(699, 7);
            this.tb_cyclestart.Margin = new System.Windows.Forms.Padding(4);
            this.tb_cyclestart.Name = "tb_cyclestart";
            this.tb_cyclestart.Size = new System.Drawing.Size(59, 22);
            this.tb_cyclestart.TabIndex = 5;
            this.tb_cyclestart.Text = "0";
            this.tb_cyclestart.Visible = false;
            this.tb_cyclestart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_cyclestart_KeyPress);
            this.tb_cyclestart.Leave += new System.EventHandler(this.tb_cyclestart_Leave);
            // 
            // cb_cycle
            // 
            this.cb_cycle.AutoSize = true;
            this.cb_cycle.Location = new System.Drawing.Point(543, 10);
            this.cb_cycle.Margin = new System.Windows.Forms.Padding(4);
            this.cb_cycle.Name = "cb_cycle";
            this.cb_cycle.Size = new System.Drawing.Size(145, 21);
            this.cb_cycle.TabIndex = 4;
            this.cb_cycle.Text = "cycle starting from";
            this.cb_cycle.UseVisualStyleBackColor = true;
            this.cb_cycle.CheckedChanged += new System.EventHandler(this.cb_cycle_CheckedChanged);
            // 
            // cb_interpolation
            // 
            this.cb_interpolation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_interpolation.FormattingEnabled = true;
            this.cb_interpolation.Location = new System.Drawing.Point(373, 7);
            this.cb_interpolation.Margin = new System.Windows.Forms.Padding(4);
            this.cb_interpolation.Name = "cb_interpolation";
            this.cb_interpolation.Size = new System.Drawing.Size(160, 24);
            this.cb_interpolation.TabIndex = 3;
            this.cb_interpolation.SelectedIndexChanged += new System.EventHandler(this.cb_interpolation_SelectedIndexChanged);
            // 
            // tb_name
            // 
            this.tb_name.Location = new System.Drawing.Point(204, 7);
            this.tb_name.Margin = new System.Windows.Forms.Padding(4);
            this.tb_name.Name = "tb_name";
            this.tb_name.Size = new System.Drawing.Size(160, 22);
            this.tb_name.TabIndex = 2;
            this.tb_name.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_name_KeyPress);
            this.tb_name.Leave += new System.EventHandler(this.tb_name_Leave);
            this.tb_name.Validated += new System.EventHandler(this.tb_name_Validated);
            // 
            // bt_paste
            // 
            this.bt_paste.AutoSize = true;
            this.bt_paste.Location = new System.Drawing.Point(4, 5);
            this.bt_paste.Margin = new System.Windows.Forms.Padding(4);
            this.bt_paste.Name = "bt_paste";
            this.bt_paste.Size = new System.Drawing.Size(196, 33);
            this.bt_paste.TabIndex = 0;
            this.bt_paste.Text = "paste from clipboard";
            this.bt_paste.UseVisualStyleBackColor = true;
            this.bt_paste.Click += new System.EventHandler(this.bt_paste_Click);
            // 
            // dgv_data
            // 
            this.dgv_data.AllowUserToAddRows = false;
            this.dgv_data.AllowUserToDeleteRows = false;
            this.dgv_data.BackgroundColor = System.Drawing.Color.White;
            this.dgv_data.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_data.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_data.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_data.Location = new System.Drawing.Point(0, 0);
            this.dgv_data.Margin = new System.Windows.Forms.Padding(4);
            this.dgv_data.Name = "dgv_data";
            this.dgv_data.ReadOnly = true;
            this.dgv_data.RowHeadersVisible = false;
            this.dgv_data.Size = new System.Drawing.Size(1707, 300);
            this.dgv_data.TabIndex = 2;
            // 
            // bt_help
            // 
            this.bt_help.BackColor = System.Drawing.SystemColors.Control;
            this.bt_help.Location = new System.Drawing.Point(986, 6);
            this.bt_help.Name = "bt_help";
            this.bt_help.Size = new System.Drawing.Size(27, 27);
            this.bt_help.TabIndex = 8;
            this.bt_help.Text = "?";
            this.bt_help.UseVisualStyleBackColor = false;
            this.bt_help.Click += new System.EventHandler(this.bt_help_Click);
            // 
            // DataInputForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.sc);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "DataInputForm";
            this.Size = new System.Drawing.Size(1707, 345);
            this.sc.Panel1.ResumeLayout(false);
            this.sc.Panel1.PerformLayout();
            this.sc.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
            this.sc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_data)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.SplitContainer sc;
        private System.Windows.Forms.Button bt_paste;
        private System.Windows.Forms.DataGridView dgv_data;
        private System.Windows.Forms.TextBox tb_name;
        private System.Windows.Forms.ComboBox cb_interpolation;
        private System.Windows.Forms.CheckBox cb_cycle;
        private System.Windows.Forms.Label lb_cycleend;
        private System.Windows.Forms.TextBox tb_cycletime;
        private System.Windows.Forms.Label lb_cyclemid;
        private System.Windows.Forms.TextBox tb_cyclestart;
        private System.Windows.Forms.Button bt_help;
    }
}
