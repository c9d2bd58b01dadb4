/*
 * A panel whose child controls can be scrolled vertically by its own DyScrollBar when AutoVertical
 * is on. On each resize it finds the lowest bottom edge among the children and sets the bar's
 * maximum to how far that edge lies below the panel height, hiding the bar when everything fits.
 * Moving the bar shifts every control in Controls by the change in value. _autoVerticalVal
 * remembers the offset already applied, so the resize measurement can add it back. The panel also
 * acts as a tab page through ITCPage, returning itself as the page control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.GUI.Basic.Panels
{
    class DyPanel : Panel, ITCPage
    {
        private bool _showscroll;
        /// <summary>
        /// Total vertical shift already applied to the children; 0 means unscrolled.
        /// </summary>
        private int _autoVerticalVal;
        private bool _autoVertical;
        private IContainer components;
        private SplitContainer sc_bottom;
        private DyScrollBar hbar;
        private DyScrollBar vbar;

        public DyScrollBar VerticalScrollBar
        {
            get { return vbar; }
        }

        public DyScrollBar HorizontalScrollBar
        {
            get { return hbar; }
        }

        /// <summary>
        /// When shown, sc_bottom's fixed right pane is made as wide as the vertical bar, so the
        /// horizontal bar stops where the vertical bar starts. The strip's height is set to that
        /// same width. Example: strip width 180, bar width 20 and splitter 1 give SplitterDistance
        /// 159.
        /// </summary>
        public bool ShowScrollbars
        {
            get { return _showscroll; }
            set
            {
                this._showscroll = value;
                if (_showscroll)
                {
                    this.sc_bottom.Show();
                    this.vbar.Show();
                    this.sc_bottom.Panel2MinSize = vbar.Width;
                    this.sc_bottom.SplitterDistance = sc_bottom.Width - vbar.Width - sc_bottom.SplitterWidth;
                    this.sc_bottom.Height = vbar.Width;
                }
                else
                {
                    this.sc_bottom.Hide();
                    this.vbar.Hide();
                }
            }
        }

        /// <summary>
        /// Setting the current value again returns early. Enabling resets the applied offset to 0
        /// and runs the resize logic at once, so the bar's range fits the present content.
        /// Disabling detaches and hides the bar.
        /// </summary>
        public bool AutoVertical
        {
            get { return _autoVertical; }
            set
            {
                if (value == _autoVertical)
                    return;
                _autoVertical = value;

                if (_autoVertical)
                {
                    vbar.Bounded = true;
                    vbar.PreferredMinimum = 0;
                    vbar.AttachedToControl = this;
                    this._autoVerticalVal = 0;
                    DyPanel_Resize(this, EventArgs.Empty);
                }
                else
                {
                    vbar.AttachedToControl = null;
                    vbar.Hide();
                }
            }
        }

        public DyPanel()
        {
            InitializeComponent();
            this.vbar.BringToFront();
            this.DoubleBuffered = true;
            this.Resize += DyPanel_Resize;
            this.ITCPage_Color = SumoSettings.CommonColors.Col_Back;
            this.vbar.ValueChanged.RegisterPermanent(vbar_ValueChanged);
        }

        /// <summary>
        /// Moves children by the difference from the last applied value, not by the absolute value.
        /// Example: 0 to 30 moves them up 30; a later 30 to 10 gives offset -20 and moves them down
        /// 20.
        /// </summary>
        private void vbar_ValueChanged(object sender, EventArgs e)
        {
            if (AutoVertical)
            {
                this.SuspendLayout();
                int newVal = (int)vbar.Value;
                int offset = newVal - _autoVerticalVal;
                _autoVerticalVal = newVal;
                foreach (Control ctrl in this.Controls)
                    ctrl.Top -= offset;
                this.ResumeLayout();
            }
        }

        private void DyPanel_Scroll(object sender, ScrollEventArgs e)
        {
            this.Invalidate(false);
            this.Update();
        }

        /// <summary>
        /// Child tops are already shifted by the current scroll, so adding _autoVerticalVal back
        /// gives the unscrolled content height. Example: after a scroll of 50, a child at Top -50
        /// with Height 300 ends at 250, plus 50 gives 300. A panel 200 high then gets a bar maximum
        /// of 100.
        /// </summary>
        private void DyPanel_Resize(object sender, EventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: dypanel {0}", this.Name);
            try
            {
                if (AutoVertical)
                {
                    int maxVal = 0;
                    // The scroll bars and the bottom strip are left out, so only content sets the
                    // height.
                    foreach (Control ctrl in this.Controls)
                        if ((ctrl != hbar) && (ctrl != vbar) && (ctrl != this.sc_bottom) && (ctrl.Top + ctrl.Height > maxVal))
                            maxVal = ctrl.Top + ctrl.Height;
                    maxVal += this._autoVerticalVal;
                    if (maxVal <= this.Height)
                    {
                        this.vbar.Value = 0;
                        this.vbar.PreferredMaximum = 0;

                        this.vbar.Hide();
                    }

                    else
                    {
                        this.vbar.PreferredMaximum = maxVal - this.Height;
                        // Keeps the current value inside the new, possibly smaller range.
                        if (this.vbar.Value > this.vbar.PreferredMaximum)
                            this.vbar.Value = vbar.PreferredMaximum;
                        this.vbar.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to help@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        #region ITCPage Members

        public Color ITCPage_Color {get;set;}

        public System.Windows.Forms.Control ITCPage_Control
        {
            get { return this; }
        }

        /// <summary>
        /// Returning null means the tab strip reserves no icon square for this page.
        /// </summary>
        public System.Drawing.Image ITCPage_Icon
        {
            get { return null; }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.sc_bottom = new SplitContainer();
            this.hbar = new DyScrollBar();
            this.vbar = new DyScrollBar();
            ((ISupportInitialize)(this.sc_bottom)).BeginInit();
            this.sc_bottom.Panel1.SuspendLayout();
            this.sc_bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc_bottom
            // 
            this.sc_bottom.Dock = DockStyle.Bottom;
            this.sc_bottom.FixedPanel = FixedPanel.Panel2;
            this.sc_bottom.IsSplitterFixed = true;
            this.sc_bottom.Location = new Point(0, 0);
            this.sc_bottom.Name = "sc_bottom";
            this.sc_bottom.Panel1.Controls.Add(this.hbar);
            this.sc_bottom.Size = new Size(180, 100);
            this.sc_bottom.SplitterDistance = 98;
            this.sc_bottom.SplitterWidth = 1;
            this.sc_bottom.TabIndex = 0;
            this.sc_bottom.Visible = false;
            // 
            // hbar
            // 
            this.hbar.AttachedToControl = null;
            this.hbar.Bounded = true;
            this.hbar.ButtonArea = 20F;
            this.hbar.Dock = DockStyle.Bottom;
            this.hbar.LargeViewProportion = 0.5F;
            this.hbar.Location = new Point(0, 80);
            this.hbar.Name = "hbar";
            this.hbar.PreferredMaximum = 100F;
            this.hbar.PreferredMinimum = 0F;
            this.hbar.Size = new Size(98, 20);
            this.hbar.SmallChange = 1F;
            this.hbar.TabIndex = 0;
            this.hbar.Value = 0F;
            this.hbar.Vertical = false;
            this.hbar.ViewArea = 20F;
            this.hbar.WheelShift = true;
            this.hbar.WheelViewProportion = 0.000833F;
            // 
            // vbar
            // 
            this.vbar.AttachedToControl = null;
            this.vbar.Bounded = true;
            this.vbar.ButtonArea = 20F;
            this.vbar.Dock = DockStyle.Right;
            this.vbar.LargeViewProportion = 0.5F;
            this.vbar.Location = new Point(180, 0);
            this.vbar.Name = "vbar";
            this.vbar.PreferredMaximum = 100F;
            this.vbar.PreferredMinimum = 0F;
            this.vbar.Size = new Size(20, 100);
            this.vbar.SmallChange = 1F;
            this.vbar.TabIndex = 0;
            this.vbar.Value = 0F;
            this.vbar.Vertical = true;
            this.vbar.ViewArea = 20F;
            this.vbar.WheelShift = false;
            this.vbar.WheelViewProportion = 0.000833F;
            // 
            // DyPanel
            // 
            this.Controls.Add(this.sc_bottom);
            this.Controls.Add(this.vbar);
            this.Scroll += new ScrollEventHandler(this.DyPanel_Scroll);
            this.sc_bottom.Panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.sc_bottom)).EndInit();
            this.sc_bottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
