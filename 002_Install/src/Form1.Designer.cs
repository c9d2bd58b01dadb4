namespace Install
{
	internal partial class Form1
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer tm;

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			tm = new System.Windows.Forms.Timer(components);
			SuspendLayout();
			// 
			// tm
			// 
			tm.Tick += new System.EventHandler(tm_Tick);
			// 
			// Form1
			// 
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			ClientSize = new System.Drawing.Size(725, 438);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			Name = "Form1";
			Text = "Form1";
			FormClosing += new System.Windows.Forms.FormClosingEventHandler(Form1_FormClosing);
			Load += new System.EventHandler(Form1_Load);
			Paint += new System.Windows.Forms.PaintEventHandler(Form1_Paint);
			MouseClick += new System.Windows.Forms.MouseEventHandler(Form1_MouseClick);
			MouseLeave += new System.EventHandler(Form1_MouseLeave);
			MouseMove += new System.Windows.Forms.MouseEventHandler(Form1_MouseMove);
			ResumeLayout(false);
		}
	}
}
