using Sumo.GUI.Basic;
using Sumo.GUI.Basic.InputFields;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using System;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows.Forms;


namespace Sumo.GUI.Main {
    internal partial class NoteForm : Form {
        /// <summary>
        /// Stays false until NoteForm_Load runs. Until then reads and writes use _storedText
        /// instead of the rich text box.
        /// </summary>
        private bool _loaded = false;
        private bool _loadingRtf = false;
        private string _storedText = "";

        private Lock _lock = new Lock();

        public Event<bool> FocusChanged = new Event<bool>(true);

        public NoteForm() {
            InitializeComponent();

            this.Icon = ImageCache.Icon;

            this.rtb.SetRichness(true);

            InitEvents();
        }
        public NoteForm(bool richmode) {
            InitializeComponent();

            this.Icon = ImageCache.Icon;

            this.rtb.SetRichness(richmode);

            // Plain mode also hides the formatting bar.
            if (richmode == false)
                this.rf_formatter.Hide();

            InitEvents();
        }

        private void InitEvents() {
            this.rtb.GotFocus += this.OnGotFocus;
            this.rtb.LostFocus += this.OnLostFocus;
        }
        private void OnGotFocus(object sender, EventArgs e) { this.FocusChanged.Invoke(sender, true); }
        private void OnLostFocus(object sender, EventArgs e) { this.FocusChanged.Invoke(sender, false); }

        /// <summary>
        /// Gets the noteform's rtb's <see cref="RichTextBox.Text"/> value.
        /// </summary>
        public string GetText() {
            // Moves to the UI thread first, so the lock is taken there and the box is read on its
            // own thread.
            if(this.InvokeRequired) {
                string str = "";
                this.Invoke((MethodInvoker) (() => {
                    str = GetText();
                }));
                return str;
            }

            return this._lock.Protect(() => 
                this._loaded ? this.rtb.Text : this._storedText
            );
        }

        /// <summary>
        /// Gets the noteform's rtb's <see cref="RichTextBox.Rtf"/> value.
        /// </summary>
        public string GetRtf() { 
            // Before Load this returns the buffered string as given, which is plain text if
            // SetText was called with rtf false.
            return this._lock.Protect(
                () => this._loaded ? this.rtb.Rtf : this._storedText
            ); 
        }

        /// <summary>
        /// Sets the noteforms rtb's text to the given string. If the rich text box has not
        /// yet been loaded, stores the value temporarily for later loading.
        /// </summary>
        /// <param name="text">Value to set the rtb's text to.</param>
        /// <param name="rtf">Whether or not to treat the text as plain text of rich text
        /// format.</param>
        public void SetText(string text, bool rtf) {
            // Moves to the UI thread first, so the lock is never held while waiting on it.
            if(this.InvokeRequired) {
                this.Invoke((MethodInvoker) (() => {
                    SetText(text, rtf);
                }));
                return;
            }

            this._lock.Protect(() => {
                this._loadingRtf = rtf;

                // Before Load the text is only buffered. NoteForm_Load later applies it using the
                // _loadingRtf value recorded above.
                if(this._loaded == false) {
                    this._storedText = text;
                    return;
                }

                if(this.InvokeRequired) {
                    this.Invoke((MethodInvoker) (() => {
                        Do_SetText(text, rtf);
                    }));
                    return;
                }
                
                this.Do_SetText(text, rtf);
            });
        }
        private void Do_SetText(string text, bool rtf) {
            if(rtf)
                this.rtb.Rtf = text;
            else
                this.rtb.Text = text;
        }

        /// <summary>
        /// Saves the text in the NoteForm to the given file. 
        /// </summary>
        public void SaveNote(BasicProject project, string filename, bool rtf) {
            try {
                string path = Path.Combine(project.ProjectDataPath, filename);

                // SaveFile uses the control, so it runs on the UI thread. The plain branch gets
                // there through GetText.
                if(rtf && this._loaded) {
                    if(this.InvokeRequired)
                        this.Invoke((MethodInvoker) (() => {
                            this.rtb.SaveFile(path);
                        }));
                    else 
                        this.rtb.SaveFile(path);
                }

                else {
                    using(var sw = new StreamWriter(path)) {
                        sw.Write(this.GetText());
                    }
                }

            } catch (Exception ex) {
                SumoLogger.LogException(ex);

                // Puts the note on the clipboard so the user's text is kept when the file cannot
                // be written.
                ClipboardWrapper.SetText(this.GetText());

                SumoMessageBox.Show(
                    LanguageSupport.Instance().Translate("@ERROR_NOTES_UNABLETOSAVENOTES"),
                    LanguageSupport.Instance().Translate("ERROR_GUI_TITLE"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Attempts to load the notes from the given file. If loading fails on any grounds,
        /// makes a note in the project's <see cref="BasicProject.ErrorManager"/>.
        /// </summary>
        /// <returns>Always <see langword="false"/>.</returns>
        public bool LoadNote(BasicProject project, string filename, bool rtf) {
            try {
                string path = Path.Combine(project.ProjectDataPath, filename);

                // A missing file is not an error: the text stays as it is and no warning is added.
                if(SumoFileHandler.Exists(path)) {
                    using(StreamReader sr = new StreamReader(path)) {
                        this.SetText(sr.ReadToEnd(), rtf);
                    }
                }

            } catch(Exception ex) { 
                SumoLogger.LogException(ex);

                project.ErrorManager.AddError(
                    BasicErrorTypes.Warning,
                    LanguageSupport.Instance().Translate("@PROJECTISSUE_UNABLETOLOADNOTES"),
                    LanguageSupport.Instance().Translate("@PROJECTISSUE_UNABLETOLOADNOTES_SUGGESTION"),
                    0
                );
            }

            return false;
        }

        private void NoteForm_FormClosing(object sender, FormClosingEventArgs e) {
            // Cancelling a close by the user and hiding keeps this instance and its text alive so it
            // can be shown again. Load fires only before the first show, so the buffered text is never
            // applied twice.
            if (e.CloseReason != CloseReason.UserClosing) {
                return;
            }
            e.Cancel = true;
            this.Hide();
        }

        private void NoteForm_Load(object sender, EventArgs e) {
            // Applying the buffer and setting _loaded happen under one lock, so a SetText cannot
            // land between them and be lost.
            this._lock.Protect(() => {
                this.Do_SetText(this._storedText, this._loadingRtf);
                this._loaded = true;
            });
        }
    }
}
