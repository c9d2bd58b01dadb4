/*
 * Shows one entry of a string array for editing, using two text boxes that trade roles. ShowTexts
 * writes the chosen entry into the hidden box and flips _switched so that box becomes current. It
 * then places the current box at the left edge across the full width and parks the other box just
 * past the right edge. Entries that begin with GrayedTextPrefix are shown in gray without the
 * prefix, as placeholder text that the first click or key press in that box clears. Edits in the
 * current box are written straight back into the array, so Texts holds what the user typed.
 */
using System;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Basic.InputFields
{
    internal class RollingTextBox : UserControl
    {
        private const int _speed = 20;
        /// <summary>
        /// Marks an entry as placeholder text: SetOTBText strips it for display and GetText returns
        /// "" for such entries.
        /// </summary>
        public const string GrayedTextPrefix = "%¨!";

        private string[] _texts;
        private int _curr;
        private bool _switched;

        private System.ComponentModel.IContainer components = null;
        private TextBox tb1;
        private TextBox tb2;

        /// <summary>
        /// Which box is current depends only on _switched, and OtherTextBox is always the other
        /// one.
        /// </summary>
        private TextBox CurrTextBox
        {
            get
            {
                return _switched ? tb2 : tb1;
            }
        }


        private TextBox OtherTextBox
        {
            get
            {
                return _switched ? tb1 : tb2;
            }
        }

        public int Current
        {
            get
            {
                return _curr;
            }
            set
            {
                _curr = value;
            }
        }

        /// <summary>
        /// Returns the array handed to ShowTexts, not a copy, and tb_TextChanged writes edits into
        /// that same array.
        /// </summary>
        public string[] Texts
        {
            get
            {
                return _texts;
            }
        }

        /// <summary>
        /// i must be a valid index into Texts; entries that still carry the placeholder prefix come
        /// back as "", so callers get only typed text.
        /// </summary>
        public string GetText(int i)
        {
            if (Texts[i].StartsWith(GrayedTextPrefix))
            {
                return "";
            }
            return Texts[i];
        }

        /// <summary>
        /// One empty menu shared by both boxes takes the place of the text box's built-in edit
        /// menu.
        /// </summary>
        private readonly ContextMenu _context = new ContextMenu();
        public Event<KeyPressEventArgs> TBKeyPress = new Event<KeyPressEventArgs>(true);

        /// <summary>
        /// Konstruktor
        /// </summary>
        public RollingTextBox()
            : base()
        {
            InitializeComponent();

            // Ustawic kolory
            this.tb1.BackColor = SumoSettings.CommonColors.Col_Back;
            this.tb2.BackColor = SumoSettings.CommonColors.Col_Back;

            this.tb1.ContextMenu = _context;
            this.tb2.ContextMenu = _context;
        }

        private void RollingTextBox_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// pokazac boksy
        /// </summary>
        public void ShowTexts(int current, params string[] args)
        {
            _texts = args;
            _curr = current;
            this.Height = tb1.Height;
            this.tb1.Top = 0;
            this.tb2.Top = 0;

            // The text goes into the other box before _switched flips, so the TextChanged it
            // raises comes from a box that is not yet current and does not overwrite
            // _texts[_curr].
            SetOTBText(_texts[_curr]);
            _switched = !_switched;
            SetCTBPos();
            this.Visible = true;
            this.CurrTextBox.Select();
            this.CurrTextBox.SelectionStart = 0;
            // With placeholder text the caret sits at the start and nothing is selected; real text
            // is selected whole, so typing replaces it.
            this.CurrTextBox.SelectionLength = CurrTextBox.ForeColor == SumoSettings.CommonColors.Col_GrayTextbox ? 0 : CurrTextBox.Text.Length;
        }

        private void SetCTBPos()
        {
            CurrTextBox.Left = 0;
            CurrTextBox.Width = this.Width;
            // Parks the idle box 10 pixels past the right edge, out of view; for example, Width
            // 200 gives Left 210.
            OtherTextBox.Left = this.Width + 10;
            this.Refresh();
        }

        private void SetOTBSize(int num)
        {
            int width = this.Width - 40;
            if (num == 0)
            {
                width += _speed;
            }
            if (num >= _texts.Length)
            {
                width += _speed;
            }
            OtherTextBox.Width = width;
        }

        private void SetOTBText(string text)
        {
            if (!string.IsNullOrEmpty(text) && text.StartsWith(GrayedTextPrefix))
            {
                OtherTextBox.Text = text.Substring(GrayedTextPrefix.Length);
                OtherTextBox.ForeColor = SumoSettings.CommonColors.Col_GrayTextbox;
            }
            else
            {
                OtherTextBox.Text = text;
                OtherTextBox.ForeColor = SumoSettings.CommonColors.Col_Black;
            }
        }

        /// <summary>
        /// In the current box, clearing the placeholder sets Text to "", which raises TextChanged
        /// and stores "" in _texts[_curr] before TBKeyPress subscribers see the key.
        /// </summary>
        private void tb_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.ForeColor == SumoSettings.CommonColors.Col_GrayTextbox)
            {
                tb.Text = "";
                tb.ForeColor = SumoSettings.CommonColors.Col_Black;
            }
            TBKeyPress.Invoke(sender, e);
        }

        private void tb_Click(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.ForeColor == SumoSettings.CommonColors.Col_GrayTextbox)
            {
                tb.Text = "";
                tb.ForeColor = SumoSettings.CommonColors.Col_Black;
            }
        }

        /// <summary>
        /// Only the current box writes back, at index _curr; text that SetOTBText puts into the
        /// parked box is ignored here.
        /// </summary>
        private void tb_TextChanged(object sender, EventArgs e)
        {
            if (sender == CurrTextBox)
            {
                _texts[_curr] = CurrTextBox.Text;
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

        /// <summary>
        /// Both boxes share the same Click, TextChanged and KeyPress handlers, so every handler
        /// works from sender.
        /// </summary>
        private void InitializeComponent()
        {
            this.tb1 = new System.Windows.Forms.TextBox();
            this.tb2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tb1
            // 
            this.tb1.Location = new System.Drawing.Point(17, 0);
            this.tb1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tb1.Name = "tb1";
            this.tb1.Size = new System.Drawing.Size(132, 22);
            this.tb1.TabIndex = 0;
            this.tb1.Click += new System.EventHandler(this.tb_Click);
            this.tb1.TextChanged += new System.EventHandler(this.tb_TextChanged);
            this.tb1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_KeyPress);
            // 
            // tb2
            // 
            this.tb2.Location = new System.Drawing.Point(99, 0);
            this.tb2.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tb2.Name = "tb2";
            this.tb2.Size = new System.Drawing.Size(132, 22);
            this.tb2.TabIndex = 1;
            this.tb2.Click += new System.EventHandler(this.tb_Click);
            this.tb2.TextChanged += new System.EventHandler(this.tb_TextChanged);
            this.tb2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_KeyPress);
            // 
            // RollingTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tb2);
            this.Controls.Add(this.tb1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "RollingTextBox";
            this.Size = new System.Drawing.Size(200, 25);
            this.Load += new System.EventHandler(this.RollingTextBox_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
