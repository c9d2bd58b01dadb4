namespace Sumo.GUI.Main {
    partial class NoteForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.rtb = new Sumo.GUI.Basic.InputFields.RichPlainTextbox();
            this.rf_formatter = new Sumo.GUI.Basic.InputFields.RTBFormatter();
            this.SuspendLayout();
            // 
            // rtb
            // 
            this.rtb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtb.Location = new System.Drawing.Point(0, 30);
            this.rtb.Name = "rtb";
            this.rtb.Size = new System.Drawing.Size(623, 383);
            this.rtb.TabIndex = 0;
            this.rtb.Text = "";
            // 
            // rf_formatter
            // 
            this.rf_formatter.BackColor = System.Drawing.Color.White;
            this.rf_formatter.Dock = System.Windows.Forms.DockStyle.Top;
            this.rf_formatter.Location = new System.Drawing.Point(0, 0);
            this.rf_formatter.Name = "rf_formatter";
            this.rf_formatter.RichTextBox = this.rtb;
            this.rf_formatter.Size = new System.Drawing.Size(623, 30);
            this.rf_formatter.TabIndex = 1;
            // 
            // NoteForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(623, 413);
            this.Controls.Add(this.rtb);
            this.Controls.Add(this.rf_formatter);
            this.Name = "NoteForm";
            this.Text = "NoteForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NoteForm_FormClosing);
            this.Load += new System.EventHandler(this.NoteForm_Load);
            this.ResumeLayout(false);
        }

        private Sumo.GUI.Basic.InputFields.RichPlainTextbox rtb;
        private Sumo.GUI.Basic.InputFields.RTBFormatter rf_formatter;
    }
}
