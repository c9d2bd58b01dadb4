/*
 * A square button-like control, 30 by 30 by default, that draws Icon inset by a 10% margin on each
 * side. While the pointer is over it, the background takes the hover colour. On entering, a
 * non-empty Tooltip is translated and shown through ToolTipWindow at the pointer's position within
 * the control.
 */
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Buttons
{
    class IconButton : UserControl
    {
        /// <summary>
        /// A fraction of each side. At 30 by 30 pixels the icon is drawn at (3, 3) with size 24 by
        /// 24.
        /// </summary>
        private const float _margin = 0.1f;

        public string Tooltip { get; set; }
        public Image Icon { get; set; }

        public IconButton()
        {
            Width = Height = 30;
            MouseEnter += new EventHandler(IconButton_MouseEnter);
            MouseLeave += new EventHandler(IconButton_MouseLeave);
            Paint += new PaintEventHandler(IconButton_Paint);
        }

        void IconButton_Paint(object sender, PaintEventArgs e)
        {
            if (Icon != null)
            {
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                e.Graphics.DrawImage(Icon, ClientRectangle.Width * _margin, ClientRectangle.Height * _margin, ClientRectangle.Width * (1 - 2 * _margin), ClientRectangle.Height * (1 - 2 * _margin));
            }
        }

        void IconButton_MouseLeave(object sender, EventArgs e)
        {
            BackColor = SumoSettings.CommonColors.Col_Back;
        }

        void IconButton_MouseEnter(object sender, EventArgs e)
        {
            BackColor = SumoSettings.CommonColors.Col_Hover;
            if (!String.IsNullOrEmpty(Tooltip))
            {
                // The screen cursor position is converted to control coordinates for the tooltip.
                Point cursor = PointToClient(Cursor.Position);
                ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate(Tooltip), 0, 0, this.Width, this.Height, cursor.X, cursor.Y);
            }
        }
    }
}
