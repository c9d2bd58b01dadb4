/*
 * Custom-drawn scroll bar for one axis. Value is kept against Minimum and Maximum, which are the
 * preferred limits widened to include Value except while the thumb is dragged. Paint computes
 * thumb layout fields that GetState and the mouse handlers read, so hit testing follows the last
 * paint. A timer repeats arrow and page steps while a button is held. Wheel input arrives from an
 * attached control rather than from the bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;


namespace Sumo.GUI.Basic.ScrollBars
{
    /// <summary>
    /// Provides single direction scroll bar, should be used in conjunction with DyScroller.
    /// </summary>
    internal class DyScrollBar : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set by a left mouse press from the position under the cursor, and cleared on release.
        /// </summary>
        private enum ScrollbarState
        {
            None = 0,
            ArrowDecrease = 1,
            ArrowIncrease = 2,
            ViewAreaDecrease = 3,
            ViewAreaIncrease = 4,
            ThumbnailDrag = 5
        }

        #region Changeable Properties

        /// <summary>
        /// Determines how large are arrow buttons.
        /// </summary>
        public float ButtonArea { get; set; }

        /// <summary>
        /// Value of the bar, will represent first visible pixel.
        /// </summary>
        public float Minimum { get; protected set; }

        /// <summary>
        /// Value of the bar, will represent last visible pixel.
        /// </summary>
        public float Maximum { get; protected set; }

        /// <summary>
        /// Number of pixels we can see i.e. how much is displayed on the screen.
        /// </summary>
        public float ViewArea { get; set; }

        /// <summary>
        /// Part of view area, which determines how far values pagedown and pageup will scroll.
        /// </summary>
        public float LargeViewProportion { get; set; }

        /// <summary>
        /// Part of view area, which determines how far values scroll wheel movement will scroll.
        /// </summary>
        public float WheelViewProportion { get; set; }

        /// <summary>
        /// Amount that is scrolled when arrow buttons are pressed.
        /// </summary>
        public float SmallChange { get; set; }

        /// <summary>
        /// Current value that is built into scroll thumbnail.
        /// </summary>
        public float Value
        {
            get { return _value; }
            set
            {
                // Clamping applies only when Bounded; otherwise Value may leave the range and
                // widen it below.
                float oldvalue = _value;
                if (Bounded) // Limit the value.
                {
                    if (value > Maximum)
                        value = Maximum;

                    if (value < Minimum)
                        value = Minimum;
                }
                // NaN passes the clamps above because comparisons with NaN are false, so it is
                // caught here.
                if (float.IsNaN(value)) // Check nans.
                    throw new InvalidOperationException("Can't set scrollbar value to NaN");

                _value = value;
                // Set appropriate min max values based on it.
                if (this._state != ScrollbarState.ThumbnailDrag)
                {
                    // Widens the range to include Value: unbounded, PreferredMaximum 100 and value
                    // 130 give Maximum 130. The range stays frozen during a drag so the
                    // thumb-to-value mapping holds still under the cursor.
                    if (_value < PreferredMinimum)
                        this.Minimum = _value;
                    else
                        this.Minimum = this.PreferredMinimum;

                    if (_value > PreferredMaximum)
                        this.Maximum = _value;
                    else
                        this.Maximum = this.PreferredMaximum;
                }
                // The event fires only on a real change, so re-assigning the same value is silent.
                if(oldvalue!=_value)
                    ValueChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Minimum value of maximum, is its value when value is its Minimum.
        /// </summary>
        public float PreferredMinimum
        {
            get { return _preferredMin; }
            set
            {
                // Minimum becomes the smaller of the new preference and the current value.
                _preferredMin = value;
                if (value < _value)
                    this.Minimum = value;
                else
                    this.Minimum = _value;
            }
        }

        // Maximum of minimum, is its value when value is its maximum.
        public float PreferredMaximum
        {
            get { return _preferredMax; }
            set
            {
                // Maximum becomes the larger of the new preference and the current value.
                _preferredMax = value;
                if (value > _value)
                    this.Maximum = value;
                else
                    this.Maximum = _value;
            }
        }

        /// <summary>
        /// Determines whether value will be bounded with Minimum and Maximum.
        /// </summary>
        public bool Bounded { get; set; }

        /// <summary>
        /// Direction of scrollbar, can be either vertical or horizontal
        /// </summary>
        public bool Vertical { get; set; }

        /// <summary>
        /// Attached control receives mousewheel movement events and causes scrollbar to scroll.
        /// </summary>
        public Control AttachedToControl
        {
            get { return _attached; }
            set
            {
                // Unsubscribing from the previous control keeps one wheel event from scrolling
                // more than once.
                if (_attached != null)
                    _attached.MouseWheel -= _attached_MouseWheel;

                _attached = value;

                if(_attached!=null)
                    _attached.MouseWheel += new MouseEventHandler(_attached_MouseWheel);
            }
        }

        /// <summary>
        /// Should mousewheel scroll with Shift down or change value without it.
        /// </summary>
        public bool WheelShift { get; set; }

        #endregion
        #region Events
        public Sumo.Support.DataManipulation.Event ValueChanged = new Sumo.Support.DataManipulation.Event(true);
        #endregion
        #region Variables
        private ScrollbarState _state;
        float _value;
        float _preferredMin;
        float _preferredMax = 100;
        /// <summary>
        /// Gap between Value and the value under the cursor at drag start, so the thumb does not
        /// jump to the cursor.
        /// </summary>
        float _thumbnaildiff;
        /// <summary>
        /// Timer ticks to skip before a held button starts repeating.
        /// </summary>
        int _delay;
        Control _attached;

        /// <summary>
        /// Written by Paint in pixels along the axis: thumb centre at Minimum, the thumb centre's
        /// travel length, its current centre and the thumb length.
        /// </summary>
        float _layout_start;
        float _layout_area;
        float _layout_location;
        float _layout_thumbnailSize;
        /// <summary>
        /// Last cursor position along the axis, updated by MouseDown and MouseMove.
        /// </summary>
        float _mpos;
        #endregion
        #region Constructors and Destructors
        /// <summary>
        /// The timer always runs, but a tick does nothing while the state is None.
        /// </summary>
        public DyScrollBar()
        {
            DoubleBuffered = true;
            InitializeComponent();
            ButtonArea = 20;
            ViewArea = 20;
            SmallChange = 1;
            LargeViewProportion = 0.5f;
            WheelViewProportion = 0.000833f;
            Bounded = false;
            tm_scroller.Start();
            GotFocus += new EventHandler(DyScrollBar_GotFocus);
            BackColor = SumoSettings.ScrollbarColors.Col_Back;
        }



        /// <summary>
        /// Focus is handed to the attached control so wheel input keeps reaching it.
        /// </summary>
        private void DyScrollBar_GotFocus(object sender, EventArgs e)
        {
            if (_attached != null)
                _attached.Focus();
        }
        #endregion
        #region Drawing and Layout
        private void DyScrollBar_Paint(object sender, PaintEventArgs e)
        {
            // Vertical bars are drawn by rotating 90 degrees and shifting, so the drawing below
            // always uses horizontal coordinates.
            float totalsize = Vertical ? Height - 1 : Width - 1;
            float othersize = Vertical ? Width - 1 : Height - 1;
            Graphics gx = e.Graphics;
            #region Vertical
            if (Vertical)
            {
                gx.RotateTransform(90);
                gx.TranslateTransform(0, -othersize);
            }
            #endregion
            // Thumb length is the track divided by density+1. With total size 199, ButtonArea 20,
            // range 0–235 and ViewArea 270, density ≈ 0.87, thumb ≈ 85, travel ≈ 74 and start
            // 62.5; Value 100 puts the centre near 94. An empty range centres the thumb.
            float density = (Maximum - Minimum) / ViewArea;
            float progress = Maximum > Minimum ? (Value - Minimum) / (Maximum - Minimum) : .5f;

            float layout_area = totalsize - ButtonArea * 2;
            _layout_thumbnailSize = layout_area / (density + 1);
            _layout_area = layout_area - _layout_thumbnailSize;
            _layout_start = ButtonArea + _layout_thumbnailSize / 2;
            _layout_location = _layout_start + progress * _layout_area;
            #region Basic painting
            gx.SmoothingMode = SmoothingMode.AntiAlias;
            // Each arrow is a chevron of two lines inside its button area.
            gx.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, ButtonArea * .4f, othersize * .5f, ButtonArea * .6f, othersize * .25f);
            gx.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, ButtonArea * .4f, othersize * .5f, ButtonArea * .6f, othersize * .75f);

            gx.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, totalsize - ButtonArea * .4f, othersize * .5f, totalsize - ButtonArea * .6f, othersize * .25f);
            gx.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, totalsize - ButtonArea * .4f, othersize * .5f, totalsize - ButtonArea * .6f, othersize * .75f);

            gx.FillRectangle(SumoSettings.ScrollbarColors.Br_Thumb, _layout_location - _layout_thumbnailSize / 2, 0, _layout_thumbnailSize, othersize);


            #endregion
        }
        #endregion
        #region Mouse handling

        void _attached_MouseWheel(object sender, MouseEventArgs e)
        {
            // The XOR means that with WheelShift set only Shift+wheel scrolls, and without it only
            // a plain wheel does.
            if (WheelShift ^ Control.ModifierKeys.HasFlag(Keys.Shift))
                return;
            if (Control.ModifierKeys.HasFlag(Keys.Control))
                return; // ignore this one, some require control to zoom view

            // Wheel up lowers the value; one 120-delta notch with ViewArea 270 moves about 27.
            this.Value -= e.Delta * ViewArea * WheelViewProportion;
            Refresh();
        }

        private void DyScrollBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _mpos = Vertical ? e.Y : e.X;
                _state = GetState(_mpos);
                if (_state == ScrollbarState.ThumbnailDrag)
                {
                    // Guards against dividing by zero; mval inverts Paint's mapping from value to
                    // position.
                    if (_layout_area > 0 && Maximum - Minimum > 0f)
                    {
                        float mval = (_mpos - _layout_start) / _layout_area * (Maximum - Minimum) + Minimum;
                        _thumbnaildiff = Value - mval;
                    }
                    else
                        _state = ScrollbarState.None;
                }
                else
                {
                    // A zero delay makes the first step happen at once, then 5 ticks pass before
                    // auto-repeat starts; the timer interval is not set.
                    _delay = 0;
                    tm_scroller_Tick(sender, e); // should scroll to at least one point
                    _delay = 5;
                }


            }
        }

        private void DyScrollBar_MouseUp(object sender, MouseEventArgs e)
        {
            bool refresh = true;
            ScrollbarState oldstate = _state;
            _state = ScrollbarState.None;
            // Re-assigning Value after a drag recomputes the range that was frozen during it.
            if (oldstate == ScrollbarState.ThumbnailDrag)
                Value = _value; // see if bounding and stuff is right
            else
                refresh = false;

            if (refresh)
                Refresh();
        }

        private void DyScrollBar_MouseMove(object sender, MouseEventArgs e)
        {
            bool refresh = true;
            _mpos = Vertical ? e.Y : e.X;



            if (_state == ScrollbarState.ThumbnailDrag)
            {
                if (_layout_area > 0 && Maximum > Minimum)
                {
                    // SetBoundedValue clamps even when Bounded is false, so dragging cannot push
                    // the range outward.
                    SetBoundedValue((_mpos - _layout_start) / _layout_area * (Maximum - Minimum) + Minimum + _thumbnaildiff);

                }
            }
            else
                refresh = false;


            if (refresh)
                Refresh();
        }
        #endregion
        #region Helpers and Utility
        private void tm_scroller_Tick(object sender, EventArgs e)
        {
            if (_delay > 0)
            {
                _delay--;
                return;
            }
            bool refresh = true;
            switch (_state)
            {
                case ScrollbarState.ArrowIncrease:
                    Value += SmallChange;
                    break;
                case ScrollbarState.ArrowDecrease:
                    Value -= SmallChange;
                    break;
                case ScrollbarState.ViewAreaIncrease:
                    // Paging repeats only while the cursor is still on the same side of the thumb,
                    // so it stops once the thumb reaches the cursor.
                    if (GetState(_mpos) == _state)
                        SetBoundedValue(Value + ViewArea * LargeViewProportion);
                    else
                        refresh = false; // for speeds sake
                    break;
                case ScrollbarState.ViewAreaDecrease:
                    if (GetState(_mpos) == _state)
                        SetBoundedValue(Value - ViewArea * LargeViewProportion);
                    else
                        refresh = false; // for speeds sake
                    break;
                default:
                    refresh = false;
                    break;
            }
            if (refresh)
                Refresh();
        }

        /// <summary>
        /// Arrow buttons are tested first, then the sides of the thumb as last painted.
        /// </summary>
        private ScrollbarState GetState(float mpos)
        {
            float totsize = Vertical ? Height - 1 : Width - 1;
            if (mpos < ButtonArea) return ScrollbarState.ArrowDecrease;
            if (mpos > totsize - ButtonArea) return ScrollbarState.ArrowIncrease;
            if (mpos < _layout_location - _layout_thumbnailSize / 2) return ScrollbarState.ViewAreaDecrease;
            if (mpos > _layout_location + _layout_thumbnailSize / 2) return ScrollbarState.ViewAreaIncrease;
            return ScrollbarState.ThumbnailDrag;
        }

        /// <summary>
        /// Clamps to the current range whatever Bounded says, then goes through the Value setter.
        /// </summary>
        public void SetBoundedValue(float value)
        {
            if (value > Maximum)
                value = Maximum;
            if (value < Minimum)
                value = Minimum;
            Value = value;
        }
        #endregion
        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer tm_scroller;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the tick handler is wired to the timer; its interval is left at the default.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tm_scroller = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tm_scroller
            // 
            this.tm_scroller.Tick += new System.EventHandler(this.tm_scroller_Tick);
            // 
            // DyScrollBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DyScrollBar";
            this.Size = new System.Drawing.Size(459, 20);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DyScrollBar_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DyScrollBar_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DyScrollBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DyScrollBar_MouseUp);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
