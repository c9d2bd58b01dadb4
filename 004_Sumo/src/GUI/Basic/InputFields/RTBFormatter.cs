/*
 * A toolbar of square buttons that formats the selection of an attached RichTextBox: alignment, a
 * font dialog, and bold, italic and underline toggles. It also adds file drag-and-drop and link
 * handling to that box. Attaching a box moves the event subscriptions and AllowDrop from the
 * previous box to the new one. A dropped file is copied into an Attachments folder under the
 * current project's data path, and a relative link to it is appended to the text. Clicking such a
 * link turns it into an absolute path and opens it with explorer.
 */
using Sumo.GUI.Main;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Web;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.InputFields
{
    public partial class RTBFormatter : UserControl
    {
        public RichTextBox RichTextBox 
        { 
            get => _rtb; 
            set
            {
                // Unhooks the previous box so it no longer handles drops or links, and so handlers
                // are not added to it twice if it is attached again.
                if(_rtb != null)
                {
                    _rtb.LinkClicked -= RichTextBox_LinkClicked;
                    _rtb.DragEnter -= _rtb_DragEnter;
                    _rtb.DragDrop -= _rtb_DragDrop;
                    _rtb.AllowDrop = false;
                }

                _rtb = value;
                // The new box is subscribed to at once, so the assigned value must not be null.
                _rtb.LinkClicked += RichTextBox_LinkClicked;
                _rtb.DragEnter += _rtb_DragEnter;
                _rtb.DragDrop += _rtb_DragDrop;
                _rtb.AllowDrop = true;
            }
        }

        private void _rtb_DragEnter(object sender, DragEventArgs e)
        {
            // "FileNameW" is the Windows clipboard format for a list of Unicode file names. Move
            // is allowed as soon as the list has one entry; otherwise Effect stays unset and the
            // drop is refused.
            if(e.Data.GetDataPresent("FileNameW"))
            {
                var files = e.Data.GetData("FileNameW") as string[];
                for(int i = 0; i < files.Length; i++)
                {
                    string file = files[i];
                    e.Effect = DragDropEffects.Move;
                    break;
                }
            }
        }

        private void _rtb_DragDrop(object sender, DragEventArgs e)
        {
            if(e.Data.GetDataPresent("FileNameW"))
            {
                var files = e.Data.GetData("FileNameW") as string[];
                string attachmentDir = Path.Combine(MainForm.CurrentProject.ProjectDataPath, "Attachments");
                foreach(var file in files)
                {
                    string fn = Path.GetFileName(file);
                    RichTextBox.AppendText(string.Format("(file:///Attachments/{0})\n", HttpUtility.UrlEncode(fn)));
                    // The folder is created on first use. After that the existence check simply
                    // passes.
                    if(!SumoFileHandler.DirectoryExists(attachmentDir))
                    {
                        Directory.CreateDirectory(attachmentDir);
                    }

                    // The overwrite flag is set, so dropping a second file with the same name
                    // replaces the earlier copy, while both links stay in the text.
                    SumoFileHandler.Copy(file, Path.Combine(attachmentDir, fn), true);
                }
                _rtb.Focus();
            }
        }

        void RichTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            string link = e.LinkText;
            // Only links that use the relative attachment prefix are rewritten; any other link is
            // passed on unchanged.
            if(link.StartsWith("file:///Attachments/"))
            {
                link = link.Replace("file:///Attachments/", string.Format("file:///{0}/Attachments/", Sumo.GUI.Main.MainForm.CurrentProject.ProjectDataPath));
            }

            // The link is decoded after rewriting, which turns "+" and %xx sequences back into the
            // real file name before explorer gets it.
            Process.Start("explorer.exe", HttpUtility.UrlDecode(link));
        }

        public RTBFormatter()
        {
            // The designer leaves every Icon null, so the icons are assigned here, after
            // InitializeComponent.
            this.InitializeComponent();
            bt_alignLeft.Icon = ImageCache.AlignLeft;
            bt_alignCenter.Icon = ImageCache.AlignCenter;
            bt_alignRight.Icon = ImageCache.AlignRight;
            bt_font.Icon = ImageCache.SelectFont;
            bt_bold.Icon = ImageCache.BoldFont;
            bt_italic.Icon = ImageCache.ItalicFont;
            bt_underlined.Icon = ImageCache.UnderlinedFont;
        }

        private RichTextBox _rtb;

        private void RTBFormatter_Resize(object sender, EventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: RTB formatter");
            // Layout is skipped only when both width and height are non-positive.
            if(Width <= 0 && Height <= 0)
            {
                return;
            }

            int offset = 0;
            // Buttons are placed in Controls order, which is the Add order in InitializeComponent:
            // bold, italic, underline, font, then left, center and right alignment. At height 30
            // each button is 30x30, at x = 0, 30, ..., 180, overriding the designer positions.
            foreach(Control ctl in Controls)
            {
                ctl.Width = ctl.Height = Height;
                ctl.Top = 0;
                ctl.Left = offset;
                offset += Height;
            }
        }

        private void RTBFormatter_Load(object sender, EventArgs e)
        {
            // Running the resize layout on Load places the buttons correctly before any real
            // resize happens.
            RTBFormatter_Resize(sender, e);
        }

        private void bt_alignLeft_Click(object sender, EventArgs e)
        {
            // The alignment buttons do nothing until a box has been attached.
            if (RichTextBox == null)
            {
                return;
            }

            RichTextBox.SelectionAlignment = HorizontalAlignment.Left;
            RichTextBox.Focus();
        }

        private void bt_alignCenter_Click(object sender, EventArgs e)
        {
            if (RichTextBox == null)
            {
                return;
            }

            RichTextBox.SelectionAlignment = HorizontalAlignment.Center;
            RichTextBox.Focus();
        }

        private void bt_alignRight_Click(object sender, EventArgs e)
        {
            if (RichTextBox == null)
            {
                return;
            }

            RichTextBox.SelectionAlignment = HorizontalAlignment.Right;
            RichTextBox.Focus();
        }

        private void bt_font_MouseClick(object sender, MouseEventArgs e)
        {
            FontDialog fd = new FontDialog();
            // The dialog opens with the selection's current font. Cancel leaves the font
            // unchanged, but focus returns to the box either way.
            fd.Font = RichTextBox.SelectionFont;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                RichTextBox.SelectionFont = fd.Font;
            }

            RichTextBox.Focus();
        }

        private void bt_bold_Click(object sender, EventArgs e)
        {
            // RichTextBox returns a null SelectionFont when the selection mixes fonts, so the
            // toggle is skipped in that case.
            if (RichTextBox.SelectionFont == null)
            {
                return;
            }

            // XOR flips only the bold bit and keeps the other styles. For example, Bold|Italic
            // becomes Italic, and Italic becomes Bold|Italic.
            var nfs = RichTextBox.SelectionFont.Style ^ FontStyle.Bold;
            RichTextBox.SelectionFont = new Font(RichTextBox.SelectionFont, nfs);
            RichTextBox.Focus();
        }

        private void bt_italic_Click(object sender, EventArgs e)
        {
            if (RichTextBox.SelectionFont == null)
            {
                return;
            }

            // Same toggle as bold, flipping only the italic bit.
            var nfs = RichTextBox.SelectionFont.Style ^ FontStyle.Italic;
            RichTextBox.SelectionFont = new Font(RichTextBox.SelectionFont, nfs);
            RichTextBox.Focus();
        }

        private void bt_underlined_Click(object sender, EventArgs e)
        {
            if (RichTextBox.SelectionFont == null)
            {
                return;
            }

            // Same toggle as bold, flipping only the underline bit.
            var nfs = RichTextBox.SelectionFont.Style ^ FontStyle.Underline;
            RichTextBox.SelectionFont = new Font(RichTextBox.SelectionFont, nfs);
            RichTextBox.Focus();
        }
    }
}
