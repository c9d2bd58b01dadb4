namespace Sumo.GUI.Main
{
    partial class AdvancedCoreWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.sc = new System.Windows.Forms.SplitContainer();
            this.sht = new Sumo.GUI.Basic.VariableTrees.SumoHierarchyTree();
            this.rtb = new System.Windows.Forms.RichTextBox();
            this.tb = new System.Windows.Forms.TextBox();
            this.tm = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
            this.sc.Panel1.SuspendLayout();
            this.sc.Panel2.SuspendLayout();
            this.sc.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc
            // 
            this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc.Location = new System.Drawing.Point(0, 0);
            this.sc.Margin = new System.Windows.Forms.Padding(0);
            this.sc.Name = "sc";
            // 
            // sc.Panel1
            // 
            this.sc.Panel1.Controls.Add(this.sht);
            this.sc.Panel1.Padding = new System.Windows.Forms.Padding(3);
            // 
            // sc.Panel2
            // 
            this.sc.Panel2.Controls.Add(this.rtb);
            this.sc.Panel2.Controls.Add(this.tb);
            this.sc.Panel2.Padding = new System.Windows.Forms.Padding(3);
            this.sc.Size = new System.Drawing.Size(609, 443);
            this.sc.SplitterDistance = 202;
            this.sc.TabIndex = 0;
            // 
            // sht
            // 
            this.sht.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sht.DoubleClickCallback = null;
            this.sht.ItemDragCallback = null;
            this.sht.Location = new System.Drawing.Point(3, 3);
            this.sht.Margin = new System.Windows.Forms.Padding(4);
            this.sht.Name = "sht";
            this.sht.Size = new System.Drawing.Size(196, 437);
            this.sht.TabIndex = 0;
            // 
            // rtb
            // 
            this.rtb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtb.Location = new System.Drawing.Point(3, 3);
            this.rtb.Margin = new System.Windows.Forms.Padding(0);
            this.rtb.Name = "rtb";
            this.rtb.ReadOnly = true;
            this.rtb.Size = new System.Drawing.Size(397, 417);
            this.rtb.TabIndex = 1;
            this.rtb.Text = "";
            // 
            // tb
            // 
            this.tb.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tb.Location = new System.Drawing.Point(3, 420);
            this.tb.Margin = new System.Windows.Forms.Padding(0);
            this.tb.Name = "tb";
            this.tb.Size = new System.Drawing.Size(397, 20);
            this.tb.TabIndex = 0;
            this.tb.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_KeyPress);
            // 
            // tm
            // 
            this.tm.Tick += new System.EventHandler(this.tm_Tick);
            // 
            // AdvancedCoreWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(609, 443);
            this.Controls.Add(this.sc);
            this.KeyPreview = true;
            this.Name = "AdvancedCoreWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AdvancedCoreWindow";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdvancedCoreWindow_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.AdvancedCoreWindow_VisibleChanged);
            this.sc.Panel1.ResumeLayout(false);
            this.sc.Panel2.ResumeLayout(false);
            this.sc.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
            this.sc.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.SplitContainer sc;
        private System.Windows.Forms.RichTextBox rtb;
        private System.Windows.Forms.TextBox tb;
        private Sumo.GUI.Basic.VariableTrees.SumoHierarchyTree sht;
        private System.Windows.Forms.Timer tm;
    }
}
