/*
 * A borderless topmost form that works as a popup list. Add creates an ExplorerLikeButton for each
 * entry, stacks it in the scrolling panel and stores its image, text and position in a
 * DropDownInfo tag, from which each button paints its own icon and text. Clicking an entry copies
 * that position to SelectedIndex and raises Selected. ShowDropDown places the form, shows it
 * without activating it and sizes its height to the entries, capped at MaxHeight. Clear disposes
 * the entries and shrinks the width so the list can be refilled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Buttons
{
    class ExplorerLikeDropDown : Form
    {
        private IContainer components = null;
        private Panel pn;

        /// <summary>
        /// Entries in insertion order; a button's DropDownInfo.Index equals its position in this
        /// list.
        /// </summary>
        private List<Button> _buttons = new List<Button>();

        public int SelectedIndex { get; set; }
        public int ItemHeight { get; set; }
        public int MaxHeight { get; set; }
        public Event Selected = new Event(true);

        public ExplorerLikeDropDown()
        {
            InitializeComponent();

            ItemHeight = 23;
            MaxHeight = 200;

            BackColor = SumoSettings.CommonColors.Col_Back;
        }

        public void Clear()
        {
            foreach (Button b in _buttons)
            {
                b.Dispose();
            }
            _buttons.Clear();

            // The width is reset to a small value so that the following Add calls grow it to the
            // widest entry.
            Width = 20;
        }

        public void Add(IImageWrapper image, string str)
        {
            Button b = new ExplorerLikeButton();
            int width = ExpectedButtonWidth(str);
            // The form only grows, so its width ends up fitting the widest entry added since the
            // last Clear.
            if (width > Width)
            {
                Width = width;
            }

            pn.Controls.Add(b);
            // Docking to the top and then bringing the button to the front makes it dock after the
            // earlier ones, so it appears below them.
            b.Dock = DockStyle.Top;
            b.BringToFront();
            b.BackColor = System.Drawing.SystemColors.Control;
            b.Height = ItemHeight;

            DropDownInfo info = new DropDownInfo();

            b.Paint += b_Paint;
            b.Click += b_Click;

            info.Image = image;
            info.Text = str;
            // The count is read before the button is appended, so indexes are zero-based and in
            // order.
            info.Index = _buttons.Count;
            b.Tag = info;

            _buttons.Add(b);
        }

        void b_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;
            if (b == null)
            {
                return;
            }

            DropDownInfo info = b.Tag as DropDownInfo;
            if (info == null)
            {
                return;
            }

            SelectedIndex = info.Index;
            Selected.Invoke(this, EventArgs.Empty);
        }

        void b_Paint(object sender, PaintEventArgs e)
        {
            Button b = sender as Button;
            if (b == null)
            {
                return;
            }

            DropDownInfo info = b.Tag as DropDownInfo;
            if (info == null)
            {
                return;
            }

            SizeF size = e.Graphics.MeasureString(info.Text, Font);
            if (info.Image != null)
            {
                // The icon sits at x 5, centred vertically in the row.
                info.Image.DrawImage(e.Graphics, 5, (b.Height - info.Image.Height) / 2);
            }
            // The text starts after a square icon column ItemHeight wide plus 6 pixels: at the
            // default 23 that is x 29.
            e.Graphics.DrawString(info.Text, Font, SumoSettings.CommonColors.Br_Black, ItemHeight + 6, (b.Height-size.Height) / 2);
        }

        int ExpectedButtonWidth(String text)
        {
            // Text width plus 10 pixels of padding plus the icon column. For example, text 80
            // pixels wide gives 113.
            return TextRenderer.MeasureText(text, this.Font).Width + 10 + ItemHeight;
        }

        public void ShowDropDown(Point place)
        {
            Location = place;

            // Shown before the height is set, so the height is applied to the visible popup.
            NativeMethods.ShowInactiveTopmost(this);

            int totalHeight = _buttons.Count * ItemHeight;
            // For example, 12 entries at 23 pixels make 276, capped to 200, and the panel's
            // AutoScroll lets the rest be scrolled into view.
            Height = Math.Min(totalHeight, MaxHeight);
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
            this.pn = new Panel();
            this.SuspendLayout();
            // 
            // pn
            // 
            this.pn.AutoScroll = true;
            this.pn.BackColor = SumoSettings.CommonColors.Col_Back;
            this.pn.Dock = DockStyle.Fill;
            this.pn.Location = new Point(0, 0);
            this.pn.Name = "pn";
            this.pn.Size = new Size(145, 124);
            this.pn.TabIndex = 0;
            // 
            // ExplorerLikeDropDown
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(145, 124);
            this.Controls.Add(this.pn);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ExplorerLikeDropDown";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "ExplorerLikeDropDown";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }

    class DropDownInfo
    {
        public String Text { get; set; }
        public IImageWrapper Image { get; set; }
        public int Index { get; set; }
    }
}
