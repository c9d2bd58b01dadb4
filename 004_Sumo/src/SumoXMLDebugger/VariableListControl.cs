namespace SumoXMLDebugger
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using static Sumo.Support.DataManipulation.Constants;


	/// <summary>
	/// User control for showing a list of variables.
	/// </summary>
	internal partial class VariableListControl : UserControl
	{
		/// <summary>
		/// Gets or sets the XML to explore.
		/// </summary>
		public SumoXML SumoXML { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="VariableListControl"/> class.
		/// </summary>
		public VariableListControl()
		{
			this.InitializeComponent();
		}


		/// <summary>
		/// Event catching input to the quick-select combo box.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void cb_quick_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				string text = cb_quick.Text;
				// Removing before inserting keeps each search text in the history once and moves
				// the latest one to the top.
				cb_quick.Items.Remove(text);
				cb_quick.Items.Insert(0, text);
				List<SumoVariable> vars = this.SumoXML.FindVariable(text);
				this.VariableList.Items.Clear();
				foreach (SumoVariable sv in vars)
				{
					_ = this.VariableList.Items.Add(sv);
				}

				// The text is set again after the item list changes, so the searched term stays in
				// the box.
				cb_quick.Text = text;
				// Marking the key as handled stops the combo box from processing the Enter key any
				// further.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Event called when the control is loaded.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void VariableListControl_Load(object sender, EventArgs e)
		{
			// The quick-select row is fixed at 1.5 default font heights so it scales with DPI; a
			// height of 13 gives 19 pixels.
			this.sc_var.SplitterDistance = this.sc_var.Panel1MinSize =
				(int)(DPI.DefaultFontHeight * 1.5f);
		}
	}
}
