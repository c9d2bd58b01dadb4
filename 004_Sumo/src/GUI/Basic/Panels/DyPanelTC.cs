/*
 * A panel that draws its own row of tab buttons across the top and shows the selected ITCPage's
 * control filling the area below. Every paint measures the titles and rebuilds each button's
 * horizontal span in _pagedata, and the hit tests and GetTabRect read those spans. Mouse handlers
 * drive a small state machine in _clickstate. Pressing an enabled tab selects it, moving while
 * pressed turns that into a drag, and release reorders TabPages. Holding an arrow shown when the
 * row overflows starts a timer that slides FirstButtonX. RefreshButtons repaints after each change
 * and marshals to the UI thread when needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;

namespace Sumo.GUI.Basic.Panels
{
    class DyPanelTC : Panel
    {
        /// <summary>
        /// Horizontal span of one tab button in panel pixels, rebuilt on every paint.
        /// </summary>
        private class PageData
        {
            public float StartX, EndX;
            public int Index;
            public PageData(int index, float startx, float endx)
            {
                Index = index;
                StartX = startx;
                EndX = endx;
            }
        }

        /// <summary>
        /// Also sets the top padding to the button height, so the docked selected page starts below
        /// the button row.
        /// </summary>
        public int ButtonHeight
        {
            get { return _buttonheight; }
            set
            {
                _buttonheight = value;
                this.Padding = new Padding(0, _buttonheight, 0, 0);
            }
        }

        /// <summary>
        /// Cleared and refilled on each paint, keyed by page.
        /// </summary>
        private Dictionary<ITCPage, PageData> _pagedata = new Dictionary<ITCPage, PageData>();
        /// <summary>
        /// -1 means no tab is selected.
        /// </summary>
        private int _selectix = -1;
        /// <summary>
        /// -1 means the pointer is over no enabled tab.
        /// </summary>
        private int _hoverindex = -1;
        /// <summary>
        /// Right edge of the last button as laid out by the last paint.
        /// </summary>
        private float _lastx;
        private int _buttonheight = 20;
        /// <summary>
        /// _dragStart is the latest mouse X during a click or drag, and _dragSize is the dragged
        /// button's width. _dragTarget is the index the dropped tab goes after (-1 for before the
        /// first), and _dragSource is the dragged tab's index. _dragSpeed is the arrow scroll speed
        /// from settings, and _clipWidth is the width left for buttons.
        /// </summary>
        private int _dragStart, _dragSize, _dragSpeed, _dragTarget, _dragSource, _clipWidth;
        private ClickState _clickstate;
        private IContainer components;
        private Timer tm_scroll;

        public List<ITCPage> TabPages
        {
            get;
            private set;
        }

        public Control SelectedTab
        {
            get; private set;
        }

        public int SelectedIndex
        {
            get { return _selectix; }
        }

        /// <summary>
        /// Left edge of the button row. It goes negative while the row is scrolled, and DragButtons
        /// keeps it at or below 0.
        /// </summary>
        public int FirstButtonX { get; set; }

        public int TabCount
        {
            get { return this.TabPages.Count; }
        }

        public int ButtonLineRightMargin { get; set; }

        public float TitleMargin { get; set; }

        public TabButtonStyle TabButtonStyle { get; set; }

        public Font HoverFont { get; set; }

        public bool AllowReorder { get; set; }

        /// <summary>
        /// UIButtonStartX and UIButtonEndX are set during paint to the span left free after any
        /// arrow buttons.
        /// </summary>
        public int UIButtonStartX { get; private set; }

        public int UIButtonEndX { get; private set; }

        public Event TabSelected = new Event(true);
        public Event PagesReordered = new Event(true);

        public DyPanelTC()
        {   
            InitializeComponent();
            ButtonHeight = 20;
            TitleMargin = 2;
            this.DoubleBuffered = true;
            this.TabPages = new List<ITCPage>();
            this.TabButtonStyle = TabButtonStyle.Normal;
            this.HoverFont = new Font(this.Font, FontStyle.Bold);
            this.AllowReorder = true;
        }

        private void DyPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            int ypos = this.ButtonHeight-1;
            StringFormat stringformat = new StringFormat();
            stringformat.LineAlignment = StringAlignment.Center;
            stringformat.Alignment = StringAlignment.Center;

            _clipWidth = Width - ButtonLineRightMargin;
            this.UIButtonEndX = _clipWidth;
            this.UIButtonStartX = 0;

            Graphics g = e.Graphics;
            this._pagedata.Clear();
            // Each button is wide enough for its title in the wider of the two fonts, so it keeps
            // its width when hovered or selected. It adds TitleMargin on both sides and one
            // ButtonHeight square if it has an icon. Example: title 50, margin 2 and an icon with
            // ButtonHeight 20 give 74.
            float _lastpos = this.FirstButtonX-1;
            int index = 0;
            foreach (ITCPage page in this.TabPages)
            {
                SizeF size = g.MeasureString(page.ITCPage_Control.Text, this.Font);
                float sw = size.Width;
                size = g.MeasureString(page.ITCPage_Control.Text, this.HoverFont);
                if (size.Width > sw)
                    sw = size.Width;

                float nextpos = _lastpos + sw + 2 * TitleMargin;
                if (page.ITCPage_Icon != null)
                    nextpos += this.ButtonHeight;
                this._pagedata.Add(page, new PageData(index, _lastpos, nextpos));
                _lastpos = nextpos;
                index++;
            }

            this._lastx = _lastpos;

            // Stretch mode scales every span by Width divided by the natural total, so the buttons
            // fill the panel. Example: a total of 400 on a 600-wide panel gives ratio 1.5, and a
            // 74-wide button becomes 111.
            if (this.TabButtonStyle == TabButtonStyle.Skretch)
            {
                float len = this._lastx - this.FirstButtonX;
                float ratio = this.Width / len;
                _lastpos = this.FirstButtonX-1;
                foreach (ITCPage page in this.TabPages)
                {
                    PageData p = _pagedata[page];
                    float len2 = p.EndX - p.StartX;
                    len2 = len2 * ratio;
                    p.StartX = _lastpos;
                    _lastpos += len2;
                    p.EndX = _lastpos;
                }
            }

            g.SmoothingMode = SmoothingMode.None;

            // draw button fill
            for (int cnt = 0; cnt < this.TabPages.Count; cnt++)
            {
                ITCPage page = this.TabPages[cnt];
                PageData p = this._pagedata[page];

                // Disabled buttons get a flat disabled fill. The selected one gets a gradient from
                // its page color down to the background. Others get a flat fill from a shared
                // brush whose color is overwritten per button.
                if (!page.ITCPage_Control.Enabled)
                {
                    g.FillRectangle(SumoSettings.PanelColors.Br_ITCPageDisabled, p.StartX, 0, p.EndX - p.StartX, this.ButtonHeight);
                }
                else if (cnt == this.SelectedIndex)
                {
                    using (LinearGradientBrush gb = new LinearGradientBrush(new PointF(0, 0), new PointF(0, ButtonHeight), this.TabPages[cnt].ITCPage_Color, SumoSettings.CommonColors.Col_Back))
                        g.FillRectangle(gb, p.StartX, 0, p.EndX - p.StartX, this.ButtonHeight);
                }
                else
                {
                    SumoSettings.CommonColors.Common_Brush.Color = this.TabPages[cnt].ITCPage_Color;
                    g.FillRectangle(SumoSettings.CommonColors.Common_Brush, p.StartX, 0, p.EndX-p.StartX, (float)this.ButtonHeight);         
                }
            }

            // draw button lines
            for (int cnt = 0; cnt < this.TabPages.Count; cnt++)
            {
                g.SmoothingMode = SmoothingMode.None;
                ITCPage page = this.TabPages[cnt];
                PageData p = this._pagedata[page];

                // Buttons left of the selection draw their left edge and those right of it their
                // right edge. The selected one draws both edges plus the base line on each side,
                // leaving a gap beneath itself. With no selection (-1), every button takes the
                // right-edge branch and no base line is drawn.
                if (cnt < this.SelectedIndex)
                {
                    g.DrawLine(SumoSettings.CommonColors.Pen_Black, p.StartX, 0, p.StartX, ypos);
                }
                else if (cnt > this.SelectedIndex)
                {
                    g.DrawLine(SumoSettings.CommonColors.Pen_Black, p.EndX, 0, p.EndX, ypos);
                }
                else
                {
                    g.DrawLine(SumoSettings.CommonColors.Pen_Black, 0, ypos, p.StartX, ypos);
                    g.DrawLine(SumoSettings.CommonColors.Pen_Black, p.EndX, ypos, Width, ypos);
                    g.DrawLine(SumoSettings.CommonColors.Pen_Black, p.EndX, 0, p.EndX, ypos);
                    g.DrawLine(SumoSettings.CommonColors.Pen_Black, p.StartX, 0, p.StartX, ypos);
                }
                g.SmoothingMode = SmoothingMode.AntiAlias;

                Font f = this.Font;
                if (cnt == this._hoverindex || cnt == this._selectix)
                    f = this.HoverFont;

                float startx = 0;
                if (page.ITCPage_Icon != null)
                {
                    startx = this.ButtonHeight;
                    // The icon is scaled to four fifths of the button height and inset by a tenth.
                    // Example: ButtonHeight 20 gives a 16-pixel icon at offset 2.
                    g.DrawImage(ImageCache.GetBitmap("ITC_Icon", page.ITCPage_Icon, this.ButtonHeight * 4 / 5, this.ButtonHeight * 4 / 5), p.StartX + this.ButtonHeight * 0.1f, this.ButtonHeight * 0.1f);
                }

                g.DrawString(page.ITCPage_Control.Text, f, SumoSettings.CommonColors.Br_Black, new RectangleF(p.StartX + startx, 0, p.EndX - p.StartX-startx, ypos), stringformat);
            }

            if (this.TabButtonStyle != TabButtonStyle.Skretch)
            {
                // The right arrow appears only when the buttons run past the clip width, and it
                // takes one square off UIButtonEndX.
                if (this._lastx>this._clipWidth)
                {
                    g.SmoothingMode = SmoothingMode.None;
                    if (this._clickstate == ClickState.RightButton)
                        g.FillRectangle(SumoSettings.PanelColors.Br_ArrowClick, this._clipWidth- ypos, 0, ypos, ypos);
                    else
                        g.FillRectangle(SumoSettings.CommonColors.Br_Back, this._clipWidth - ypos, 0, ypos, ypos);
                    g.DrawRectangle(SumoSettings.CommonColors.Pen_Black, this._clipWidth - ypos, 0, ypos, ypos);
                    SizeF size = g.MeasureString(">", this.Font);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.DrawString(">", this.Font, SumoSettings.CommonColors.Br_Black, this._clipWidth - (ypos + size.Width) / 2, (ypos - size.Height) / 2);
                    this.UIButtonEndX = this._clipWidth - ypos;
                }
                // The left arrow appears only while the row is scrolled left, and it occupies the
                // first square.
                if (this.FirstButtonX < 0)
                {
                    g.SmoothingMode = SmoothingMode.None;
                    g.Clip = new Region(new Rectangle(0, 0, 2 * ypos, ButtonHeight));
                    SizeF size = g.MeasureString("<", this.Font);
                    if (this._clickstate == ClickState.LeftButton)
                        g.FillRectangle(SumoSettings.PanelColors.Br_ArrowClick, 0, 0, ypos, ypos);
                    else
                        g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, ypos, ypos);
                    g.DrawRectangle(SumoSettings.CommonColors.Pen_Black, 0, 0, ypos, ypos);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.DrawString("<", this.Font, SumoSettings.CommonColors.Br_Black, (ypos - size.Width) / 2, (ypos - size.Height) / 2);
                    this.UIButtonStartX = ypos;
                }
            }

            // Two lines frame the dragged button's width around the pointer. Two more sit 3 pixels
            // on each side of the target button's right edge, and a target of -1 places them
            // around X 0.
            if (this._clickstate == ClickState.Drag)
            {
                g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, this._dragStart - this._dragSize * 0.5f, 0, this._dragStart - this._dragSize * 0.5f, ypos);
                g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, this._dragStart + this._dragSize * 0.5f, 0, this._dragStart + this._dragSize * 0.5f, ypos);

                float pos = 0;
                if ((this._dragTarget >= 0) && (this._dragTarget <= this._pagedata.Count))
                    pos = this._pagedata[this.TabPages[this._dragTarget]].EndX;

                g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, pos - 3, 0, pos - 3, ypos);
                g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, pos + 3, 0, pos + 3, ypos);
            }
        }

        /// <summary>
        /// Returns the first enabled button whose span holds the point's X, edges inclusive, or -1.
        /// Y is ignored, and a disabled button under the point is passed over.
        /// </summary>
        private int CheckTabIndex(Point e)
        {
            int ix = 0;
            foreach (ITCPage page in this.TabPages)
            {
                if ((this._pagedata[page].StartX <= e.X) && (this._pagedata[page].EndX >= e.X))
                {
                    if (page.ITCPage_Control.Enabled)
                        return ix;
                }
                ix++;
            }

            return -1;
        }

        /// <summary>
        /// Calls SelectTab only if the enabled button under the release point has the index
        /// selected at press. SelectTab is called without force, so it returns at once when that
        /// index is still selected.
        /// </summary>
        private void ClickToSelectTab(Point e, int selectix)
        {
            int ix = 0;
            foreach (ITCPage page in this.TabPages)
            {
                if ((this._pagedata[page].StartX <= e.X) && (this._pagedata[page].EndX >= e.X))
                {
                    if (page.ITCPage_Control.Enabled)
                    {
                        if (selectix == ix)
                            this.SelectTab(ix);
                        break;
                    }
                }
                ix++;
            }
        }

        /// <summary>
        /// Same span test as CheckTabIndex on a bare X; used for hover tracking.
        /// </summary>
        private int GetTabIndex(int x)
        {
            int ix = 0;
            foreach (ITCPage page in this.TabPages)
            {
                if ((this._pagedata[page].StartX <= x) && (this._pagedata[page].EndX >= x))
                {
                    if (page.ITCPage_Control.Enabled)
                        return ix;
                }
                ix++;
            }

            return -1;
        }

        /// <summary>
        /// Maps a drag X to the index the tab will follow. Past the last button gives the last
        /// index, and left of FirstButtonX gives -1. The left half of an enabled button gives the
        /// previous index, and its right half gives its own. Example: spans 0-100 and 100-200 with
        /// x 130 fall in the left half of button 1, so the target is 0.
        /// </summary>
        private int GetTabTarget(int x)
        {
            int ix = 0;
            if (this._lastx <= x)
                return this.TabPages.Count - 1;
            if (this.FirstButtonX > x)
                return -1;
            foreach (ITCPage page in this.TabPages)
            {
                if ((this._pagedata[page].StartX <= x) && (this._pagedata[page].EndX >= x))
                {
                    if (page.ITCPage_Control.Enabled)
                    {
                        if (2 * x < _pagedata[page].StartX + _pagedata[page].EndX)
                            return ix - 1;
                        return ix;
                    }
                }
                ix++;
            }
            return -1;
        }

        /// <summary>
        /// force repeats the swap for the index already selected. An out-of-range index is stored,
        /// but no page is shown. The old page control is removed before the new one is docked to
        /// fill, and TabSelected fires after the repaint.
        /// </summary>
        public void SelectTab(int index, bool force=false)
        {
            if ((index == this.SelectedIndex) && (!force))
                return;
            if (this.SelectedTab != null)
            {
                this.SelectedTab.Focus();
                this.Controls.Remove(this.SelectedTab);
            }
            this._selectix = index;
            if ((index >= 0) && (index < this.TabPages.Count))
            {
                this.SelectedTab = this.TabPages[index].ITCPage_Control;
                this.SelectedTab.Dock = DockStyle.Fill;
                this.Controls.Add(this.SelectedTab);
            }
            else
                this.SelectedTab = null;
            this.RefreshButtons();
            this.TabSelected.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Detaches each page control from its current parent, so SelectTab can add the selected
        /// one to this panel.
        /// </summary>
        public void InitTabs()
        {
            foreach (ITCPage page in this.TabPages)
            {
                if (page.ITCPage_Control.Parent != null)
                    page.ITCPage_Control.Parent.Controls.Remove(page.ITCPage_Control);
            }
        }

        /// <summary>
        /// Uses the spans from the last paint, truncated to whole pixels; returns Rectangle.Empty
        /// for an index out of range.
        /// </summary>
        public Rectangle GetTabRect(int k)
        {
            if ((k >= 0) && (k < this.TabPages.Count))
            {
                PageData p = this._pagedata[this.TabPages[k]];
                return new Rectangle((int)p.StartX, 0, (int)(p.EndX - p.StartX), ButtonHeight);
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// The arrow hit areas count only when paint draws those arrows. An arrow press reads the
        /// speed from settings and starts the timer. A press on an enabled tab selects it and arms
        /// a drag with the target just before the source, so release without movement puts the tab
        /// back where it was.
        /// </summary>
        private void DyPanelTC_MouseDown(object sender, MouseEventArgs e)
        {
            if ((FirstButtonX < 0) && (e.X < ButtonHeight))
            {
                _clickstate = ClickState.LeftButton;
                _dragSpeed = INIManager.Instance.GetInteger("MainTabControl_ScrollingSpeed");
                if (!this.tm_scroll.Enabled)
                    this.tm_scroll.Start();
            }
            else if ((_lastx > _clipWidth) && (e.X > _clipWidth-ButtonHeight) && (e.X<_clipWidth))
            {
                _clickstate = ClickState.RightButton;
                _dragSpeed = INIManager.Instance.GetInteger("MainTabControl_ScrollingSpeed");
                if (!this.tm_scroll.Enabled)
                    this.tm_scroll.Start();
            }
            else
            {
                int ix = CheckTabIndex(e.Location);
                if (ix >= 0)
                {
                    SelectTab(ix);
                    _clickstate = ClickState.Click;
                    _dragStart = e.X;
                    _dragSize = GetTabRect(_selectix).Width;
                    _dragTarget = _selectix - 1;
                    _dragSource = _selectix;
                }
            }
        }

        /// <summary>
        /// In a drop, the tab is removed first, so indexes past the source drop by one. Example:
        /// source 1 and target 3 reinsert at 3, just after the tab that was at 3. Source 3 and
        /// target 0 reinsert at 1, just after tab 0.
        /// </summary>
        private void DyPanelTC_MouseUp(object sender, MouseEventArgs e)
        {
            switch (_clickstate)
            {
                case ClickState.Click:
                    ClickToSelectTab(e.Location, _selectix);
                    break;
                case ClickState.LeftButton:
                case ClickState.RightButton:
                    tm_scroll.Stop();
                    _clickstate = ClickState.None;
                    this.RefreshButtons();
                    break;
                case ClickState.Drag:
                    var aux = this.TabPages[_dragSource];
                    this.TabPages.RemoveAt(_dragSource);
                    if (_dragSource <= _dragTarget)
                    {
                        this.TabPages.Insert(_dragTarget, aux);
                        this.SelectTab(_dragTarget);
                    }
                    else
                    {
                        this.TabPages.Insert(_dragTarget + 1, aux);
                        this.SelectTab(_dragTarget + 1);
                    }
                    _clickstate = ClickState.None;
                    this.RefreshButtons();
                    this.PagesReordered?.Invoke(this, EventArgs.Empty);
                    break;
            }
            // Every release ends in None, whatever the state was.
            _clickstate = ClickState.None;
        }

        /// <summary>
        /// With no button held, it repaints only when the hovered index changes. Any horizontal
        /// move after a press on a tab turns it into a drag when AllowReorder is on, and recomputes
        /// the target. While an arrow is held, the press hit test runs again, and moving off the
        /// arrow stops the timer.
        /// </summary>
        private void DyPanelTC_MouseMove(object sender, MouseEventArgs e)
        {
            switch (_clickstate)
            {
                case ClickState.None:
                    int index = this.GetTabIndex(e.X);
                    if (index != this._hoverindex)
                    {
                        this._hoverindex = index;
                        this.RefreshButtons();
                    }
                    break;
                case ClickState.Click:
                case ClickState.Drag:
                    if (this.AllowReorder && (e.X != _dragStart))
                    {
                        _clickstate = ClickState.Drag;
                        _dragStart = e.X;
                        _dragTarget = this.GetTabTarget(_dragStart);
                        this.RefreshButtons();
                    }
                    break;
                case ClickState.LeftButton:
                case ClickState.RightButton:
                    this.DyPanelTC_MouseDown(sender, e);
                    if (_clickstate != ClickState.LeftButton && _clickstate != ClickState.RightButton)
                    {
                        tm_scroll.Stop();
                        _clickstate = ClickState.None;

                    }
                    break;
            }
        }

        /// <summary>
        /// lim is how far the last button still reaches past the clip width, plus one. Rightward
        /// drags are dropped when nothing overflows and are capped at lim otherwise, and
        /// FirstButtonX is then kept at or below 0. Example: _lastx 700 and _clipWidth 600 give lim
        /// 101, so a drag of 150 becomes 101.
        /// </summary>
        private void DragButtons(int drag)
        {
            int lim = (int)this._lastx-this._clipWidth+1;
            if ((lim <= 0) && (drag >= 0))
                return;
            else if ((drag > lim) && (drag > 0))
                drag = lim;
            this.FirstButtonX -= drag;
            if (this.FirstButtonX > 0)
                this.FirstButtonX = 0;
            this.RefreshButtons();
        }

        /// <summary>
        /// Invalidate followed by Update paints at once, so the new layout is ready for the next
        /// hit test.
        /// </summary>
        public void RefreshButtons()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate { RefreshButtons(); }));
            }
            else
            {
                this.Invalidate(false);
                this.Update();
            }
        }
        /// <summary>
        /// Each tick moves the row by _dragSpeed thousandths of the panel width per second, times
        /// the timer interval. Example: speed 100 on an 800-wide panel gives 80 pixels per second,
        /// which is 4 pixels per 50 ms tick.
        /// </summary>
        private void tm_scroll_Tick(object sender, EventArgs e)
        {
            double speed = _dragSpeed*Width*0.001;
            
            if (_clickstate == ClickState.LeftButton)
                DragButtons((int)(-speed * tm_scroll.Interval / 1000));
            else if (_clickstate == ClickState.RightButton)
                DragButtons((int)(speed * tm_scroll.Interval / 1000));
        }

        /// <summary>
        /// Clears the hover highlight once the pointer leaves the panel.
        /// </summary>
        private void DyPanelTC_MouseLeave(object sender, EventArgs e)
        {
            if (_hoverindex >= 0)
            {
                _hoverindex = -1;
                RefreshButtons();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.tm_scroll = new Timer(this.components);
            this.SuspendLayout();
            this.tm_scroll.Interval = 50;
            this.tm_scroll.Tick += new EventHandler(this.tm_scroll_Tick);
            this.Paint += new PaintEventHandler(this.DyPanel_Paint);
            this.MouseDown += new MouseEventHandler(this.DyPanelTC_MouseDown);
            this.MouseLeave += new EventHandler(this.DyPanelTC_MouseLeave);
            this.MouseMove += new MouseEventHandler(this.DyPanelTC_MouseMove);
            this.MouseUp += new MouseEventHandler(this.DyPanelTC_MouseUp);
            this.ResumeLayout(false);
        }
    }
}
