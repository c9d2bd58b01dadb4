using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.ToolTips
{
    /// <summary>
    /// One shared tooltip window for the custom-drawn controls. Callers pass the hover area
    /// (left, top, right, bottom) and the mouse position (x, y) in their own client coordinates;
    /// the area is placed on the screen relative to the cursor, and the tooltip hides itself
    /// once the cursor leaves it.
    /// </summary>
    internal static class ToolTipWindow
    {
        private static TipForm _form;
        private static Timer _timer;
        private static Rectangle _area;

        /// <summary>
        /// When set, the tooltip also shows the screen rectangle it is bound to.
        /// </summary>
        public static bool debugArea { get; set; }

        public static bool IsVisible
        {
            get { return _form != null && !_form.IsDisposed && _form.Visible; }
        }

        public static void ShowToolTip(string title, string text, int left, int top, int right, int bottom, int x, int y)
        {
            // Text is set before position, because positioning depends on the size that the text
            // produces.
            EnsureForm();
            UpdateToolTip(title, text);
            UpdateToolTipPosition(left, top, right, bottom, x, y);
            if (!_form.Visible)
                _form.Show();
            _form.BringToFront();
            _timer.Start();
        }

        public static void UpdateToolTip(string title, string text)
        {
            EnsureForm();
            _form.Title = title ?? "";
            _form.Text2 = text ?? "";
            _form.Relayout();
        }

        public static void UpdateToolTipPosition(int left, int top, int right, int bottom, int x, int y)
        {
            EnsureForm();
            Point cursor = Cursor.Position;
            // Converts the hover area from the caller's client coordinates to screen coordinates,
            // using the cursor as the shared reference point. Example: cursor at (500,300), mouse
            // at (40,20) and area (30,10)-(90,30) give the screen rectangle at (490,290), 60 by
            // 20.
            _area = new Rectangle(cursor.X - x + left, cursor.Y - y + top, right - left, bottom - top);
            _form.AreaText = debugArea ? _area.ToString() : "";
            // Sizes the form before placing it, because the flip tests below use the new Width and
            // Height.
            _form.Relayout();
            // The window opens below and right of the cursor, and flips to stay on the screen.
            Rectangle screen = Screen.FromPoint(cursor).WorkingArea;
            int wx = cursor.X + 12;
            int wy = cursor.Y + 18;
            if (wx + _form.Width > screen.Right)
                wx = Math.Max(screen.Left, cursor.X - _form.Width - 4);
            if (wy + _form.Height > screen.Bottom)
                wy = Math.Max(screen.Top, cursor.Y - _form.Height - 4);
            _form.Location = new Point(wx, wy);
        }

        public static void HideToolTip()
        {
            if (_timer != null)
                _timer.Stop();
            if (_form != null && !_form.IsDisposed)
                _form.Hide();
        }

        private static void EnsureForm()
        {
            // The form and its timer are rebuilt only after the form has been disposed; otherwise
            // the existing ones are reused.
            if (_form != null && !_form.IsDisposed)
                return;
            _form = new TipForm();
            _timer = new Timer();
            _timer.Interval = 100;
            _timer.Tick += (s, e) =>
            {
                // Polls every 100 ms. The tooltip hides as soon as the cursor is outside the bound
                // area. An empty area (right <= left or bottom <= top) contains no point, so the
                // tooltip hides on the first tick.
                if (!_area.Contains(Cursor.Position))
                    HideToolTip();
            };
        }

        private class TipForm : Form
        {
            public string Title = "";
            public string Text2 = "";
            public string AreaText = "";
            private readonly Font _bold;

            public TipForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
                BackColor = SystemColors.Info;
                ForeColor = SystemColors.InfoText;
                Font = SystemFonts.DefaultFont;
                _bold = new Font(Font, FontStyle.Bold);
                DoubleBuffered = true;
            }

            /// <summary>
            /// Showing the tooltip does not take focus from the control under the cursor.
            /// </summary>
            protected override bool ShowWithoutActivation
            {
                get { return true; }
            }

            public void Relayout()
            {
                using (Graphics gr = CreateGraphics())
                {
                    SizeF s = Measure(gr);
                    // The extra 10 and 8 pixels leave a margin around the text and the frame,
                    // matching the draw offsets of 5 and 4 in OnPaint.
                    Size = new Size((int)Math.Ceiling(s.Width) + 10, (int)Math.Ceiling(s.Height) + 8);
                }
                Invalidate();
            }

            private SizeF Measure(Graphics gr)
            {
                float w = 0, h = 0;
                foreach (var line in Lines())
                {
                    SizeF s = gr.MeasureString(line.Item1, line.Item2 ? _bold : Font);
                    w = Math.Max(w, s.Width);
                    h += s.Height;
                }
                return new SizeF(w, h);
            }

            private System.Collections.Generic.IEnumerable<Tuple<string, bool>> Lines()
            {
                if (!string.IsNullOrEmpty(Title))
                    yield return Tuple.Create(Title, true);
                if (!string.IsNullOrEmpty(Text2))
                    foreach (var l in Text2.Split('\n'))
                        yield return Tuple.Create(l.TrimEnd('\r'), false);
                if (!string.IsNullOrEmpty(AreaText))
                    yield return Tuple.Create(AreaText, false);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                float y = 4;
                using (Brush br = new SolidBrush(ForeColor))
                {
                    foreach (var line in Lines())
                    {
                        Font f = line.Item2 ? _bold : Font;
                        e.Graphics.DrawString(line.Item1, f, br, 5, y);
                        // Advances by the same measured heights as Measure, so the drawn lines
                        // fill exactly the size that Relayout set.
                        y += e.Graphics.MeasureString(line.Item1, f).Height;
                    }
                }
                e.Graphics.DrawRectangle(SystemPens.WindowFrame, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
