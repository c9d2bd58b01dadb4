/*
 * Owner-drawn button that paints an icon in a square on its left and the text to the right of it,
 * and tracks mouse interaction in a four-value state that picks the background colour and the
 * border. Mouse events move the state between Normal, Hover, Pressed and PressedLeft, where
 * PressedLeft means the left button is held while the pointer is outside the control. Becoming
 * enabled resets the state to Normal. Paint reads State and Icon on every redraw.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.Buttons
{
    internal class SimulateButton : UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>Gets or sets the Icon image that should be drawn on the left of the text.</summary>
        /// <value>The button's icon.</value>
        public Image Icon { get; set; }
        /// <summary>Gets the button's colour state </summary>
        public ButtonState State { get; private set; }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        public override string Text
        {
            get
            {
                return base.Text;
            }

            // Invalidate forces a repaint because the text is drawn by the Paint handler, not by
            // the base control.
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        public SimulateButton()
        {
            // Double buffering keeps the custom painting from flickering; the colours are set
            // before InitializeComponent wires up the event handlers.
            DoubleBuffered = true;
            State = ButtonState.Normal;
            BackColor = SumoSettings.ButtonColors.Col_Normal;

            InitializeComponent();
        }

        /// <summary>
        /// Here the button's outlook is drawn. Icon and the state's borderline(s) if needed.
        /// </summary>
        private void SimulateButton_Paint(object sender, PaintEventArgs e)
        {
            if (SumoSettings.GUISettings.DPIHandler != null)
            {
                var ratio = SumoSettings.GUISettings.DPIHandler.DPIRatio;
            }

            Graphics g = e.Graphics;
            // The icon is fitted to a box 80% of the control's height, centred on a point half the
            // height in from the top-left corner. For example, at Height 40 a square icon scaled
            // to 32x32 is drawn with its top-left at (4, 4).
            const float padding = 0.8f;
            float offset = Height * padding;
            float margin = Height * 0.5f;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            if (Icon != null)
            {
                var factor = DConv.ScaleItemToBox(Icon.Width, Icon.Height, offset, offset);

                float w = Icon.Width * factor;
                float h = Icon.Height * factor;

                Image resized = ImageCache.GetBitmap("SimulateButton", Icon, (int)w, (int)h);
                g.DrawImage(resized, margin - w / 2f, margin - h / 2f);
            }

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;

            // The text fills the area to the right of the Height-wide icon square and is
            // vertically centred.
            RectangleF r = new RectangleF(Height, 0, Width - Height, Height);
            g.DrawString(Text, this.Font, SumoSettings.CommonColors.Br_Black, r, sf);

            // Only Hover, Pressed and PressedLeft get a border; Pressed uses the pressed pen, and
            // the others use the normal pen. Width - 1 and Height - 1 keep the right and bottom
            // edges inside the control.
            if (State != ButtonState.Normal)
            {
                g.DrawRectangle(State == ButtonState.Pressed ? SumoSettings.ButtonColors.Pen_Pressed : SumoSettings.ButtonColors.Pen_Normal, 0, 0, Width - 1, Height - 1);
            }
        }

        private void SimulateButton_MouseEnter(object sender, EventArgs e)
        {
            if (State == ButtonState.Normal)
            {
                State = ButtonState.Hover;
                BackColor = SumoSettings.ButtonColors.Col_Hover;
            }
        }

        /// <summary>
        /// Leaving resets only the Hover state, so a held press is kept; MouseMove handles the
        /// pointer leaving while pressed.
        /// </summary>
        private void SimulateButton_MouseLeave(object sender, EventArgs e)
        {
            if (State == ButtonState.Hover)
            {
                State = ButtonState.Normal;
                BackColor = SumoSettings.ButtonColors.Col_Normal;
            }
        }

        private void SimulateButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                State = ButtonState.Pressed;
                BackColor = SumoSettings.ButtonColors.Col_Pressed;
            }
        }

        /// <summary>
        /// Releasing the left button always returns the state to Hover, wherever the pointer is.
        /// </summary>
        private void SimulateButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                State = ButtonState.Hover;
                BackColor = SumoSettings.ButtonColors.Col_Hover;
            }
        }

        private void SimulateButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (State == ButtonState.Pressed)
            {
                // The coordinates are client-relative, and a point exactly on Width or Height
                // still counts as inside.
                if (e.X < 0 || e.Y < 0 || e.X > Width || e.Y > Height)
                {
                    State = ButtonState.PressedLeft;
                    BackColor = SumoSettings.ButtonColors.Col_PressedLeft;
                }
            }
            else if (State == ButtonState.PressedLeft)
            {
                if (e.X >= 0 && e.Y >= 0 && e.X <= Width && e.Y <= Height)
                {
                    State = ButtonState.Pressed;
                    BackColor = SumoSettings.ButtonColors.Col_Pressed;
                }
            }
        }

        /// <summary>
        /// Becoming enabled clears any state left over from earlier interaction; becoming disabled
        /// changes nothing here.
        /// </summary>
        private void SimulateButton_EnabledChanged(object sender, EventArgs e)
        {
            if (Enabled)
            {
                // Normal State
                State = ButtonState.Normal;
                BackColor = SumoSettings.ButtonColors.Col_Normal;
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
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(1);
            this.Name = "SimulateButton";
            this.Size = new System.Drawing.Size(150, 40);
            this.EnabledChanged += new System.EventHandler(this.SimulateButton_EnabledChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SimulateButton_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SimulateButton_MouseDown);
            this.MouseEnter += new System.EventHandler(this.SimulateButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.SimulateButton_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SimulateButton_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SimulateButton_MouseUp);
            this.ResumeLayout(false);
        }

        public enum ButtonState
        {
            Normal,
            Pressed,
            PressedLeft,
            Hover
        }
    }
}
