namespace Sumo.GUI.Basic.CategoryViewers
{
    partial class CategoryViewer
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CategoryViewer";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CategoryViewer_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CategoryViewer_MouseMove);
            this.ResumeLayout(false);
        }
    }
}
