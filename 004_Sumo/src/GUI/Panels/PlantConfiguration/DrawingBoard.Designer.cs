using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support.Logging;

namespace Sumo.GUI.Panels.PlantConfiguration
{
    partial class DrawingBoard
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
			this.tc_puoptions = new Sumo.GUI.Basic.Panels.DyPanelTC();
			this.pn_table = new Sumo.GUI.Basic.Panels.DyPanel();
			this.rtb_notes = new System.Windows.Forms.RichTextBox();
			this.lb_notes = new System.Windows.Forms.Label();
			this.rtb_formatter = new Sumo.GUI.Basic.InputFields.RTBFormatter();
			this.pn_left = new Sumo.GUI.Basic.Panels.DyPanel();
			this.cv_toolbox = new Sumo.GUI.Basic.CategoryViewers.CategoryViewer();
			this.lb_elementlist = new System.Windows.Forms.Label();
			this.pn_locals = new Sumo.GUI.Basic.Panels.DyPanel();
			this.pn_puselect = new Sumo.GUI.Basic.Panels.PUSelectPanel();
			this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
			this.fp.SuspendLayout();
			this.pn_table.SuspendLayout();
			this.pn_left.SuspendLayout();
			this.pn_locals.SuspendLayout();
			this.SuspendLayout();
			// 
			// fp
			// 
			this.fp.BackColor = System.Drawing.Color.White;
			this.fp.BottomLeft = this.tc_puoptions;
			this.fp.BottomRight = this.pn_table;
			this.fp.Controls.Add(this.pn_table);
			this.fp.Controls.Add(this.tc_puoptions);
			this.fp.Controls.Add(this.pn_left);
			this.fp.Controls.Add(this.pn_right);
			this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fp.HorizontalSplit = 0.5F;
			this.fp.Location = new System.Drawing.Point(0, 0);
			this.fp.Margin = new System.Windows.Forms.Padding(4);
			this.fp.MinSize = 50;
			this.fp.Name = "fp";
			this.fp.Size = new System.Drawing.Size(933, 492);
			this.fp.TabIndex = 2;
			this.fp.TopLeft = this.pn_left;
			this.fp.TopRight = this.pn_right;
			this.fp.VerticalSplit = 0.5F;
			// 
			// tc_puoptions
			// 
			this.tc_puoptions.AllowReorder = false;
			this.tc_puoptions.BackColor = System.Drawing.Color.White;
			this.tc_puoptions.ButtonHeight = 20;
			this.tc_puoptions.ButtonLineRightMargin = 0;
			this.tc_puoptions.FirstButtonX = 0;
			this.tc_puoptions.HoverFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold);
			this.tc_puoptions.Location = new System.Drawing.Point(10, 251);
			this.tc_puoptions.Name = "tc_puoptions";
			this.tc_puoptions.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
			this.tc_puoptions.Size = new System.Drawing.Size(451, 231);
			this.tc_puoptions.TabButtonStyle = Sumo.GUI.Basic.Panels.TabButtonStyle.Skretch;
			this.tc_puoptions.TabIndex = 3;
			this.tc_puoptions.TitleMargin = 2F;
			// 
			// pn_table
			// 
			this.pn_table.AutoVertical = false;
			this.pn_table.BackColor = System.Drawing.Color.White;
			this.pn_table.Controls.Add(this.rtb_notes);
			this.pn_table.Controls.Add(this.lb_notes);
			this.pn_table.Controls.Add(this.rtb_formatter);
			this.pn_table.ITCPage_Color = System.Drawing.Color.White;
			this.pn_table.Location = new System.Drawing.Point(471, 251);
			this.pn_table.Margin = new System.Windows.Forms.Padding(4);
			this.pn_table.Name = "pn_table";
			this.pn_table.ShowScrollbars = false;
			this.pn_table.Size = new System.Drawing.Size(452, 231);
			this.pn_table.TabIndex = 0;
			// 
			// rtb_notes
			// 
			this.rtb_notes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtb_notes.Location = new System.Drawing.Point(0, 51);
			this.rtb_notes.Name = "rtb_notes";
			this.rtb_notes.Size = new System.Drawing.Size(452, 180);
			this.rtb_notes.TabIndex = 2;
			this.rtb_notes.Text = "";
			this.rtb_notes.TextChanged += new System.EventHandler(this.rtb_notes_TextChanged);
			// 
			// lb_notes
			// 
			this.lb_notes.AutoSize = true;
			this.lb_notes.BackColor = System.Drawing.Color.White;
			this.lb_notes.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_notes.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lb_notes.ForeColor = System.Drawing.Color.Navy;
			this.lb_notes.Location = new System.Drawing.Point(0, 30);
			this.lb_notes.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lb_notes.Name = "lb_notes";
			this.lb_notes.Size = new System.Drawing.Size(49, 21);
			this.lb_notes.TabIndex = 4;
			this.lb_notes.Text = "notes";
			// 
			// rtb_formatter
			// 
			this.rtb_formatter.BackColor = System.Drawing.Color.White;
			this.rtb_formatter.Dock = System.Windows.Forms.DockStyle.Top;
			this.rtb_formatter.Location = new System.Drawing.Point(0, 0);
			this.rtb_formatter.Name = "rtb_formatter";
			this.rtb_formatter.RichTextBox = this.rtb_notes;
			this.rtb_formatter.Size = new System.Drawing.Size(452, 30);
			this.rtb_formatter.TabIndex = 1;
			this.rtb_formatter.Visible = false;
			// 
			// pn_left
			// 
			this.pn_left.AutoVertical = false;
			this.pn_left.BackColor = System.Drawing.Color.White;
			this.pn_left.Controls.Add(this.cv_toolbox);
			this.pn_left.Controls.Add(this.lb_elementlist);
			this.pn_left.Controls.Add(this.pn_locals);
			this.pn_left.ITCPage_Color = System.Drawing.Color.White;
			this.pn_left.Location = new System.Drawing.Point(10, 10);
			this.pn_left.Margin = new System.Windows.Forms.Padding(4);
			this.pn_left.Name = "pn_left";
			this.pn_left.ShowScrollbars = false;
			this.pn_left.Size = new System.Drawing.Size(451, 231);
			this.pn_left.TabIndex = 0;
			this.pn_left.Resize += new System.EventHandler(this.pn_left_Resize);
			// 
			// cv_toolbox
			// 
			this.cv_toolbox.CategorySpace = 24F;
			this.cv_toolbox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cv_toolbox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.cv_toolbox.GridSize = 40F;
			this.cv_toolbox.ItemSize = 36F;
			this.cv_toolbox.LanguageComponent = "DRAWINGBOARD";
			this.cv_toolbox.Location = new System.Drawing.Point(0, 21);
			this.cv_toolbox.Margin = new System.Windows.Forms.Padding(5);
			this.cv_toolbox.Name = "cv_toolbox";
			this.cv_toolbox.ScrollUp = 0F;
			this.cv_toolbox.Selected = null;
			this.cv_toolbox.Size = new System.Drawing.Size(451, 210);
			this.cv_toolbox.TabIndex = 2;
			// 
			// lb_elementlist
			// 
			this.lb_elementlist.AutoSize = true;
			this.lb_elementlist.BackColor = System.Drawing.Color.White;
			this.lb_elementlist.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_elementlist.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lb_elementlist.ForeColor = System.Drawing.Color.Navy;
			this.lb_elementlist.Location = new System.Drawing.Point(0, 0);
			this.lb_elementlist.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lb_elementlist.Name = "lb_elementlist";
			this.lb_elementlist.Size = new System.Drawing.Size(92, 21);
			this.lb_elementlist.TabIndex = 3;
			this.lb_elementlist.Text = "element list";
			// 
			// pn_locals
			// 
			this.pn_locals.AutoVertical = false;
			this.pn_locals.BackColor = System.Drawing.Color.White;
			this.pn_locals.Controls.Add(this.pn_puselect);
			this.pn_locals.ITCPage_Color = System.Drawing.Color.White;
			this.pn_locals.Location = new System.Drawing.Point(10, 251);
			this.pn_locals.Margin = new System.Windows.Forms.Padding(4);
			this.pn_locals.Name = "pn_locals";
			this.pn_locals.ShowScrollbars = false;
			this.pn_locals.Size = new System.Drawing.Size(451, 231);
			this.pn_locals.TabIndex = 0;
			// 
			// pn_puselect
			// 
			this.pn_puselect.AutoHorizontal = true;
			this.pn_puselect.AutoHorizontalVal = 0;
			this.pn_puselect.AutoVertical = true;
			this.pn_puselect.AutoVerticalVal = 0;
			this.pn_puselect.BackColor = System.Drawing.Color.White;
			this.pn_puselect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pn_puselect.ITCPage_Color = System.Drawing.Color.White;
			this.pn_puselect.Location = new System.Drawing.Point(0, 0);
			this.pn_puselect.Manual = false;
			this.pn_puselect.Name = "pn_puselect";
			this.pn_puselect.ShowScrollbars = true;
			this.pn_puselect.Size = new System.Drawing.Size(451, 231);
			this.pn_puselect.TabIndex = 2;
			// 
			// pn_right
			// 
			this.pn_right.AutoVertical = false;
			this.pn_right.BackColor = System.Drawing.Color.White;
			this.pn_right.ITCPage_Color = System.Drawing.Color.White;
			this.pn_right.Location = new System.Drawing.Point(471, 10);
			this.pn_right.Margin = new System.Windows.Forms.Padding(4);
			this.pn_right.Name = "pn_right";
			this.pn_right.ShowScrollbars = true;
			this.pn_right.Size = new System.Drawing.Size(452, 231);
			this.pn_right.TabIndex = 0;
			// 
			// DrawingBoard
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.Controls.Add(this.fp);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "DrawingBoard";
			this.Size = new System.Drawing.Size(933, 492);
			this.VisibleChanged += new System.EventHandler(this.DrawingBoard_VisibleChanged);
			this.fp.ResumeLayout(false);
			this.pn_table.ResumeLayout(false);
			this.pn_table.PerformLayout();
			this.pn_left.ResumeLayout(false);
			this.pn_left.PerformLayout();
			this.pn_locals.ResumeLayout(false);
			this.ResumeLayout(false);

        }	
		#endregion

		#region Methods

		private void pn_left_Resize(object sender, EventArgs e)
        {
            try
            {
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: " + "plant configuration pn_left");

                float scroll = cv_toolbox.EstimatedHeight - cv_toolbox.Height;
                if (scroll < 0)
                {
                    scroll = 0;
                }

                if (scroll < pn_left.VerticalScrollBar.Value)
                {
                    pn_left.VerticalScrollBar.Value = scroll;
                    cv_toolbox.ScrollUp = scroll;
                }

                pn_left.VerticalScrollBar.PreferredMaximum = scroll;
                pn_left.VerticalScrollBar.ViewArea = cv_toolbox.Height;
                pn_left.VerticalScrollBar.Refresh();


            }
            catch (Exception exc)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(exc);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        private void VerticalScrollBar_Scroll(object sender, EventArgs e)
        {
            ToolTipWindow.HideToolTip();
            cv_toolbox.ScrollUp = (int)pn_left.VerticalScrollBar.Value;
            cv_toolbox.Refresh();
        }

        private void DrawingBoard_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible && _table != null)
            {
                pn_left_Resize(this, null);
                fp.VerticalSplit = (float) _table.Project.VerticalSplitterPercentagle;
                fp.HorizontalSplit = (float) _table.Project.HorizontalSplitterPercentagle;
            }
        }

        private Bitmap BitmapStr(string text)
        {
            var bmp = new Bitmap(50, 50);
            var sz = TextRenderer.MeasureText(text, SystemFonts.CaptionFont);

            var gfx = Graphics.FromImage(bmp);
            gfx.DrawString(text, SystemFonts.CaptionFont, new SolidBrush(Color.Black), 25 - sz.Width / 2, 25 - sz.Height / 2);

            return bmp;
        }
        
        
        private DyPanel pn_table;
        private DyPanel pn_left;
        private CategoryViewer cv_toolbox;
        private Label lb_elementlist;
        private DyPanel pn_right;
        private DyPanel pn_locals;
        private Basic.Panels.FourPanelControl fp;
        private PUSelectPanel pn_puselect;
        private DyPanelTC tc_puoptions;
        private RichTextBox rtb_notes;
        private Basic.InputFields.RTBFormatter rtb_formatter;
        private Label lb_notes;
		#endregion
    }
}
