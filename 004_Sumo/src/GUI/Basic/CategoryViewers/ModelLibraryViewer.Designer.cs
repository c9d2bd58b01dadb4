namespace Sumo.GUI.Basic.CategoryViewers
{
    partial class ModelLibraryViewer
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
            this.cm_model = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openModelFileReadOnlyModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_model.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_model
            // 
            this.cm_model.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openModelFileReadOnlyModeToolStripMenuItem});
            this.cm_model.Name = "cm_model";
            this.cm_model.Size = new System.Drawing.Size(310, 28);
            // 
            // openModelFileReadOnlyModeToolStripMenuItem
            // 
            this.openModelFileReadOnlyModeToolStripMenuItem.Name = "openModelFileReadOnlyModeToolStripMenuItem";
            this.openModelFileReadOnlyModeToolStripMenuItem.Size = new System.Drawing.Size(309, 24);
            this.openModelFileReadOnlyModeToolStripMenuItem.Text = "Open model file (Read only mode)";
            this.openModelFileReadOnlyModeToolStripMenuItem.Click += new System.EventHandler(this.openModelFileReadOnlyModeToolStripMenuItem_Click);
            // 
            // ModelLibraryViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ModelLibraryViewer";
            this.Size = new System.Drawing.Size(200, 185);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ModelLibraryViewer_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ModelLibraryViewer_MouseClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ModelLibraryViewer_MouseMove);
            this.cm_model.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ContextMenuStrip cm_model;
        private System.Windows.Forms.ToolStripMenuItem openModelFileReadOnlyModeToolStripMenuItem;
    }
}
