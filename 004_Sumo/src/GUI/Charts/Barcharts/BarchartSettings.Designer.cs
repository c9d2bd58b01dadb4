namespace Sumo.GUI.Charts.Barcharts
{
    internal partial class BarchartSettings
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tc;
        private System.Windows.Forms.TabPage tp_general;
        private System.Windows.Forms.TabPage tp_columns;
        private System.Windows.Forms.PictureBox pb_chart;
        private System.Windows.Forms.TabPage tp_export;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarchartSettings));
            this.tc = new System.Windows.Forms.TabControl();
            this.tp_general = new System.Windows.Forms.TabPage();
            this.tp_columns = new System.Windows.Forms.TabPage();
            this.pb_chart = new System.Windows.Forms.PictureBox();
            this.tp_export = new System.Windows.Forms.TabPage();
            this.tc.SuspendLayout();
            this.tp_general.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_chart)).BeginInit();
            this.SuspendLayout();
            // 
            // tc
            // 
            this.tc.Controls.Add(this.tp_general);
            this.tc.Controls.Add(this.tp_columns);
            this.tc.Controls.Add(this.tp_export);
            this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tc.Location = new System.Drawing.Point(0, 0);
            this.tc.Name = "tc";
            this.tc.SelectedIndex = 0;
            this.tc.Size = new System.Drawing.Size(504, 384);
            this.tc.TabIndex = 0;
            // 
            // tp_general
            // 
            this.tp_general.Controls.Add(this.pb_chart);
            this.tp_general.Location = new System.Drawing.Point(4, 25);
            this.tp_general.Name = "tp_general";
            this.tp_general.Padding = new System.Windows.Forms.Padding(3);
            this.tp_general.Size = new System.Drawing.Size(496, 355);
            this.tp_general.TabIndex = 0;
            this.tp_general.Text = "general";
            this.tp_general.UseVisualStyleBackColor = true;
            // 
            // tp_columns
            // 
            this.tp_columns.Location = new System.Drawing.Point(4, 25);
            this.tp_columns.Name = "tp_columns";
            this.tp_columns.Padding = new System.Windows.Forms.Padding(3);
            this.tp_columns.Size = new System.Drawing.Size(496, 355);
            this.tp_columns.TabIndex = 1;
            this.tp_columns.Text = "columns";
            this.tp_columns.UseVisualStyleBackColor = true;
            // 
            // pb_chart
            // 
            this.pb_chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pb_chart.Location = new System.Drawing.Point(3, 3);
            this.pb_chart.Name = "pb_chart";
            this.pb_chart.Size = new System.Drawing.Size(490, 349);
            this.pb_chart.TabIndex = 0;
            this.pb_chart.TabStop = false;
            // 
            // tp_export
            // 
            this.tp_export.Location = new System.Drawing.Point(4, 25);
            this.tp_export.Name = "tp_export";
            this.tp_export.Size = new System.Drawing.Size(496, 355);
            this.tp_export.TabIndex = 2;
            this.tp_export.Text = "export";
            this.tp_export.UseVisualStyleBackColor = true;
            // 
            // BarchartSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 384);
            this.Controls.Add(this.tc);
            this.Name = "BarchartSettings";
            this.Text = "BarchartSettings";
            this.Load += new System.EventHandler(this.BarchartSettings_Load);
            this.tc.ResumeLayout(false);
            this.tp_general.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_chart)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
