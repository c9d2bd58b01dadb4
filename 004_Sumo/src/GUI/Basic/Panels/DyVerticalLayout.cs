/*
 * Stacks each row's control down a vertical scroll area. UpdateLayout is the only place positions
 * are computed, so call it after changing Rows, paddings or the size. Each DyLayoutRow supplies a
 * control, an unscaled height and a left indent. Heights and indents are multiplied by
 * Constants.DPI.DPIScale. Rows with FromTop run downward from the top in list order. The others
 * are pinned against the bottom edge but never move above the running top position.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
    class DyVerticalLayout : DyScrollArea
    {
        // vertical layout 
        // rows are your rows

        // left padding
        // right padding

        public List<DyLayoutRow> Rows { get; private set; }

        // layout settings
        public int LayoutPaddingLeft { get; set; }
        public int LayoutPaddingRight { get; set; }
        public int LayoutPaddingBetween { get; set; }

        public DyVerticalLayout()
        {
            
            Rows = new List<DyLayoutRow>();
            LayoutPaddingBetween = 5;
            LayoutPaddingLeft = 5;
            LayoutPaddingRight = 5;

            this.SetAutoScrollMargin(0, 5);

            AutoVertical = true;
            AutoHorizontal = false;
        }

        /// <summary>
        /// Works in three passes. The first sets provisional widths that leave room for the
        /// scrollbar and totals the space the bottom rows need. The second sets Top, Left and
        /// Height. The third corrects the widths once the scrollbar's visibility is known.
        /// </summary>
        public void UpdateLayout()
        {
            this.SuspendLayout();

            // Subtracting the scroll value moves every row up by the scrolled distance.
            int top = -AutoVerticalVal + LayoutPaddingRight;

            //first thing - we set width of ALL controls
            int spc = LayoutPaddingBetween;
            // spc starts at one padding and grows by height plus padding for each visible
            // bottom-anchored row. With padding 5 and two rows 20 high at scale 1, spc is 55.
            foreach (DyLayoutRow r in Rows)
            {
                if (r.Control != null)
                {
                    r.Control.Dock = DockStyle.None;
                    r.Control.Width = this.ClientRectangle.Width - LayoutPaddingLeft - LayoutPaddingRight - VerticalScrollBar.Width -
                                      (int)(r.IndentFromLeft * Constants.DPI.DPIScale);
                }

                // if visible
                if (!r.FromTop && r.Control != null && r.Control.Visible)
                    spc += (int)(r.UnscaledHeight * Constants.DPI.DPIScale) + LayoutPaddingBetween;

            }

            foreach (DyLayoutRow r in Rows)
            {
                int heig = (int)(r.UnscaledHeight * Constants.DPI.DPIScale);
                // now we put them below
                if (r.Control != null)
                {
                    if (r.FromTop)
                    {
                        r.Control.Top = top;
                    }
                    else
                    {
                        // Continuing that example with Height 300: the first bottom row goes to
                        // 245 and spc drops to 30, then the second goes to 270. If the top rows
                        // already reach lower, the row goes at top instead, so the two groups
                        // never overlap.
                        int m = this.Height - spc;

                        r.Control.Top = m > top ? m : top; 
                        if (r.Control.Visible)
                            spc -= heig + LayoutPaddingBetween;
                    }

                    r.Control.Left = LayoutPaddingLeft + (int) (r.IndentFromLeft*Constants.DPI.DPIScale);
                    r.Control.Height = heig;
                }

                // Visible rows of both kinds advance top, so the scrollable extent covers every
                // visible row. Hidden rows take no space.
                if (r.Control != null && r.Control.Visible)
                    top += heig + LayoutPaddingBetween;
            }

            // Widths are recomputed after this call because the scrollbar may have appeared or
            // disappeared. Only a visible scrollbar is subtracted in the final pass.
            UpdateScrollbar();

            int w = this.ClientRectangle.Width - LayoutPaddingLeft - LayoutPaddingRight;

            if (VerticalScrollBar.Visible)
                w -= VerticalScrollBar.Width;

            foreach (DyLayoutRow r in Rows)
            {
                if (r.Control != null)
                    r.Control.Width = w - (int)(r.IndentFromLeft * Constants.DPI.DPIScale);
            }

            this.ResumeLayout();
            

        }
    }

    /// <summary>
    /// One entry of DyVerticalLayout. Control may be null, and then the row is skipped in every
    /// pass.
    /// </summary>
    class DyLayoutRow
    {
        public Control Control { get; set; }

        public int UnscaledHeight { get; set; }

        public bool FromTop { get; set; }

        // indentace
        public int IndentFromLeft { get; set; }

        /// <summary>
        /// Rows default to stacking from the top with no indent. unscaledHeight is multiplied by
        /// the DPI scale at layout time, not here.
        /// </summary>
        public DyLayoutRow(Control c, int unscaledHeight, bool fromtop = true, int indentFromLeft = 0)
        {
            UnscaledHeight = unscaledHeight;
            Control = c;
            FromTop = fromtop;
            IndentFromLeft = indentFromLeft;
        }
    }
}
