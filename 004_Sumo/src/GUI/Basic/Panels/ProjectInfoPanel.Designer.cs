namespace Sumo.GUI.Basic.Panels
{
    partial class ProjectInfoPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            _boldFont.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectInfoPanel));
            this.dgv_projectissues = new System.Windows.Forms.DataGridView();
            this.c_time = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_message = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_suggestion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bt_close = new System.Windows.Forms.Button();
            this.tc = new System.Windows.Forms.TabControl();
            this.tp_init = new System.Windows.Forms.TabPage();
            this.dgv_init = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tp_projectissues = new System.Windows.Forms.TabPage();
            this.tp_modelbuild = new System.Windows.Forms.TabPage();
            this.dgv_modelbuild = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tp_core = new System.Windows.Forms.TabPage();
            this.dgv_core = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tp_other = new System.Windows.Forms.TabPage();
            this.dgv_other = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn11 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn12 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.il_msgs = new System.Windows.Forms.ImageList(this.components);
            this.tm_read = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_projectissues)).BeginInit();
            this.tc.SuspendLayout();
            this.tp_init.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_init)).BeginInit();
            this.tp_projectissues.SuspendLayout();
            this.tp_modelbuild.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_modelbuild)).BeginInit();
            this.tp_core.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_core)).BeginInit();
            this.tp_other.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_other)).BeginInit();
            this.SuspendLayout();
            // 
            // dgv_projectissues
            // 
            this.dgv_projectissues.AllowUserToAddRows = false;
            this.dgv_projectissues.AllowUserToDeleteRows = false;
            this.dgv_projectissues.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgv_projectissues.BackgroundColor = System.Drawing.Color.White;
            this.dgv_projectissues.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_projectissues.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_projectissues.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.c_time,
            this.c_message,
            this.c_suggestion});
            this.dgv_projectissues.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_projectissues.Location = new System.Drawing.Point(0, 0);
            this.dgv_projectissues.Margin = new System.Windows.Forms.Padding(4);
            this.dgv_projectissues.Name = "dgv_projectissues";
            this.dgv_projectissues.ReadOnly = true;
            this.dgv_projectissues.RowHeadersVisible = false;
            this.dgv_projectissues.Size = new System.Drawing.Size(912, 537);
            this.dgv_projectissues.TabIndex = 3;
            // 
            // c_time
            // 
            this.c_time.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.c_time.HeaderText = "Time";
            this.c_time.Name = "c_time";
            this.c_time.ReadOnly = true;
            this.c_time.Width = 68;
            // 
            // c_message
            // 
            this.c_message.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.c_message.DataPropertyName = "ErrorMessage";
            this.c_message.HeaderText = "Message";
            this.c_message.MinimumWidth = 180;
            this.c_message.Name = "c_message";
            this.c_message.ReadOnly = true;
            // 
            // c_suggestion
            // 
            this.c_suggestion.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.c_suggestion.FillWeight = 20F;
            this.c_suggestion.HeaderText = "Suggestion";
            this.c_suggestion.Name = "c_suggestion";
            this.c_suggestion.ReadOnly = true;
            // 
            // bt_close
            // 
            this.bt_close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_close.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.bt_close.FlatAppearance.BorderSize = 0;
            this.bt_close.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(178, 224, 239);
            this.bt_close.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bt_close.Image = global::Sumo.Properties.Resources.cross1;
            this.bt_close.Location = new System.Drawing.Point(902, 5);
            this.bt_close.Margin = new System.Windows.Forms.Padding(4);
            this.bt_close.Name = "bt_close";
            this.bt_close.Size = new System.Drawing.Size(19, 17);
            this.bt_close.TabIndex = 5;
            this.bt_close.UseVisualStyleBackColor = true;
            this.bt_close.LocationChanged += new System.EventHandler(this.bt_close_LocationChanged);
            this.bt_close.Click += new System.EventHandler(this.bt_close_Click);
            // 
            // tc
            // 
            this.tc.Controls.Add(this.tp_init);
            this.tc.Controls.Add(this.tp_projectissues);
            this.tc.Controls.Add(this.tp_modelbuild);
            this.tc.Controls.Add(this.tp_core);
            this.tc.Controls.Add(this.tp_other);
            this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tc.ImageList = this.il_msgs;
            this.tc.ItemSize = new System.Drawing.Size(180, 21);
            this.tc.Location = new System.Drawing.Point(0, 0);
            this.tc.Name = "tc";
            this.tc.SelectedIndex = 0;
            this.tc.Size = new System.Drawing.Size(920, 566);
            this.tc.TabIndex = 6;
            this.tc.Selected += new System.Windows.Forms.TabControlEventHandler(this.tc_Selected);
            // 
            // tp_init
            // 
            this.tp_init.Controls.Add(this.dgv_init);
            this.tp_init.Location = new System.Drawing.Point(4, 25);
            this.tp_init.Name = "tp_init";
            this.tp_init.Size = new System.Drawing.Size(912, 537);
            this.tp_init.TabIndex = 1;
            this.tp_init.Text = "initialization";
            this.tp_init.UseVisualStyleBackColor = true;
            // 
            // dgv_init
            // 
            this.dgv_init.AllowUserToAddRows = false;
            this.dgv_init.AllowUserToDeleteRows = false;
            this.dgv_init.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgv_init.BackgroundColor = System.Drawing.Color.White;
            this.dgv_init.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_init.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_init.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3});
            this.dgv_init.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_init.Location = new System.Drawing.Point(0, 0);
            this.dgv_init.Margin = new System.Windows.Forms.Padding(4);
            this.dgv_init.Name = "dgv_init";
            this.dgv_init.ReadOnly = true;
            this.dgv_init.RowHeadersVisible = false;
            this.dgv_init.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgv_init.Size = new System.Drawing.Size(912, 537);
            this.dgv_init.TabIndex = 4;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn1.HeaderText = "Time";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 68;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn2.DataPropertyName = "ErrorMessage";
            this.dataGridViewTextBoxColumn2.HeaderText = "Message";
            this.dataGridViewTextBoxColumn2.MinimumWidth = 180;
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn3.FillWeight = 20F;
            this.dataGridViewTextBoxColumn3.HeaderText = "Suggestion";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            // 
            // tp_projectissues
            // 
            this.tp_projectissues.Controls.Add(this.dgv_projectissues);
            this.tp_projectissues.Location = new System.Drawing.Point(4, 25);
            this.tp_projectissues.Name = "tp_projectissues";
            this.tp_projectissues.Size = new System.Drawing.Size(912, 537);
            this.tp_projectissues.TabIndex = 0;
            this.tp_projectissues.Text = "projectissues";
            this.tp_projectissues.UseVisualStyleBackColor = true;
            // 
            // tp_modelbuild
            // 
            this.tp_modelbuild.Controls.Add(this.dgv_modelbuild);
            this.tp_modelbuild.Location = new System.Drawing.Point(4, 25);
            this.tp_modelbuild.Name = "tp_modelbuild";
            this.tp_modelbuild.Size = new System.Drawing.Size(912, 537);
            this.tp_modelbuild.TabIndex = 2;
            this.tp_modelbuild.Text = "model building";
            this.tp_modelbuild.UseVisualStyleBackColor = true;
            // 
            // dgv_modelbuild
            // 
            this.dgv_modelbuild.AllowUserToAddRows = false;
            this.dgv_modelbuild.AllowUserToDeleteRows = false;
            this.dgv_modelbuild.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgv_modelbuild.BackgroundColor = System.Drawing.Color.White;
            this.dgv_modelbuild.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_modelbuild.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_modelbuild.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn4,
            this.dataGridViewTextBoxColumn5,
            this.dataGridViewTextBoxColumn6});
            this.dgv_modelbuild.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_modelbuild.Location = new System.Drawing.Point(0, 0);
            this.dgv_modelbuild.Margin = new System.Windows.Forms.Padding(4);
            this.dgv_modelbuild.Name = "dgv_modelbuild";
            this.dgv_modelbuild.ReadOnly = true;
            this.dgv_modelbuild.RowHeadersVisible = false;
            this.dgv_modelbuild.Size = new System.Drawing.Size(912, 537);
            this.dgv_modelbuild.TabIndex = 5;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn4.HeaderText = "Time";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Width = 68;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn5.DataPropertyName = "ErrorMessage";
            this.dataGridViewTextBoxColumn5.HeaderText = "Message";
            this.dataGridViewTextBoxColumn5.MinimumWidth = 180;
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn6
            // 
            this.dataGridViewTextBoxColumn6.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn6.FillWeight = 20F;
            this.dataGridViewTextBoxColumn6.HeaderText = "Suggestion";
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.ReadOnly = true;
            // 
            // tp_core
            // 
            this.tp_core.Controls.Add(this.dgv_core);
            this.tp_core.Location = new System.Drawing.Point(4, 25);
            this.tp_core.Name = "tp_core";
            this.tp_core.Size = new System.Drawing.Size(912, 537);
            this.tp_core.TabIndex = 4;
            this.tp_core.Text = "sumocore";
            this.tp_core.UseVisualStyleBackColor = true;
            // 
            // dgv_core
            // 
            this.dgv_core.AllowUserToAddRows = false;
            this.dgv_core.AllowUserToDeleteRows = false;
            this.dgv_core.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgv_core.BackgroundColor = System.Drawing.Color.White;
            this.dgv_core.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_core.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_core.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn7,
            this.dataGridViewTextBoxColumn8,
            this.dataGridViewTextBoxColumn9});
            this.dgv_core.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_core.Location = new System.Drawing.Point(0, 0);
            this.dgv_core.Margin = new System.Windows.Forms.Padding(4);
            this.dgv_core.Name = "dgv_core";
            this.dgv_core.ReadOnly = true;
            this.dgv_core.RowHeadersVisible = false;
            this.dgv_core.Size = new System.Drawing.Size(912, 537);
            this.dgv_core.TabIndex = 5;
            // 
            // dataGridViewTextBoxColumn7
            // 
            this.dataGridViewTextBoxColumn7.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn7.HeaderText = "Time";
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.ReadOnly = true;
            this.dataGridViewTextBoxColumn7.Width = 68;
            // 
            // dataGridViewTextBoxColumn8
            // 
            this.dataGridViewTextBoxColumn8.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn8.DataPropertyName = "ErrorMessage";
            this.dataGridViewTextBoxColumn8.HeaderText = "Message";
            this.dataGridViewTextBoxColumn8.MinimumWidth = 180;
            this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
            this.dataGridViewTextBoxColumn8.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn9
            // 
            this.dataGridViewTextBoxColumn9.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn9.FillWeight = 20F;
            this.dataGridViewTextBoxColumn9.HeaderText = "Suggestion";
            this.dataGridViewTextBoxColumn9.Name = "dataGridViewTextBoxColumn9";
            this.dataGridViewTextBoxColumn9.ReadOnly = true;
            // 
            // tp_other
            // 
            this.tp_other.Controls.Add(this.dgv_other);
            this.tp_other.Location = new System.Drawing.Point(4, 25);
            this.tp_other.Name = "tp_other";
            this.tp_other.Size = new System.Drawing.Size(912, 537);
            this.tp_other.TabIndex = 3;
            this.tp_other.Text = "other";
            this.tp_other.UseVisualStyleBackColor = true;
            // 
            // dgv_other
            // 
            this.dgv_other.AllowUserToAddRows = false;
            this.dgv_other.AllowUserToDeleteRows = false;
            this.dgv_other.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgv_other.BackgroundColor = System.Drawing.Color.White;
            this.dgv_other.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_other.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_other.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn10,
            this.dataGridViewTextBoxColumn11,
            this.dataGridViewTextBoxColumn12});
            this.dgv_other.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_other.Location = new System.Drawing.Point(0, 0);
            this.dgv_other.Margin = new System.Windows.Forms.Padding(4);
            this.dgv_other.Name = "dgv_other";
            this.dgv_other.ReadOnly = true;
            this.dgv_other.RowHeadersVisible = false;
            this.dgv_other.Size = new System.Drawing.Size(912, 537);
            this.dgv_other.TabIndex = 5;
            // 
            // dataGridViewTextBoxColumn10
            // 
            this.dataGridViewTextBoxColumn10.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn10.HeaderText = "Time";
            this.dataGridViewTextBoxColumn10.Name = "dataGridViewTextBoxColumn10";
            this.dataGridViewTextBoxColumn10.ReadOnly = true;
            this.dataGridViewTextBoxColumn10.Width = 68;
            // 
            // dataGridViewTextBoxColumn11
            // 
            this.dataGridViewTextBoxColumn11.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn11.DataPropertyName = "ErrorMessage";
            this.dataGridViewTextBoxColumn11.HeaderText = "Message";
            this.dataGridViewTextBoxColumn11.MinimumWidth = 180;
            this.dataGridViewTextBoxColumn11.Name = "dataGridViewTextBoxColumn11";
            this.dataGridViewTextBoxColumn11.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn12
            // 
            this.dataGridViewTextBoxColumn12.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn12.FillWeight = 20F;
            this.dataGridViewTextBoxColumn12.HeaderText = "Suggestion";
            this.dataGridViewTextBoxColumn12.Name = "dataGridViewTextBoxColumn12";
            this.dataGridViewTextBoxColumn12.ReadOnly = true;
            // 
            // il_msgs
            // 
            this.il_msgs.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("il_msgs.ImageStream")));
            this.il_msgs.TransparentColor = System.Drawing.Color.Transparent;
            this.il_msgs.Images.SetKeyName(0, "newmsg.png");
            // 
            // tm_read
            // 
            this.tm_read.Interval = 500;
            this.tm_read.Tick += new System.EventHandler(this.tm_read_Tick);
            // 
            // ProjectInfoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightBlue;
            this.Controls.Add(this.bt_close);
            this.Controls.Add(this.tc);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ProjectInfoPanel";
            this.Size = new System.Drawing.Size(920, 566);
            this.Load += new System.EventHandler(this.ProjectInfoPanel_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ProjectInfoPanel_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ProjectInfoPanel_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ProjectInfoPanel_MouseUp);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_projectissues)).EndInit();
            this.tc.ResumeLayout(false);
            this.tp_init.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_init)).EndInit();
            this.tp_projectissues.ResumeLayout(false);
            this.tp_modelbuild.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_modelbuild)).EndInit();
            this.tp_core.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_core)).EndInit();
            this.tp_other.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_other)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.DataGridView dgv_projectissues;
        private System.Windows.Forms.Button bt_close;
        private System.Windows.Forms.TabControl tc;
        private System.Windows.Forms.TabPage tp_projectissues;
        private System.Windows.Forms.TabPage tp_init;
        private System.Windows.Forms.DataGridView dgv_init;
        private System.Windows.Forms.TabPage tp_modelbuild;
        private System.Windows.Forms.TabPage tp_other;
        private System.Windows.Forms.ImageList il_msgs;
        private System.Windows.Forms.TabPage tp_core;
        private System.Windows.Forms.DataGridView dgv_modelbuild;
        private System.Windows.Forms.DataGridView dgv_core;
        private System.Windows.Forms.DataGridView dgv_other;
        private System.Windows.Forms.Timer tm_read;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn9;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn10;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn11;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn12;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_time;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_message;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_suggestion;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
    }
}
