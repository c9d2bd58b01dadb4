/*
 * Lays out up to four child controls in a 2×2 grid split at fractions of the control's width and
 * height. Users can drag the dividers or jump the horizontal divider with two arrow buttons.
 * Reposition computes every child's bounds from _horizontalSplit and _verticalSplit. Every corner
 * setter, split setter, resize, mouse release and arrow click goes through it. During a drag,
 * MouseDown shows a thin guide panel when the press lands near a divider. MouseMove slides the
 * guide, clamped by SetSplitters. MouseUp turns the guide position into a new fraction, relayouts,
 * repaints and raises SplitterMoved. The gradient background is painted by the control itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.GUI.Basic.Panels
{
    
    class FourPanelControl : UserControl
    {
        private Control _topleft;
        private Control _topright;
        private Control _bottomleft;
        private Control _bottomright;

        /// <summary>
        /// Guard set while Reposition runs, so a nested call during layout returns at once instead
        /// of recursing.
        /// </summary>
        private bool _donotreposition;

        /// <summary>
        /// Each corner setter removes the previous control from Controls and switches Dock off on
        /// the new one so its bounds can be set by hand. A null value just empties the corner.
        /// </summary>
        public Control TopLeft
        {
            get { return _topleft; }
            set
            {
                if (_topleft != null)
                    Controls.Remove(_topleft);

                _topleft = value;
                if (value != null)
                {
                    _topleft.Dock = DockStyle.None;
                    Controls.Add(_topleft);
                }

                Reposition();
            }
        }
        public Control TopRight
        {
            get { return _topright; }
            set
            {
                if (_topright != null)
                    Controls.Remove(_topright);

                _topright = value;
                if (value != null)
                {
                    _topright.Dock = DockStyle.None;
                    Controls.Add(_topright);
                }

                Reposition();
            }
        }
        public Control BottomLeft
        {
            get { return _bottomleft; }
            set
            {
                if (_bottomleft != null)
                    Controls.Remove(_bottomleft);

                _bottomleft = value;
                if (value != null)
                {
                    _bottomleft.Dock = DockStyle.None;
                    Controls.Add(_bottomleft);
                }

                Reposition();
            }
        }
        public Control BottomRight
        {
            get { return _bottomright; }
            set
            {
                if (_bottomright != null)
                    Controls.Remove(_bottomright);

                _bottomright = value;
                if (value != null)
                {
                    _bottomright.Dock = DockStyle.None;
                    Controls.Add(_bottomright);
                }

                Reposition();
            }
        }

        private float _horizontalSplit = 0.5f;
        /// <summary>
        /// Not range-checked; the value is used directly as the fraction of Width where the left
        /// column ends.
        /// </summary>
        public float HorizontalSplit
        {
            get { return _horizontalSplit; }
            set
            {
                _horizontalSplit = value;
                Reposition();
            }
        }

        private float _verticalSplit = 0.5f;
        public float VerticalSplit
        {
            get { return _verticalSplit; }
            set
            {
                _verticalSplit = value;
                Reposition();
            }
        }

        /// <summary>
        /// Smallest distance, in addition to _marginPanel, that a dragged divider keeps from any
        /// edge. The constructor sets it to 50.
        /// </summary>
        public int MinSize
        {
            get; set;
        }

        /// <summary>
        /// _marginSplit is half the gap around a divider and the tolerance for hitting it with the
        /// mouse. _marginPanel is the outer border.
        /// </summary>
        int _marginSplit = 5, _marginPanel = 10;

        /// <summary>
        /// Raised after a drag is released or an arrow button is clicked. Setting the split
        /// properties does not raise it.
        /// </summary>
        public Event SplitterMoved = new Event(true);

        int _refcount = 0;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
                return cp;
            }
        }

        public FourPanelControl()
        {
            InitializeComponent();
            // The guide lines stay hidden until a press lands near a divider.
            pn_horizontal.Visible = false;
            pn_vertical.Visible = false;
            MinSize = 50;
            DoubleBuffered = true;
        }

        /// <summary>
        /// Clamps the mouse point into the draggable range and moves both guide panels there,
        /// whether or not they are visible. With Width 408 and MinSize 50, x is kept between 60 and
        /// 348.
        /// </summary>
        protected void SetSplitters(int mousex, int mousey)
        {
            int x = mousex;
            int y = mousey;

            if (x < MinSize + _marginPanel)
                x = MinSize + _marginPanel;
            else if (x > Width - MinSize - _marginPanel)
                x =  Width - MinSize - _marginPanel;

            if (y < MinSize + _marginPanel)
                y = MinSize + _marginPanel;
            else if (y > Height - MinSize - _marginPanel)
                y = Height - MinSize - _marginPanel;

            pn_horizontal.Left = x;
            pn_vertical.Top = y;
        }


        /// <summary>
        /// Worked example at the designer size 408×315 with both splits 0.5: hx is 204 and vx is
        /// 157. The top-left control gets Left 10, Top 10, Width 189 and Height 142. The top-right
        /// control starts at 209 with the same width, so a 10-pixel gap surrounds each divider.
        /// </summary>
        protected void Reposition()
        {
            if (_donotreposition) 
                return;

            _donotreposition = true;
            SuspendLayout();

            int h = Height;

            int hx = (int)(Width * _horizontalSplit);
            int vx = (int)(h * _verticalSplit);

            if (_topleft != null)
            {
                _topleft.Left = _marginPanel;
                _topleft.Top = _marginPanel;
                _topleft.Width = hx - _marginSplit - _marginPanel;
                _topleft.Height = vx - _marginSplit - _marginPanel;
            }

            if (_topright != null)
            {
                _topright.Left = hx + _marginSplit;
                _topright.Top = _marginPanel;
                _topright.Width = Width - hx - _marginSplit - _marginPanel;
                _topright.Height = vx - _marginSplit - _marginPanel;
            }


            if (_bottomleft != null)
            {
                _bottomleft.Left = _marginPanel;
                _bottomleft.Top = vx + _marginSplit;
                _bottomleft.Width = hx - _marginSplit - _marginPanel;
                _bottomleft.Height = h - vx - _marginSplit - _marginPanel;
            }

            if (_bottomright != null)
            {
                _bottomright.Left = hx + _marginSplit;
                _bottomright.Top = vx + _marginSplit;
                _bottomright.Width = Width - hx - _marginSplit - _marginPanel;
                _bottomright.Height = h - vx - _marginSplit - _marginPanel;
            }

            // The arrow buttons sit at the right edge, one just above and one just below the
            // horizontal divider, brought above the child controls.
            pb_up.BringToFront();
            pb_down.BringToFront();
            pb_up.Left = pb_down.Left = Width - pb_up.Width - _marginPanel;
            pb_up.Top = vx - _marginSplit - pb_up.Height;
            pb_down.Top = vx + _marginSplit;

            // The guide panels are raised last so a drag line is drawn over every child and
            // button.
            pn_horizontal.BringToFront();
            pn_vertical.BringToFront();

            ResumeLayout();
            _donotreposition = false;
        }

        /// <summary>
        /// Any layout failure during resize is logged and shown to the user instead of escaping the
        /// event.
        /// </summary>
        private void FourPanel_Resize(object sender, EventArgs e)
        {
            try
            {
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: fourpanel - reposition, refresh");
                Reposition();
                RefreshBackground();
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to helpdesk@vendor.example (logs are found at View->Directories->Logs)");
            }
        }


        private void FourPanelTabControl_MouseDown(object sender, MouseEventArgs e)
        {
            int h = Height;
            // e.Y > 0 ignores the negative-y events also filtered in MouseMove. Each guide becomes
            // visible only when the press is strictly within _marginSplit of its divider. A press
            // near the crossing starts both.
            if (e.Button == MouseButtons.Left && e.Y > 0)
            {
                int hx = (int)(Width * _horizontalSplit);
                int vx = (int)(h * _verticalSplit);

                pn_horizontal.Top = 0;
                pn_horizontal.Left = e.X;
                pn_horizontal.Height = Height;
                pn_horizontal.Visible = (e.X > hx - _marginSplit && e.X < hx + _marginSplit);

                pn_vertical.Top = e.Y;
                pn_vertical.Width = Width;
                pn_vertical.Left = 0;
                pn_vertical.Visible = (e.Y > vx - _marginSplit && e.Y < vx + _marginSplit);
            }
        }

        /// <summary>
        /// Only acts if a drag was started. Both fields are written directly rather than through
        /// the properties, so layout runs once. Dividing by Width turns the pixel position into a
        /// fraction: a guide left at 300 in a 408-wide control gives about 0.735.
        /// </summary>
        private void FourPanelTabControl_MouseUp(object sender, MouseEventArgs e)
        {
            int h = Height;

            if (e.Button == MouseButtons.Left)
            {
                if (pn_vertical.Visible || pn_horizontal.Visible)
                {
                    SetSplitters(e.X, e.Y);

                    if (pn_horizontal.Visible)
                        _horizontalSplit = (float) pn_horizontal.Left/Width;

                    if (pn_vertical.Visible)
                        _verticalSplit = (float) pn_vertical.Top/h;

                    Reposition();

                    pn_vertical.Visible = false;
                    pn_horizontal.Visible = false;
                    RefreshBackground();

                    SplitterMoved.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void FourPanelTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            // While dragging, the guides follow the mouse and the cursor is left unchanged.
            if (pn_horizontal.Visible || pn_vertical.Visible)
            {
                SetSplitters(e.X, e.Y);
                return;
            }

            // not doing splits - we set Cursor accordingly
            if (e.Y > 0)  // workinground - because when header enters detail (because of data scrollbar), mousemove occurs with y negative
            {
                int h = Height;
                int hx = (int)(Width * _horizontalSplit);
                int vx = (int)(h * _verticalSplit);

                // Same exclusive ±_marginSplit hit test that MouseDown uses, so the cursor shape
                // predicts whether a press will start a drag.
                bool mouseinh = e.X > hx - _marginSplit && e.X < hx + _marginSplit;
                bool mouseinv = e.Y > vx - _marginSplit && e.Y < vx + _marginSplit;

                if (mouseinh && mouseinv)
                    Cursor = Cursors.Cross;
                else
                {
                    if (mouseinh)
                        Cursor = Cursors.VSplit;
                    else if (mouseinv)
                        Cursor = Cursors.HSplit;
                    else
                        Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Invalidate(false) repaints this control but not its children, and Update paints at once
        /// instead of waiting for the message queue.
        /// </summary>
        protected void RefreshBackground()
        {
            Invalidate(false);
            Update();
        }

        protected void DrawBackground(Graphics gr)
        {
            using (LinearGradientBrush br = new LinearGradientBrush(new Point(0, 0), new Point(0, Height),
                                      SumoSettings.MainTCColors.BackColorTop, SumoSettings.MainTCColors.BackColorBottom))
            {
                gr.FillRectangle(br, 0, 0, Width, Height);
            }
            _refcount++;
        }

        private void FourPanelControl_MouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void FourPanelTabControl_Paint(object sender, PaintEventArgs e)
        {
            // draw gradient
            DrawBackground(e.Graphics);
        }

        /// <summary>
        /// Jumps the horizontal divider to 20% of the height, giving the bottom row most of the
        /// space. pb_down_Click does the reverse with 80%. Both skip the VerticalSplit setter and
        /// run Reposition, the repaint and SplitterMoved themselves.
        /// </summary>
        private void pb_up_Click(object sender, EventArgs e)
        {
            _verticalSplit = 0.2f;
            Reposition();
            RefreshBackground();
            SplitterMoved.Invoke(this, EventArgs.Empty);
        }

        private void pb_down_Click(object sender, EventArgs e)
        {
            _verticalSplit = 0.8f;
            Reposition();
            RefreshBackground();
            SplitterMoved.Invoke(this, EventArgs.Empty);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        private System.Windows.Forms.Panel pn_horizontal;
        private System.Windows.Forms.Panel pn_vertical;
        private System.Windows.Forms.PictureBox pb_up;
        private System.Windows.Forms.PictureBox pb_down;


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
            this.pn_horizontal = new System.Windows.Forms.Panel();
            this.pn_vertical = new System.Windows.Forms.Panel();
            this.pb_up = new System.Windows.Forms.PictureBox();
            this.pb_down = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pb_up)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_down)).BeginInit();
            this.SuspendLayout();
            // 
            // pn_horizontal
            // 
            this.pn_horizontal.BackColor = System.Drawing.Color.Black;
            this.pn_horizontal.Location = new System.Drawing.Point(224, 122);
            this.pn_horizontal.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pn_horizontal.Name = "pn_horizontal";
            this.pn_horizontal.Size = new System.Drawing.Size(1, 246);
            this.pn_horizontal.TabIndex = 0;
            // 
            // pn_vertical
            // 
            this.pn_vertical.BackColor = System.Drawing.Color.Black;
            this.pn_vertical.Location = new System.Drawing.Point(71, 158);
            this.pn_vertical.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pn_vertical.Name = "pn_vertical";
            this.pn_vertical.Size = new System.Drawing.Size(267, 1);
            this.pn_vertical.TabIndex = 1;
            // 
            // pb_up
            // 
            this.pb_up.BackColor = System.Drawing.Color.White;
            this.pb_up.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.DoubleArrowUp;
            this.pb_up.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_up.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_up.Location = new System.Drawing.Point(294, 114);
            this.pb_up.Name = "pb_up";
            this.pb_up.Size = new System.Drawing.Size(20, 20);
            this.pb_up.TabIndex = 2;
            this.pb_up.TabStop = false;
            this.pb_up.Click += new System.EventHandler(this.pb_up_Click);
            // 
            // pb_down
            // 
            this.pb_down.BackColor = System.Drawing.Color.White;
            this.pb_down.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.DoubleArrowDown;
            this.pb_down.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_down.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_down.Location = new System.Drawing.Point(294, 192);
            this.pb_down.Name = "pb_down";
            this.pb_down.Size = new System.Drawing.Size(20, 20);
            this.pb_down.TabIndex = 3;
            this.pb_down.TabStop = false;
            this.pb_down.Click += new System.EventHandler(this.pb_down_Click);
            // 
            // FourPanelControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pb_down);
            this.Controls.Add(this.pb_up);
            this.Controls.Add(this.pn_vertical);
            this.Controls.Add(this.pn_horizontal);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "FourPanelControl";
            this.Size = new System.Drawing.Size(408, 315);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FourPanelTabControl_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FourPanelTabControl_MouseDown);
            this.MouseLeave += new System.EventHandler(this.FourPanelControl_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FourPanelTabControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FourPanelTabControl_MouseUp);
            this.Resize += new System.EventHandler(this.FourPanel_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pb_up)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_down)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
