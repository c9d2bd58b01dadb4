/*
 * A breadcrumb bar for an ITreePosition. ApplyTreePosition walks from the given position up
 * through GetParent and creates a button for each level; every level except the given one also
 * gets a narrow ">" delimiter button tagged with that level. Clicking a level raises NodeSelected
 * for it. Clicking a delimiter hides it and opens the owner-drawn combo box in its place, listing
 * that level's children; choosing one raises NodeSelected for that child. _lastopened remembers
 * the delimiter whose children are listed, and the combo box handlers and the _eldd popup read the
 * child list from its tag.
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
    class ExplorerLikeTreePosition : UserControl
    {
        private IContainer components = null;
        private ComboBox cb_children;

        private List<Button> _topbuttons = new List<Button>();
        private Button _lastopened;
        /// <summary>
        /// Popup list. Its Selected event is routed to NodeSelected using the children of
        /// _lastopened's position.
        /// </summary>
        private ExplorerLikeDropDown _eldd = new ExplorerLikeDropDown();

        /// <summary>
        /// Width in pixels of each "&gt;" delimiter button; it is counted into the width of the
        /// level it precedes.
        /// </summary>
        const int delimit_width = 15;

        public Event<TreePosEventArgs> NodeSelected = new Event<TreePosEventArgs>(true);

        public ExplorerLikeTreePosition()
        {
            InitializeComponent();
            // Subscribes _eldd_Selected to the popup's Selected event.
            _eldd.Selected.RegisterPermanent(_eldd_Selected);
        }

        void _eldd_Selected(object sender, EventArgs e)
        {
            _eldd.Hide();
            // The popup's SelectedIndex indexes into the same child list that _lastopened's tag
            // returns.
            NodeSelected.Invoke(sender, new TreePosEventArgs((_lastopened.Tag as ITreePosition).GetChildren()[_eldd.SelectedIndex]));
        }

        private void ExplorerLikeTreePosition_Load(object sender, EventArgs e)
        {

        }

        int ExpectedButtonWidth(String text)
        {
            // Text width plus 10 pixels of padding.
            return TextRenderer.MeasureText(text, this.Font).Width + 10;
        }

        public void ApplyTreePosition(ITreePosition pos)
        {
            // Any open delimiter and popup are reset before the bar is rebuilt.
            _lastopened = null;
            _eldd.Hide();

            foreach (Button b in _topbuttons)
            {
                b.Dispose();
            }
            _topbuttons.Clear();
            
            ITreePosition p = pos;
            int totalWidth = 0;
            // Levels are collected from the given position outward to the root. _topbuttons ends
            // up as [given, delimiter, parent, delimiter, grandparent, ...].
            while (p != null)
            {
                String text = p.GetText();

                int width = ExpectedButtonWidth(text);
                if (p != pos)
                {
                    width += delimit_width;
                }

                // A single level may take at most half the bar. When it still fits, its text is
                // shortened to the longest prefix plus "..." that measures under the cut width.
                if (width > Width / 2)
                {
                    width = Width / 2;

                    if (totalWidth + width <= Width && text.Length > 0)
                    {
                        // 20 pixels are left for the button's own padding. For example, with a bar
                        // 300 wide a level measuring 200 is capped at 150, giving a cut width of
                        // 130, or 115 if it has a delimiter.
                        int cutwidth = width - 20;

                        if (p != pos)
                        {
                            cutwidth -= delimit_width;
                        }

                        String _mintext = "...";
                        String _mintext2 = _mintext;
                        int _lenmintext = TextRenderer.MeasureText(_mintext, this.Font).Width;
                        int _ii = 1;

                        // _mintext keeps the last candidate that measured under the cut width,
                        // while _mintext2 is the next, one character longer. If "..." alone is too
                        // wide, the text becomes just "...".
                        while (_lenmintext < cutwidth)
                        {
                            _mintext = _mintext2;
                            _mintext2 = text.Substring(0, _ii) + "...";
                            _lenmintext = TextRenderer.MeasureText(_mintext2, this.Font).Width;
                            _ii += 1;
                        }
                        
                        text = _mintext;
                    }
                }

                // When a level no longer fits, the walk stops and all higher ancestors are left
                // out.
                if (totalWidth + width > Width)
                {
                    p = null;
                }
                else
                {
                    Button b = new ExplorerLikeButton();
                    b.Text = text;

                    if (p != pos)
                    {
                        Button delimit = new ExplorerLikeButton();
                        delimit.Text = ">";
                        delimit.Width = delimit_width;
                        delimit.Height = Height;
                        delimit.Top = 0;
                        delimit.Tag = p;
                        delimit.Font = Font;
                        delimit.Click += delimitbutton_Click;

                        _topbuttons.Add(delimit);
                        // The delimiter's width is moved out of the level's width, so totalWidth
                        // still grows by the full width computed above.
                        totalWidth += delimit_width;
                        width -= delimit_width;
                    }

                    b.Width = width;
                    b.Height = Height;
                    b.Top = 0;
                    b.Tag = p;
                    b.Click += bt_Click;
                    b.Font = Font;

                    _topbuttons.Add(b);

                    p = p.GetParent();
                    totalWidth += width;
                }
            }

            // Buttons are placed right to left by counting totalWidth back down. The given
            // position ends up rightmost, with each ancestor to the left of its ">" delimiter, so
            // a delimiter opens the children of the level on its left.
            foreach (Button b in _topbuttons)
            {
                totalWidth -= b.Width;
                b.Left = totalWidth;
                Controls.Add(b);
                b.Show();
            }
        }

        void bt_Click(object sender, EventArgs e)
        {
            NodeSelected.Invoke(this, new TreePosEventArgs((sender as Button).Tag as ITreePosition));
        }

        void delimitbutton_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;

            // Any delimiter previously hidden under the combo box is shown again.
            if (_lastopened != null)
            {
                _lastopened.Show();
            }

            if (b == null)
            {
                return;
            }

            _lastopened = b;

            // The combo box is cleared and placed exactly over the clicked delimiter. Its
            // drop-down list gets its own wider width below.
            cb_children.Items.Clear();
            cb_children.Left = b.Left;
            cb_children.Top = b.Top;
            cb_children.Width = b.Width;
            cb_children.Height = b.Height;

            ITreePosition pos = b.Tag as ITreePosition;
            if (pos == null)
            {
                return;
            }

            foreach (ITreePosition p in pos.GetChildren())
            {
                cb_children.Items.Add(p);
            }

            cb_children.DropDownHeight = 300;
            // Wide enough for the longest child text.
            cb_children.DropDownWidth = CalculateCBWidth(pos.GetChildren());
            
            b.Hide();
            cb_children.Show();
            cb_children.DroppedDown = true;
            cb_children.Focus();
        }

        private int CalculateCBWidth(List<ITreePosition> lst)
        {
            int width = 0;
            int highest = 0;

            foreach (ITreePosition p in lst)
            {
                width = TextRenderer.MeasureText(p.GetText(), this.Font).Width;
                if (highest < width)
                {
                    highest = width;
                }
            }

            // Widest child text plus 30 pixels. For example, widths of 40, 90 and 60 give 120, and
            // an empty list gives 30.
            return highest + 30;
        }

        private void cb_children_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            ITreePosition pos = _lastopened.Tag as ITreePosition;
            if (pos == null)
            {
                return;
            }

            IList<ITreePosition> lst = pos.GetChildren();
            if (e.Index < 0 || e.Index >= lst.Count)
            {
                return;
            }

            // Variable owner-draw mode asks for each item's size: 18 pixels tall, and text width
            // plus 20 pixels wide for the icon column.
            e.ItemHeight = 18;
            e.ItemWidth = TextRenderer.MeasureText(lst[e.Index].GetText(), Font).Width + 20;
        }

        private void cb_children_DrawItem(object sender, DrawItemEventArgs e)
        {
            ITreePosition pos = _lastopened.Tag as ITreePosition;
            if (pos == null)
            {
                return;
            }

            IList<ITreePosition> lst = pos.GetChildren();
            if (e.Index < 0 || e.Index >= lst.Count)
            {
                return;
            }

            String text = lst[e.Index].GetText();
            SizeF size = e.Graphics.MeasureString(text, Font);

            e.DrawBackground();

            IImageWrapper image = lst[e.Index].GetImage();
            // Icon and text are centred on the row's midpoint, 9 pixels below its top (half of
            // 18), with the text starting at x 20 after the icon.
            image.DrawImage(e.Graphics, 0, e.Bounds.Top + 9 - image.Height / 2);
            e.Graphics.DrawString(text, Font, SumoSettings.CommonColors.Br_Black, 20, e.Bounds.Top + 9 - size.Height / 2);
        }
        
        private void cb_children_DropDownClosed(object sender, EventArgs e)
        {
            if (_lastopened != null)
            {
                // Closing the list restores the delimiter it was covering.
                _lastopened.Show();
            }
            cb_children.Hide();
        }

        private void cb_children_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the items can also fire this event with index -1, which this check skips.
            if (cb_children.SelectedIndex < 0)
            {
                return;
            }

            if (_lastopened == null)
            {
                return;
            }

            ITreePosition pos = _lastopened.Tag as ITreePosition;
            if (pos == null)
            {
                return;
            }

            IList<ITreePosition> lst = pos.GetChildren();
            if (cb_children.SelectedIndex < 0 || cb_children.SelectedIndex >= lst.Count)
            {
                return;
            }

            NodeSelected.Invoke(this, new TreePosEventArgs(lst[cb_children.SelectedIndex]));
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
            this.cb_children = new ComboBox();
            this.SuspendLayout();
            // 
            // cb_children
            // 
            this.cb_children.DrawMode = DrawMode.OwnerDrawVariable;
            this.cb_children.DropDownHeight = 100;
            this.cb_children.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cb_children.DropDownWidth = 100;
            this.cb_children.FlatStyle = FlatStyle.Flat;
            this.cb_children.FormattingEnabled = true;
            this.cb_children.ItemHeight = 18;
            this.cb_children.Location = new Point(46, 3);
            this.cb_children.Name = "cb_children";
            this.cb_children.Size = new Size(121, 24);
            this.cb_children.TabIndex = 0;
            this.cb_children.Visible = false;
            this.cb_children.DrawItem += new DrawItemEventHandler(this.cb_children_DrawItem);
            this.cb_children.MeasureItem += new MeasureItemEventHandler(this.cb_children_MeasureItem);
            this.cb_children.SelectedIndexChanged += new EventHandler(this.cb_children_SelectedIndexChanged);
            this.cb_children.DropDownClosed += new EventHandler(this.cb_children_DropDownClosed);
            // 
            // ExplorerLikeTreePosition
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.cb_children);
            this.Name = "ExplorerLikeTreePosition";
            this.Size = new Size(150, 30);
            this.Load += new EventHandler(this.ExplorerLikeTreePosition_Load);
            this.ResumeLayout(false);
        }
    }

    class TreePosEventArgs : EventArgs
    {
        public TreePosEventArgs(ITreePosition pos)
        {
            TreePosition = pos;
        }

        /// <summary>
        /// The position the user picked, either a level of the bar or a child from a drop-down.
        /// </summary>
        public ITreePosition TreePosition { get; private set; }
    }
}
