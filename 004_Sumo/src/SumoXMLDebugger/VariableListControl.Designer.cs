namespace SumoXMLDebugger
{
	internal partial class VariableListControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Splits the quick-select box from the variable list.
		/// </summary>
		private System.Windows.Forms.SplitContainer sc_var;

		/// <summary>
		/// Quick-select combo box.
		/// </summary>
		private System.Windows.Forms.ComboBox cb_quick;

		/// <summary>
		/// List of the variables found.
		/// </summary>
		public System.Windows.Forms.ListBox VariableList;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.sc_var = new System.Windows.Forms.SplitContainer();
			this.cb_quick = new System.Windows.Forms.ComboBox();
			this.VariableList = new System.Windows.Forms.ListBox();
			((System.ComponentModel.ISupportInitialize)(this.sc_var)).BeginInit();
			this.sc_var.Panel1.SuspendLayout();
			this.sc_var.Panel2.SuspendLayout();
			this.sc_var.SuspendLayout();
			this.SuspendLayout();
			// 
			// sc_var
			// 
			this.sc_var.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sc_var.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.sc_var.IsSplitterFixed = true;
			this.sc_var.Location = new System.Drawing.Point(0, 0);
			this.sc_var.Name = "sc_var";
			this.sc_var.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// sc_var.Panel1
			// 
			this.sc_var.Panel1.Controls.Add(this.cb_quick);
			this.sc_var.Panel1MinSize = 20;
			// 
			// sc_var.Panel2
			// 
			this.sc_var.Panel2.Controls.Add(this.VariableList);
			this.sc_var.Size = new System.Drawing.Size(283, 320);
			this.sc_var.SplitterDistance = 25;
			this.sc_var.TabIndex = 2;
			// 
			// cb_quick
			// 
			this.cb_quick.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cb_quick.FormattingEnabled = true;
			this.cb_quick.Location = new System.Drawing.Point(0, 0);
			this.cb_quick.Name = "cb_quick";
			this.cb_quick.Size = new System.Drawing.Size(283, 21);
			this.cb_quick.TabIndex = 0;
			this.cb_quick.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cb_quick_KeyPress);
			// 
			// VariableList
			// 
			this.VariableList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.VariableList.FormattingEnabled = true;
			this.VariableList.Location = new System.Drawing.Point(0, 0);
			this.VariableList.Name = "VariableList";
			this.VariableList.Size = new System.Drawing.Size(283, 291);
			this.VariableList.TabIndex = 0;
			// 
			// VariableListControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.sc_var);
			this.Name = "VariableListControl";
			this.Size = new System.Drawing.Size(283, 320);
			this.Load += new System.EventHandler(this.VariableListControl_Load);
			this.sc_var.Panel1.ResumeLayout(false);
			this.sc_var.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sc_var)).EndInit();
			this.sc_var.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
