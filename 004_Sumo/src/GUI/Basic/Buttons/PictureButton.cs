/*
 * A tile with an image above a caption. The top 70% of the height is filled with the hover or
 * normal button colour and holds the image, scaled to fit; below it the caption is drawn centred
 * and shortened with "…" by DConv.LimitLength. Setting Image or ButtonText repaints at once, and
 * the pointer entering or leaving toggles _hover and repaints. PictureButtonText is a static
 * setter that assigns a translated caption to a control passed as object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.Buttons
{
    class PictureButton : UserControl
    {
        /// <summary>
        /// x must be a PictureButton, or the cast throws InvalidCastException.
        /// </summary>
        public static readonly Action<Object, String> PictureButtonText = (x, val) => ((PictureButton)x).ButtonText = LanguageSupport.Instance().Translate(val);

        private IContainer components = null;

        Image _image;
        String _text = "";
        /// <summary>
        /// True while the pointer is over the control; it picks the fill colour of the image area.
        /// </summary>
        bool _hover = false;

        public Image Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                Refresh();
            }
        }

        public String ButtonText
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                Refresh();
            }
        }

        public PictureButton()
        {
            DoubleBuffered = true;

            InitializeComponent();
        }

        public void SetPicture(Image image)
        {
            Image = image;
            BackColor = SumoSettings.CommonColors.Col_Back;
        }

        private void PictureButton_Paint(object sender, PaintEventArgs e)
        {
            // A missing image is replaced with the placeholder through the field rather than the
            // property, so painting does not trigger another Refresh.
            if (Image == null)
            {
                _image = ImageCache.ProjectImageMissing;
            }
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            // The shared brush is recoloured on every paint to match the hover state.
            SumoSettings.CommonColors.Common_Brush.Color = _hover ? SumoSettings.ButtonColors.Col_Hover : SumoSettings.ButtonColors.Col_Normal;

            float imgw = Image.Width;
            float imgh = Image.Height;
            float w = Width;
            float h = Height * 0.7f;
            float quotw = w / imgw;
            float quoth = h / imgh;
            // The smaller of the two ratios keeps the aspect ratio, and 0.95 leaves a small
            // border. For example, a 100 by 100 tile and a 200 by 100 image give h 70, ratios 0.5
            // and 0.7, so the image is drawn 95 by 47.5 at (2.5, 11.25).
            if (quoth < quotw)
            {
                quotw = quoth;
            }
            imgw *= quotw * 0.95f;
            imgh *= quotw * 0.95f;

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.FillRectangle(SumoSettings.CommonColors.Common_Brush, 0, 0, Width, h);
            e.Graphics.DrawImage(Image, Width * 0.5f - imgw * 0.5f, h / 2 - imgh / 2, imgw, imgh);

            // The caption area starts 5 pixels below the image area and takes the remaining
            // height.
            RectangleF r = new RectangleF(0, h + 5, Width, Height - h - 5);
            using (StringFormat _fnc = new StringFormat())
            {
                _fnc.Alignment = StringAlignment.Center;
                _fnc.LineAlignment = StringAlignment.Near;

                // The caption is limited against twice the rectangle width, with "…" as the
                // ellipsis.
                string txt = DConv.LimitLength(e.Graphics, Font, ButtonText, r.Width * 2, "…");
                e.Graphics.DrawString(txt, Font, new SolidBrush(ForeColor), r, _fnc);
            }
        }

        private void PictureButton_MouseEnter(object sender, EventArgs e)
        {
            _hover = true;
            Refresh();
        }

        private void PictureButton_MouseLeave(object sender, EventArgs e)
        {
            _hover = false;
            Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                if (Image != null)
                {
                    Image.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PictureButton
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "PictureButton";
            this.Size = new Size(100, 100);
            this.Paint += new PaintEventHandler(this.PictureButton_Paint);
            this.MouseEnter += new EventHandler(this.PictureButton_MouseEnter);
            this.MouseLeave += new EventHandler(this.PictureButton_MouseLeave);
            this.ResumeLayout(false);
        }
    }
}
