/*
 * Hosts child controls and scrolls them by moving the children itself. A vertical DyScrollBar is
 * docked right, and a horizontal one sits inside a bottom-docked SplitContainer strip. On resize,
 * or when the Auto flags or offsets change, UpdateScrollbar measures how far the children extend
 * and compares that with the visible area, then hides each bar or sets its view area and range.
 * When a bar's value changes, its ValueChanged handler shifts the controls by the difference from
 * the stored offset (_autoVerticalVal or _autoHorizontalVal). Those offsets must therefore stay
 * equal to the bar values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.GUI.Basic.ScrollBars;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Provides a panel with scrollbars which are responsive to content.
    /// </summary>
    internal class DyScrollArea : System.Windows.Forms.Panel,ITCPage
    {

        /// <summary>
        /// Background colour reported through ITCPage, taken from the shared settings colours.
        /// </summary>
        public Color ITCPage_Color { get; set; } = SumoSettings.CommonColors.Col_Back;
        public Control ITCPage_Control { get
            {
                return this;
            } }

        public Image ITCPage_Icon { get
            {
                return null;
            } }

        #region Protected Variables and Properties
        /// <summary>
        /// Pixels of slack added above the highest child and below the lowest one when
        /// UpdateScrollbar measures the vertical content extent.
        /// </summary>
        protected int _autoVerticalMarginTop = 5;
        protected int _autoVerticalMarginBottom = 5;




        #endregion
        #region Changeable Properties
        public DyScrollBar VerticalScrollBar { get { return vbar; } }
        public DyScrollBar HorizontalScrollBar { get { return hbar; } }
        /// <summary>
        /// Used as top padding, and as bottom padding while the scrollbars are hidden; half of it
        /// is the minimum width of the strip's right panel.
        /// </summary>
        private int _radius;
        private bool _showscroll;

        /// <summary>
        /// Showing sets the strip's right panel to the vertical bar's width so the horizontal bar
        /// stops where the vertical bar starts, and makes the strip as tall as that bar is wide.
        /// For example, width 200 and vbar width 20 give SplitterDistance 180 and strip height 20.
        /// </summary>
        public bool ShowScrollbars
        {
            get { return _showscroll; }
            set
            {
                _showscroll = value;
                if (_showscroll)
                {
                    this.Padding = new Padding(0, _radius, 0, 0);
                    sc_bottom.Show();
                    vbar.Show();
                    sc_bottom.Panel2MinSize = _radius / 2;
                    sc_bottom.SplitterDistance = sc_bottom.Width - vbar.Width;
                    sc_bottom.Height = vbar.Width;
                }
                else
                {
                    this.Padding = new Padding(0, _radius, 0, _radius);
                    sc_bottom.Hide();
                    vbar.Hide();
                }
            }
        }
        /// <summary>
        /// Pixels the children have been moved up from their unscrolled positions;
        /// vbar_ValueChanged keeps it equal to vbar.Value.
        /// </summary>
        private int _autoVerticalVal;
        private bool _autoVertical;

        public bool AutoVertical
        {
            get
            {
                return _autoVertical;
            }
            set
            {
                // Skipping an unchanged value avoids re-attaching the wheel handler and resetting
                // the offset.
                if (value == _autoVertical)
                    return;

                _autoVertical = value;
                if (_autoVertical)
                {
                    vbar.Bounded = true;
                    vbar.PreferredMinimum = 0;
                    vbar.AttachedToControl = this;
                    // The current child positions are treated as unscrolled, and the bar range is
                    // recomputed at once.
                    _autoVerticalVal = 0;
                    DyPanel_Resize(this, EventArgs.Empty);
                }
                else
                {
                    // Detaching stops mouse wheel events on this panel from driving the bar.
                    vbar.AttachedToControl = null;
                    vbar.Hide();
                }
            }
        }
        private int _autoHorizontalVal;
        private bool _autoHorizontal;

        public bool AutoHorizontal
        {
            get
            {
                return _autoHorizontal;
            }
            set
            {
                if (value == _autoHorizontal)
                    return;

                _autoHorizontal = value;
                if (_autoHorizontal)
                {
                    hbar.Bounded = true;
                    hbar.PreferredMinimum = 0;
                    hbar.AttachedToControl = this;
                    _autoHorizontalVal = 0;
                    DyPanel_Resize(this, EventArgs.Empty);
                }
                else
                {
                    hbar.AttachedToControl = null;
                    hbar.Hide();
                }
            }
        }

        /// <summary>
        /// Changes only the stored offset, without moving the children, and then recomputes the bar
        /// range from it.
        /// </summary>
        public int AutoVerticalVal
        {
            get { return _autoVerticalVal; }
            set
            {
                _autoVerticalVal = value;
                DyPanel_Resize(this, EventArgs.Empty);
            }
        }

        public int AutoHorizontalVal
        {
            get { return _autoHorizontalVal; }
            set
            {
                _autoHorizontalVal = value;
                DyPanel_Resize(this, EventArgs.Empty);
            }
        }

        #endregion
        #region Events and event handlers
        /// <summary>
        /// Invalidate(false) repaints this panel without its children, and Update paints it
        /// immediately.
        /// </summary>
        private void DyPanel_Scroll(object sender, ScrollEventArgs e)
        { // this makes scrolling work correctly, new graphics need to be created.
            Invalidate(false);
            Update();

        }
        /// <summary>
        /// An exception from UpdateScrollbar is logged and shown to the user instead of leaving the
        /// Resize event.
        /// </summary>
        private void DyPanel_Resize(object sender, EventArgs e)
        {
            try
            {
                UpdateScrollbar();
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show(String.Format("Resize error occured. Please send the log to help@vendor.example (logs are found at View->Directories->Logs)"));
            }
        }
        /// <summary>
        /// Re-adds the bars and strip and brings them to the front so they draw over the scrolled
        /// children before their positions are read.
        /// </summary>
        public void UpdateScrollbar()
        {
            // Scroll bars must be visible first so we can accommodate to their position.
            this.Controls.Add(vbar);
            this.Controls.Add(sc_bottom);
            sc_bottom.Panel1.Controls.Add(hbar);
            sc_bottom.BringToFront();
            vbar.BringToFront();

            // z order has to be right.        
            int width = AutoVertical || vbar.Visible ? vbar.Left : Width;
            // The visible width (above) ends at the vertical bar's left edge while that bar is in
            // use or shown. The height excludes the bottom strip and then the padding: Height 300,
            // strip 20 and padding 5+5 leave 270.
            int height = AutoHorizontal || sc_bottom.Visible ? Height - sc_bottom.Height : Height;
            height -= this.Padding.Top + this.Padding.Bottom;

            if (AutoVertical)
            {
                int max = 0;
                int min = 0;

                // Finds the lowest bottom edge and the highest top edge among the children only;
                // min starts at 0, so it moves only for children above the panel.
                foreach (Control c in Controls)
                {
                    if (c != hbar && c != vbar && c != sc_bottom)
                    {
                        if (c.Top + c.Height > max)
                            max = c.Top + c.Height;
                        if (c.Top < min)
                            min = c.Top;
                    }
                }
                // Adding the offset turns scrolled positions back into unscrolled ones. With
                // offset 40, margins 5 and one child at Top -40 with Height 500, min = -40+40-5 =
                // -5 and max = 460+40+5 = 505.
                min += _autoVerticalVal - _autoVerticalMarginTop;
                max += _autoVerticalVal + _autoVerticalMarginBottom;

                // When the content fits, setting Value to 0 fires ValueChanged if the value
                // differs, and that moves the children back by the stored offset.
                if (max - min <= height)
                {
                    vbar.Value = 0;
                    vbar.PreferredMaximum = 0;
                    vbar.Hide();
                }
                else
                {
                    // The largest value scrolls the content's bottom to the view's bottom: max 505
                    // and height 270 give PreferredMaximum 235. A current value past the new end
                    // is pulled back.
                    vbar.ViewArea = height;
                    vbar.PreferredMaximum = max - height;
                    vbar.PreferredMinimum = min;
                    if (vbar.Value > vbar.PreferredMaximum)
                        vbar.Value = vbar.PreferredMaximum;

                    vbar.Show();
                }
            }

            // Horizontal extent uses only right edges, with no left-side minimum and no margins.
            if (AutoHorizontal)
            {
                int max = 0;

                foreach (Control c in Controls)
                    if (c != hbar && c != vbar && c != sc_bottom && c.Left + c.Width > max)
                        max = c.Left + c.Width;

                max += _autoHorizontalVal;

                if (max <= width)
                {
                    hbar.Value = 0;
                    hbar.PreferredMaximum = 0;
                    hbar.Hide();
                }
                else
                {
                    hbar.ViewArea = width;
                    hbar.PreferredMaximum = max - width;

                    if (hbar.Value > hbar.PreferredMaximum)
                        hbar.Value = hbar.PreferredMaximum;

                    hbar.Show();
                }
            }
        }

        #endregion

        #region Constructors and destructors
        /// <summary>
        /// Setting AutoVertical attaches the wheel handler and runs the first UpdateScrollbar.
        /// AutoHorizontal = false equals the default, so its setter returns early.
        /// </summary>
        public DyScrollArea()
        {
            InitializeComponent();
            vbar.BringToFront();
            Resize += new EventHandler(DyPanel_Resize);
            vbar.ValueChanged.RegisterPermanent(vbar_ValueChanged);
            hbar.ValueChanged.RegisterPermanent(hbar_ValueChanged);
            AutoVertical = true;
            AutoHorizontal = false;
        }


        #endregion

        /// <summary>
        /// Moves each control left by the change since the stored offset, so repeated events do not
        /// add up. For example, offset 30 and bar 50 give a move of 20 and a new offset of 50.
        /// Layout is suspended while the controls move.
        /// </summary>
        private void hbar_ValueChanged(object sender, EventArgs e)
        {
            if (AutoHorizontal)
            {
                SuspendLayout();
                var valToScrollTo = (int)hbar.Value;
                var offsetdiff = valToScrollTo - _autoHorizontalVal;
                _autoHorizontalVal = valToScrollTo;
                foreach (var item in Controls)
                {
                    ((Control)item).Left -= offsetdiff;
                }
                ResumeLayout();
            }
        }

        /// <summary>
        /// Vertical counterpart of hbar_ValueChanged, moving Top instead of Left.
        /// </summary>
        private void vbar_ValueChanged(object sender, EventArgs e)
        {
            if (AutoVertical)
            {
                SuspendLayout();
                var valToScrollTo = (int)vbar.Value;
                var offsetdiff = valToScrollTo - _autoVerticalVal;
                _autoVerticalVal = valToScrollTo;
                foreach (var item in Controls)
                {
                    ((Control)item).Top -= offsetdiff;
                }
                ResumeLayout();

            }
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer sc_bottom;
        private Sumo.GUI.Basic.ScrollBars.DyScrollBar hbar;
        private Sumo.GUI.Basic.ScrollBars.DyScrollBar vbar;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The strip starts hidden with a fixed right panel and a fixed splitter; hbar docks to the
        /// bottom of the strip's left panel, and vbar docks right in the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.sc_bottom = new System.Windows.Forms.SplitContainer();
            this.hbar = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            this.vbar = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this.sc_bottom)).BeginInit();
            this.sc_bottom.Panel1.SuspendLayout();
            this.sc_bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc_bottom
            // 
            this.sc_bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.sc_bottom.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.sc_bottom.IsSplitterFixed = true;
            this.sc_bottom.Location = new System.Drawing.Point(0, 0);
            this.sc_bottom.Name = "sc_bottom";
            // 
            // sc_bottom.Panel1
            // 
            this.sc_bottom.Panel1.Controls.Add(this.hbar);
            this.sc_bottom.Size = new System.Drawing.Size(180, 100);
            this.sc_bottom.SplitterDistance = 101;
            this.sc_bottom.SplitterWidth = 1;
            this.sc_bottom.TabIndex = 0;
            this.sc_bottom.Visible = false;
            // 
            // hbar
            // 
            this.hbar.AttachedToControl = null;
            this.hbar.Bounded = true;
            this.hbar.ButtonArea = 20F;
            this.hbar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hbar.LargeViewProportion = 0.5F;
            this.hbar.Location = new System.Drawing.Point(0, 80);
            this.hbar.Name = "hbar";
            this.hbar.PreferredMaximum = 100F;
            this.hbar.PreferredMinimum = 0F;
            this.hbar.Size = new System.Drawing.Size(101, 20);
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
            this.vbar.Dock = System.Windows.Forms.DockStyle.Right;
            this.vbar.LargeViewProportion = 0.5F;
            this.vbar.Location = new System.Drawing.Point(180, 0);
            this.vbar.Name = "vbar";
            this.vbar.PreferredMaximum = 100F;
            this.vbar.PreferredMinimum = 0F;
            this.vbar.Size = new System.Drawing.Size(20, 100);
            this.vbar.SmallChange = 1F;
            this.vbar.TabIndex = 0;
            this.vbar.Value = 0F;
            this.vbar.Vertical = true;
            this.vbar.ViewArea = 20F;
            this.vbar.WheelShift = false;
            this.vbar.WheelViewProportion = 0.000833F;
            // 
            // DyScrollArea
            // 
            this.Controls.Add(this.sc_bottom);
            this.Controls.Add(this.vbar);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.DyPanel_Scroll);
            this.sc_bottom.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_bottom)).EndInit();
            this.sc_bottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
