/*
 * A list box that draws its own rows so that a handler can make single items bold and recolor
 * them. For each row, IsBoldItem receives the index, a bold flag set to false and the list's
 * ForeColor, and may change the flag and color before the row is painted.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Sumo.Support.EventArguments;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.CategoryViewers
{
    [Serializable]
    class DyListBox : ListBox
    {
        public Font BoldFont;
        public Event<BoldItemEventArgs> IsBoldItem = new Event<BoldItemEventArgs>(true);

        public DyListBox()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.DrawItem += new DrawItemEventHandler(DyListBox_DrawItem);
            BoldFont = new Font(this.Font, FontStyle.Bold);
        }

        void DyListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Owner drawing can be requested for an index outside the items; nothing is drawn
            // then.
            if (e.Index < 0 || e.Index >= this.Items.Count)
                return;
            Font f = this.Font;
            BoldItemEventArgs args = new BoldItemEventArgs(e.Index, false, this.ForeColor);
            if (IsBoldItem != null)
            {
                IsBoldItem.Invoke(this, args);
                if (args.Bold)
                    f = BoldFont;
            }
            if (e.State.HasFlag(DrawItemState.Selected))
                e.Graphics.FillRectangle(SumoSettings.CategoryViewerColors.Br_SelectedBack, e.Bounds);
            
            // The color goes into a shared brush, which keeps the last row's color after drawing.
            SumoSettings.CommonColors.Common_Brush.Color = args.Color;

            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.LineAlignment = StringAlignment.Center;

            // The text passes through LimitLength with the row width and an ellipsis, then is
            // drawn left-aligned and vertically centered.
            var str = Sumo.Support.Conversion.DConv.LimitLength(e.Graphics,
                f,
                this.Items[e.Index].ToString(),
                e.Bounds.Width,
                "…");
            e.Graphics.DrawString(
                str,
                f, SumoSettings.CommonColors.Common_Brush,
                e.Bounds,
                stringFormat);

        }
    }
}
