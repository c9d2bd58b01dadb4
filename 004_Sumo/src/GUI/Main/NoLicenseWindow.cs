/*
 * Shows the no-license dialog and applies license files through the core engine. A single hidden
 * window is created on first use and reused: CheckLicense validates a known file silently, and
 * Show opens the window as a modal dialog and returns whatever _result holds when it closes. Each
 * button path ends in ApplyLicense, which asks the core to validate a file, maps the license kind
 * to _result and closes the dialog. The window is only ever hidden, never closed, so its controls
 * and translation bindings survive between calls.
 */
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Sumo.GUI.Main
{
    internal partial class NoLicenseWindow : Form
    {
        /// <summary>
        /// Shared window, created lazily by CheckInstance and kept for the life of the process.
        /// </summary>
        static NoLicenseWindow _instance;
        /// <summary>
        /// Outcome handed back by CheckLicense and Show; both reset it to Close before doing
        /// anything, so leaving without a valid license reports Close.
        /// </summary>
        LicenseResult _result;
        SumoCore _core;
        /// <summary>
        /// Set by Show: when true, the demo button continues with a Demo result instead of loading
        /// the bundled demo license.
        /// </summary>
        bool _cont;
        /// <summary>
        /// Registry key prefix where a valid license path is stored; when it is empty, nothing is
        /// written to the registry.
        /// </summary>
        private string _registryprefix="";

        public NoLicenseWindow()
        {
            InitializeComponent();
        }

        private void pb_Paint(object sender, PaintEventArgs e)
        {
            // Draws the standard warning icon into the picture box, since the box has no image of
            // its own.
            e.Graphics.DrawIcon(SystemIcons.Exclamation, 0, 0);
        }

        /// <summary>
        /// Builds the shared window on first call and binds its fixed captions to translation keys
        /// once. The demo button is left out because its caption depends on the mode passed to
        /// Show.
        /// </summary>
        static void CheckInstance()
        {
            if (_instance is null)
            {
                _instance = new NoLicenseWindow();
                LanguageSupport lang = LanguageSupport.Instance();
                lang.AddControl(_instance.bt_apply, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_APPLY");
                lang.AddControl(_instance.bt_licensefile, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_FILE");
                lang.AddControl(_instance.bt_close, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_CLOSE");
                lang.AddControl(_instance.bt_obtain, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_OBTAIN");
                lang.AddControl(_instance.bt_copy, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_COPY");
                lang.AddControl(_instance.lb_copyandsend, LanguageSupport.ControlText, "@TR_LICENSE_MICTOZENLANIA");
                lang.AddControl(_instance.bt_network, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_NETWORK");
                lang.AddControl(_instance.bt_dongle, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_DONGLE");
                lang.AddControl(_instance.bt_updatedongle, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_UPDATEDONGLE");
                lang.AddControl(_instance.bt_connect, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_CONNECT");
                lang.AddControl(_instance.bt_showmic, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_SHOWMIC");
            }
        }

        /// <summary>
        /// Validates a license file without showing the window or any message box (orelse is
        /// false). The result is Close unless the file is valid and its kind is Demo, RunTime or
        /// Normal.
        /// </summary>
        public static LicenseResult CheckLicense(SumoCore core, string registryprefix, string licensefilepath)
        {
            CheckInstance();
            _instance._core = core;
            _instance._registryprefix = registryprefix;
            _instance._result = LicenseResult.Close;
            _instance.ApplyLicense(licensefilepath, false);
            return _instance._result;
        }

        /// <summary>
        /// Resets the window for this call: translated title and text, MIC hidden behind its
        /// button, user name prefilled. It then blocks in ShowDialog. The caller gets _result, not
        /// the dialog result, so every exit path reports through _result.
        /// </summary>
        public static LicenseResult Show(string text, string mic, SumoCore core, string registryprefix, bool cont = false)
        {
            CheckInstance();
            // The same button switches caption between continue and demo, matching the two
            // branches in bt_demo_Click.
            LanguageSupport.Instance().AddControl(_instance.bt_demo, LanguageSupport.ControlText, cont ? "@TR_LICENSE_BUTTON_CONT" : "@TR_LICENSE_BUTTON_DEMO");
            _instance._registryprefix = registryprefix;
            _instance.Text = LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE");
            _instance.lb_text.Text = LanguageSupport.Instance().Translate(text);
            _instance.tb_mic.Text = mic;
            _instance.tb_mic.Hide();
            _instance.bt_showmic.Show();
            _instance.tb_name.Text = Environment.UserName;
            _instance._result = LicenseResult.Close;
            _instance._core = core;
            _instance._cont = cont;
            _instance.ShowDialog();
            return _instance._result;
        }

        private void NoLicenseWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close and hiding instead ends the modal loop but keeps the instance
            // usable for later Show calls.
            this.Hide();
            e.Cancel = true;
            DialogResult = DialogResult.Cancel;
        }

        private void bt_close_Click(object sender, EventArgs e)
        {
            _result = LicenseResult.Close;
            DialogResult = DialogResult.Cancel;
        }

        private void bt_demo_Click(object sender, EventArgs e)
        {
            // In continue mode the demo is accepted as is. Otherwise the bundled demo license in
            // the install folder must validate, and the dialog closes here only when that license
            // really is of the Demo kind.
            if (_cont)
            {
                _result = LicenseResult.Demo;
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                _result = LicenseResult.Close;
                ApplyLicense(Path.Combine(GlobalSumo.Settings.ProgramSettings.InstallPath, "demo.dynlic"));
                if (_result == LicenseResult.Demo)
                    DialogResult = DialogResult.Cancel;
            }
        }

        private void bt_licensefile_Click(object sender, EventArgs e)
        {
            ofd_license.Title = LanguageSupport.Instance().Translate("@TR_LICENSE_APPLYTITLE");
            if(ofd_license.ShowDialog()==DialogResult.OK)
            {
                ApplyLicense(ofd_license.FileName);
            }
        }

        private void bt_copy_Click(object sender, EventArgs e)
        {
            ClipboardWrapper.SetText(tb_mic.Text);
        }

        private void NoLicenseWindow_Shown(object sender, EventArgs e)
        {
            pn_mic.Hide();
            pn_network.Hide();
            pn_apply.Hide();
            // Height minus client height is the size of the title bar and borders. Adding it to
            // the top panel's height shrinks the window so that only the message and main buttons
            // show.
            this.Height = pn.Height + (this.Height - this.ClientRectangle.Height);
        }

        private void bt_obtain_Click(object sender, EventArgs e)
        {
            pn_mic.Show();
            pn_network.Hide();
            pn_apply.Hide();
            // Panels are docked to the top, and hidden ones take no space. With only pn (123) and
            // pn_mic (181) visible, pn_mic.Bottom is 304, and the window is sized to that plus the
            // frame.
            this.Height = pn_mic.Bottom + (this.Height - this.ClientRectangle.Height);
        }

        private void bt_network_Click(object sender, EventArgs e)
        {
            pn_network.Show();
            pn_mic.Hide();
            pn_apply.Show();
            // The network form is shown together with the apply options, so the window grows to
            // the bottom of the network panel, which is docked below the apply panel.
            this.Height = pn_network.Bottom + (this.Height - this.ClientRectangle.Height);
        }

        private void bt_apply_Click(object sender, EventArgs e)
        {
            pn_network.Hide();
            pn_mic.Hide();
            pn_apply.Show();
            this.Height = pn_apply.Bottom + (this.Height - this.ClientRectangle.Height);
        }

        private void bt_connect_Click(object sender, EventArgs e)
        {
            // The network choice is stored as a small license file: N, then the address, port and
            // user name separated by bars. That file is validated like any other license.
            string ncl = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21", "networklicense.sumolic");
            StreamWriter outputStream = new StreamWriter(ncl);
            outputStream.Write("N");
            outputStream.Write(tb_network.Text);
            outputStream.Write("|");
            outputStream.Write(tb_port.Text);
            outputStream.Write("|");
            outputStream.Write(tb_name.Text);
            outputStream.Close();
            ApplyLicense(ncl);
        }

        public void ApplyLicense(string file, bool orelse=true)
        {
            // A key derived from the current year, month and day is passed to the core before
            // every validity check.
            int key = DateTime.Now.Year * 302 + DateTime.Now.Month * 1307 + DateTime.Now.Day*52712;
            _core.CGUIValidation(key);
            if (_core.CSumo_License_Is_Valid(file))
            {
                if(!string.IsNullOrEmpty(_registryprefix))
                    Registry.SetValue(_registryprefix + "PATHS", "License", file);
                // The second bar-separated field of the details names the license kind. Any other
                // kind leaves _result unchanged, but the dialog still closes as accepted below.
                switch (_core.CSumo_License_Is_Valid_Details().Split('|')[1])
                {
                    case "Demo": _result = LicenseResult.Demo; break;
                    case "RunTime": _result = LicenseResult.Viewer; break;
                    case "Normal": _result = LicenseResult.Full; break;
                }
                if (orelse)
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_SELECTEDVALID"), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"),MessageBoxButtons.OK,MessageBoxIcon.Information);
                // Setting DialogResult on the modal window ends ShowDialog in Show.
                DialogResult = DialogResult.OK; 
                
            }
            else
            {
                if(orelse)
                {
                    // Dates and details are read only to build the error message; an expired
                    // license shows its start and end dates, and other failures show the core's
                    // error code and text.
                    string enddate = _core.CSumo_License_Get_EndDate();
                    string startdate = _core.CSumo_License_Get_StartDate();
                    string isvalid = _core.CSumo_License_Is_Valid_Details();
                    int errorcode = _core.CSumo_License_Get_ErrorCode();
                    if (isvalid == "Expired")
                        SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_SELECTEDEXPIRED", SumoConverter.FromCoreDate(startdate).ToShortDateString(),  SumoConverter.FromCoreDate(enddate).ToShortDateString()), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        SumoMessageBox.Show(String.Format("Error #{0}: {1}",errorcode,isvalid));
                }
            }
        }

        private void bt_dongle_Click(object sender, EventArgs e)
        {
            // Dongle use is expressed as a license file holding only the word Dongle, so it goes
            // through the same validation path.
            string ncl = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21", "donglelicense.sumolic");
            StreamWriter outputStream = new StreamWriter(ncl);
            outputStream.Write("Dongle");
            outputStream.Close();
            ApplyLicense(ncl);
        }

        private void bt_updatedongle_Click(object sender, EventArgs e)
        {
            if (ofd_dongleupdate.ShowDialog() == DialogResult.OK)
            {
                int result = _core.CSumo_License_Update_Dongle(ofd_dongleupdate.FileName);
                // The core's return code is appended to the translation key, so each code has its
                // own message; for example, 0 looks up @TR_LICENSE_DONGLEUPGRADE0.
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_DONGLEUPGRADE" + result),
                    LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"),MessageBoxButtons.OK,
                    result == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                // Only a successful update goes on to validate the dongle as the license.
                if(result==0)
                {
                    string ncl = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21", "donglelicense.sumolic");
                    StreamWriter outputStream = new StreamWriter(ncl);
                    outputStream.Write("Dongle");
                    outputStream.Close();
                    ApplyLicense(ncl);
                }
            }
        }

        /// <summary>
        /// Reveals the machine code only on request and removes the button that asked for it.
        /// </summary>
        private void bt_showmic_Click(object sender, EventArgs e)
        {
            tb_mic.Show();
            bt_showmic.Hide();
        }
    }
}
