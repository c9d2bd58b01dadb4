/*
 * A small clickable image whose left and right halves raise LessDecimals and MoreDecimals.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.DecimalControls
{
    [Serializable]
    partial class DecimalControl : UserControl
    {
        public Event<EventArgs> MoreDecimals = new Event<EventArgs>(true);
        public Event<EventArgs> LessDecimals = new Event<EventArgs>(true);
        public void SetHeightPreserveRato(int height)
        { 
            // Scales the width by the same factor in integer arithmetic, so a 40 by 20 control set
            // to height 30 becomes 60 by 30; the current Height must not be zero.
            Width = Width * height / Height;
            Height = height;
        }

        public DecimalControl() : base()
        {
            InitializeComponent();
        }

        private void DecimalControl_MouseClick(object sender, MouseEventArgs e)
        {
            // A click exactly at the midpoint counts as the left half.
            if (e.X > Width / 2d)
            {
                MoreDecimals.Invoke(this, EventArgs.Empty);
            }
            else
            {
                LessDecimals.Invoke(this, EventArgs.Empty);
            }
        }

        private void DecimalControl_Paint(object sender, PaintEventArgs e)
        {
            if (ImageCache.DCImage != null)
                e.Graphics.DrawImageSafe(ImageCache.DCImage, 0, 0, Width, Height);
        }
    }
}
