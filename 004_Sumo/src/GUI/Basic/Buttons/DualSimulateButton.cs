/*
 * A two-halved toggle control that draws itself: Text holds two labels separated by '|', one for
 * each half, and LeftPressed records which half is selected. The mouse handlers move State among
 * Normal, Hover, Pressed and PressedLeft, track in mouseleft which half the pointer is over, and
 * repaint after each change. Painting works in layers: background, then a highlight on the hovered
 * half if that half is not the selected one, then the fill and outline of the selected half, then
 * both labels centred. Releasing the left button selects the half under the pointer. The
 * constructor wires all handlers through InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Buttons
{
    class DualSimulateButton : UserControl
    {
        private IContainer components = null;

        /// <summary>
        /// PressedLeft means the left button is still held but the pointer has moved outside the
        /// control's bounds; moving back in returns to Pressed.
        /// </summary>
        public ButtonState State { get; private set; }
        /// <summary>
        /// True when the left half is selected. Release of the left button sets it from mouseleft;
        /// setting it from outside does not repaint by itself.
        /// </summary>
        public bool LeftPressed { get; set; }

        /// <summary>
        /// Whether the pointer was last seen in the left half, updated on every mouse move; it
        /// starts as true.
        /// </summary>
        bool mouseleft = true;

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), EditorBrowsableAttribute(EditorBrowsableState.Always)]
        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                base.Text = value;
                // Invalidate makes a changed label pair appear on the next paint.
                Invalidate();
            }
        }

        public enum ButtonState
        {
            Normal = 0,
            Pressed = 1,
            PressedLeft = 2,
            Hover = 3,
        }

        public DualSimulateButton()
        {
            // Double buffering stops the layered fills from flickering on each Refresh.
            this.DoubleBuffered = true;
            State = ButtonState.Normal;
            this.BackColor = SumoSettings.ButtonColors.Col_Normal;
            LeftPressed = false;
            InitializeComponent();
        }

        void SimulateButton_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            StringFormat _strf = new StringFormat();
            _strf.Alignment = StringAlignment.Center;
            _strf.LineAlignment = StringAlignment.Center;

            // Text without '|' is replaced by the default pair. This guarantees that parts has at
            // least two entries for parts[1], and the assignment also queues another paint through
            // the Text setter.
            if (!(Text.Contains('|')))
            {
                Text = "set|both";
            }
            // For example "left|right" gives ["left", "right"]; in "a|b|c" only "a" and "b" are
            // drawn.
            String[] parts = Text.Split("|".ToArray());

            // A disabled control skips this fill and keeps whatever background the base control
            // painted.
            if (Enabled)
            {
                g.FillRectangle(SumoSettings.ButtonColors.Br_Normal, 0, 0, Width + 1, Height + 1);
            }
            
            RectangleF _r;
            // The state highlight goes only on the half the pointer is over, and only when that is
            // not the selected half, which is always repainted on top below.
            if (mouseleft != LeftPressed)
            {
                Brush _br = null;
                switch (State)
                {
                    case ButtonState.Hover:
                        _br = SumoSettings.ButtonColors.Br_Hover;
                        break;
                    case ButtonState.Pressed:
                        _br = SumoSettings.ButtonColors.Br_Pressed;
                        break;
                    case ButtonState.PressedLeft:
                        _br = SumoSettings.ButtonColors.Br_PressedLeft;
                        break;
                    default:
                        _br = SumoSettings.ButtonColors.Br_Normal;
                        break;
                }

                // With Width 150 the left half starts at x 0 and the right half at x 75, each 75
                // pixels wide.
                int start = mouseleft ? 0 : Width / 2;

                g.FillRectangle(_br, start, 0, Width / 2, Height);

                // Only Pressed gets the pressed pen; Hover and PressedLeft are outlined with the
                // normal pen.
                if (State != ButtonState.Normal)
                {
                    g.DrawRectangle(State == ButtonState.Pressed ? SumoSettings.ButtonColors.Pen_Pressed : SumoSettings.ButtonColors.Pen_Normal, start, 0, Width / 2 - 1, Height - 1);
                }
            }

            // The selected half is drawn last among the fills, so it always shows the selected
            // look whatever the hover state is.
            int checkedstart = LeftPressed ? 0 : Width / 2;
            g.FillRectangle(SumoSettings.ButtonColors.Br_PressedLeft, checkedstart, 0, Width / 2, Height);
            g.DrawRectangle(SumoSettings.ButtonColors.Pen_Pressed, checkedstart, 0, Width / 2 - 1, Height - 1);

            // Integer halves: with Width 151 each half is 75 pixels wide, and the last pixel
            // column gets no label area.
            _r = new RectangleF(0, 0, Width / 2, Height);
            g.DrawString(parts[0], Font, SumoSettings.CommonColors.Br_Black, _r, _strf);
            
            _r = new RectangleF(Width / 2, 0, Width / 2, Height);
            g.DrawString(parts[1], Font, SumoSettings.CommonColors.Br_Black, _r, _strf);
        }

        void SimulateButton_MouseEnter(object sender, EventArgs e)
        {
            // Entering counts only from Normal, so a press in progress keeps its state.
            if (State == ButtonState.Normal)
            {
                State = ButtonState.Hover;
                Refresh();
            }
        }

        void SimulateButton_MouseLeave(object sender, EventArgs e)
        {
            // Only Hover falls back to Normal; Pressed and PressedLeft survive the pointer
            // leaving.
            if (State == ButtonState.Hover)
            {
                State = ButtonState.Normal;
                Refresh();
            }
        }

        void SimulateButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Pressing changes only the look; the selection changes on release.
                State = ButtonState.Pressed;
                Refresh();
            }
        }

        void SimulateButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The release selects by mouseleft, which comes from the last move, so a release
                // to the left of the control's midline selects the left half even outside the
                // bounds. State becomes Hover in either case.
                LeftPressed = mouseleft;
                State = ButtonState.Hover;
                Refresh();
            }
        }

        void SimulateButton_MouseMove(object sender, MouseEventArgs e)
        {
            // The old value is kept so that, outside a press, the control repaints only when the
            // pointer crosses the midline.
            bool _mouseleft = mouseleft;
            mouseleft = e.X < this.Width / 2;

            if (State == ButtonState.Pressed)
            {
                // The bounds test is inclusive of Width and Height, so x equal to Width still
                // counts as inside.
                if (e.X < 0 || e.Y < 0 || e.X > Width || e.Y > Height)
                {
                    State = ButtonState.PressedLeft;
                    Refresh();
                }
            }
            else if (State == ButtonState.PressedLeft)
            {
                if (e.X >= 0 && e.Y >= 0 && e.X <= Width && e.Y <= Height)
                {
                    State = ButtonState.Pressed;
                    Refresh();
                }
            }
            else if (_mouseleft != mouseleft)
            {
                Refresh();
            }
        }

        private void SimulateButton_EnabledChanged(object sender, EventArgs e)
        {
            // Re-enabling resets the state to Normal; disabling leaves State unchanged.
            if (Enabled)
            {
                State = ButtonState.Normal;
                Refresh();
            }
        }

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
            // 
            // SimulateButton
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Margin = new Padding(1);
            this.Name = "SimulateButton";
            this.Size = new Size(150, 40);
            this.EnabledChanged += new EventHandler(this.SimulateButton_EnabledChanged);
            this.Paint += new PaintEventHandler(this.SimulateButton_Paint);
            this.MouseDown += new MouseEventHandler(this.SimulateButton_MouseDown);
            this.MouseEnter += new EventHandler(this.SimulateButton_MouseEnter);
            this.MouseLeave += new EventHandler(this.SimulateButton_MouseLeave);
            this.MouseMove += new MouseEventHandler(this.SimulateButton_MouseMove);
            this.MouseUp += new MouseEventHandler(this.SimulateButton_MouseUp);
            this.ResumeLayout(false);
        }
    }
}
