/*
 * Handles keyboard shortcuts, menu clicks, the license-extension flow, the recent-projects file
 * and a few view toggles for the main window. MainForm_KeyUp turns key combinations into calls to
 * the same handlers the menus use, either on the form or on _basicDrawingBoard. SavedProject and
 * LoadRecentProjects share one recent-projects file, guarded by the named mutex "Sumo21recent":
 * SavedProject first reads the list through LoadRecentProjects and then rewrites it with the saved
 * file on top. _currentProject, _table and _engine are shared by most handlers, and several
 * handlers need a drawing board or a loaded project to exist.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.WelcomeToSumo;
using Sumo.GUI.Charts;
using Sumo.Support.Initialization;
using Sumo.Support.DataManipulation;
using Sumo.Logic.Projects.V1;
using Sumo.Support.EventArguments;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Engine;
using System.Threading;
using Sumo.Logic.Plants;
using Sumo.Support.Undomanager;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.ToolTips;
using System.Diagnostics;
using static System.Environment;
namespace Sumo.GUI.Main
{
    internal partial class MainForm : Form
    {
        #region eventhandlers

        /// <summary>
        /// Checks shortcuts in a fixed order and most matches return at once, so an earlier check
        /// wins. Escape, for example, clears the selection before the Delete check is reached.
        /// </summary>
        private void MainForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Many branches below call into _basicDrawingBoard, so nothing is routed until it
            // exists.
            if (_basicDrawingBoard == null)
                return;

            bool baseFlowSheetFocused = DrawingBoardFocused();

            // When the input-constants view is visible and takes the key itself, no shortcut fires
            // for it.
            if (_currentProject.Environment.InputConstants.Visible &&
                _currentProject.Environment.InputConstants.KeyPressed(e.KeyCode))
                return;

            if (e.KeyCode == Keys.Escape)
            {
                mi_clearSelection_Click(sender, e);
                return;
            }
            /////////////////////////////////////////////////////
            // delete
            if (e.KeyCode == Keys.Delete && baseFlowSheetFocused)
            {
                mi_delete_Click(sender, e);
                e.Handled = true;
                return;
            }
            /////////////////////////////////////////////////////
            //ctrl+Home -> fit to window
            if (e.KeyCode == Keys.Home && ModifierKeys.HasFlag(Keys.Control))
                mi_zoomToPlant_Click(sender, e);

            // When dboard is visible, F2 renames whatever the focus is. Otherwise it renames only
            // when the flow sheet has focus. Both paths return, so F2 never reaches the later
            // checks.
            if (e.KeyCode == Keys.F2)
            {
                if (dboard.Visible)
                {
                    _basicDrawingBoard.mi_renameUnit_Click(sender, e);
                    e.Handled = true;
                }
                else
                //f2 rename unit
                {
                    if (baseFlowSheetFocused)
                    {
                        _basicDrawingBoard.mi_renameUnit_Click(sender, e);
                        e.Handled = true;
                        return;
                    }
                }
                return;
            }

            // F7, F8, F9 and Ctrl+W act only when dboard is visible or the flow sheet is focused.
            // A plain W also returns here, so it skips all later checks.
            if (dboard.Visible || baseFlowSheetFocused)
            {
                //f7 //horizontal mirror
                //f8 //vertical mirror
                //f9 //optimize layout
                switch (e.KeyCode)
                {
                    case Keys.F7:
                        {
                            _basicDrawingBoard.mi_horizontalmirror_Click(sender, e);
                            return;
                        }
                    case Keys.F8:
                        {
                            _basicDrawingBoard.mi_verticalmirror_Click(sender, e);
                            return;
                        }
                    case Keys.F9:
                        {
                            _basicDrawingBoard.mi_beautifulize_Click(sender, e);
                            return;
                        }
                    case Keys.W:
                        if (ModifierKeys.HasFlag(Keys.Control))
                            _basicDrawingBoard.mi_showname_Click(sender, e);
                        return;
                }
            }

            /////////////////////////////////////////////////////
            //ctrl +c

            if (e.KeyCode == Keys.C && ModifierKeys.HasFlag(Keys.Control) && baseFlowSheetFocused)
            {
                // Ctrl+C and Ctrl+V below require the flow sheet to have focus, so copying in
                // other controls is not handled here.
                mi_copy_Click(sender, e);
                e.Handled = true;
                return;
            }

            /////////////////////////////////////////////////////
            //ctrl + v

            if (e.KeyCode == Keys.V && ModifierKeys.HasFlag(Keys.Control) && baseFlowSheetFocused)
            {
                mi_paste_Click(sender, e);
                e.Handled = true;
                return;
            }

            /////////////////////////////////////////////////////
            //Debugger

            if (e.KeyCode == Keys.T && ModifierKeys.HasFlag(Keys.Control))
                SumoSettings.GUISettings.DebugBreakpoint = !SumoSettings.GUISettings.DebugBreakpoint;

            /////////////////////////////////////////////////////
            //Debugger

            if (e.KeyCode == Keys.D && ModifierKeys.HasFlag(Keys.Control) && ModifierKeys.HasFlag(Keys.Shift))
            {
                // Ctrl+Shift+D toggles the debug menu. Ctrl+T above flips the debug-breakpoint
                // setting without checking Shift.
                mi_debug.Visible = !mi_debug.Visible;
            }

            if (e.KeyCode == Keys.M && ModifierKeys.HasFlag(Keys.Control))
                bt_messagepane_Click(bt_messagepane, EventArgs.Empty);

            if (e.KeyCode == Keys.E && ModifierKeys.HasFlag(Keys.Control))
                LanguageSupport.Instance().SwapLanguages();

            // Ctrl+Shift+A runs the autosave tick handler directly instead of waiting for the
            // timer.
            if (e.KeyCode == Keys.A && ModifierKeys.HasFlag(Keys.Control) && ModifierKeys.HasFlag(Keys.Shift))
                tm_autosave_Tick(this, EventArgs.Empty);

            /////////////////////////////////////////////////////
            // mimic tab change
            if ((int)e.KeyCode >= (int)Keys.D1 && (int)e.KeyCode <= (int)Keys.D6 && ModifierKeys.HasFlag(Keys.Control))
            {
                // Ctrl+1 to Ctrl+6 map to tab indexes 0 to 5. For Ctrl+3 the index is D3 - D1 = 2,
                // and the current index is passed as the previous one.
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), (int)e.KeyCode - (int)Keys.D1, tc.SelectedTabIndex, true));
            }
            if (e.KeyCode == Keys.G && ModifierKeys.HasFlag(Keys.Control) &&
                ModifierKeys.HasFlag(Keys.Alt) && ModifierKeys.HasFlag(Keys.Shift))
            {
                // Ctrl+Alt+Shift+G selects index 6, which the digit shortcuts cannot reach.
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 6, tc.SelectedTabIndex, true));
            }

            if (e.KeyCode == Keys.Next && ModifierKeys.HasFlag(Keys.Control))
            {
                // Ctrl+PageDown and Ctrl+PageUp pass the current index as both target and previous
                // index. They differ only in the last flag, and tc_TabPageSelected decides how
                // that moves the selection.
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0),
                    tc.SelectedTabIndex, tc.SelectedTabIndex, false));
            }
            if (e.KeyCode == Keys.Prior && ModifierKeys.HasFlag(Keys.Control))
            {
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0),
                    tc.SelectedTabIndex, tc.SelectedTabIndex, true));
            }
        }

       
        
        private void mi_anallang_Click(object sender, EventArgs e)
        {
            // The folder is built relative to the application's base directory, so AnalyzeLanguage
            // finds files only when that layout exists next to the binaries.
            AnalyzeLanguage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../src/Sumo1/Sumo/Sumo/"));

        }

       


        private void mi_resetbuild_Click(object sender, EventArgs e)
        {
            // The only effect is the modified flag, so anything that checks IsPlantModified treats
            // the plant as changed.
            if (_currentProject != null)
                _currentProject.IsPlantModified = true;

        }

        private void mi_manual_Click(object sender, EventArgs e)
        {
            // The clicked item's Tag holds the manual's path relative to the install folder. The
            // sender must be a ToolStripMenuItem with a Tag, or the cast or ToString throws.
            System.Diagnostics.Process.Start(Path.Combine(_settings.InstallPath, ((ToolStripMenuItem)sender).Tag.ToString()));
        }


        /// <summary>
        /// Picks up outside edits to the plant-wide code file whenever the window regains focus, by
        /// comparing its MD5 with the stored hash. The check is skipped while a file is loading.
        /// </summary>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            if (_currentProject==null || _loadingFile)
                return;

            string md5 = DConv.MD5ofFile(_currentProject.GetPlantWideCodeFilePathInvariant());
            if (md5 != _currentProject.PlantwideMD5)
            {
                // On a mismatch the new hash is stored first, so the same edit is not reported
                // again. The translator's cached source for that file is then removed.
                _currentProject.PlantwideMD5 = md5;
                _currentProject.IsPlantModified = true;
                _currentProject.Environment.UnitExpander.Translator.RemoveSourceCode(_currentProject.GetPlantWideCodeFilePathInvariant());
            }

        }


        private void tp_base_Resize(object sender, EventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: main tp_base");
        }

        private void lb_model_Click(object sender, EventArgs e)
        {
            tc.BlinkPage(tp_modelsetup);
        }
        private void mi_debugtooltip_Click(object sender, EventArgs e)
        {
            // The menu check mark mirrors the static tooltip debug flag after the flip.
            ToolTipWindow.debugArea = !ToolTipWindow.debugArea;
            mi_debugtooltip.Checked = ToolTipWindow.debugArea;
        }
        private void mi_installdir_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(_settings.InstallPath);
        }

        private void mi_logdir_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(_settings.LogDirectory);
        }

       

        private void mi_usersettings_Click(object sender, EventArgs e)
        {
            // Width data from _table goes to the settings form before it opens. Settings are
            // applied only when the dialog closes with OK.
            form_settings.PrepareWidthData(_table);

            if (form_settings.ShowDialog() == DialogResult.OK)
            {
                ApplyUserSettings();
            }
        }

        private void mi_procunitinfo_Click(object sender, EventArgs e)
        {
            // Uses the single Selected unit first, then the first unit of a multi-selection. With
            // neither, it shows a message and stops.
            ProcUnit pu = _basicDrawingBoard.PlantView.Selected;


            if (pu == null)
            {
                if (_basicDrawingBoard.PlantView.SelectedUnits.Any())
                    pu = _basicDrawingBoard.PlantView.SelectedUnits.First();
                else
                {
                    SumoMessageBox.Show("You should select a process unit first");
                    return;
                }
            }

            // Builds label/value rows for a debug table: the unit's identity fields, an empty pair
            // as a separator, then one row per member of its multi process unit.
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

            items.Add(new KeyValuePair<string, string>("Identifier", pu.Identifier.ToString()));
            items.Add(new KeyValuePair<string, string>("Sumo Name", pu.Name));
            items.Add(new KeyValuePair<string, string>("Excel File", pu.Shared.ExcelFile));
            items.Add(new KeyValuePair<string, string>("Category", pu.Shared.Category));
            items.Add(new KeyValuePair<string, string>("Component Name", pu.Shared.CompName));
            items.Add(new KeyValuePair<string, string>("Multi Process Unit - Interface", pu.Shared.MultiPU.CompName));
            items.Add(new KeyValuePair<string, string>("Multi Process Unit - Size", pu.Shared.MultiPU.ProcessUnits.Count.ToString()));
            items.Add(new KeyValuePair<string, string>("Label Text", pu.Label));
            items.Add(new KeyValuePair<string, string>("Display Port", pu.DisplayPort == null ? "(null)" : pu.DisplayPort.OriginalName));
            items.Add(new KeyValuePair<string, string>("", ""));
            foreach (ProcUnit p in pu.Shared.MultiPU.ProcessUnits)
            {
                Dictionary<string, Sumo.Logic.Plants.Attribute<string>> missing;
                // Each member is validated against the selected unit's Parent. An empty error
                // string gives "OK", otherwise the error text is shown. The missing-attribute
                // output is not used here.
                string errors = p.ModelBased.IsValidModelForUnit_String(pu.Parent, p, out missing);
                if (String.IsNullOrEmpty(errors))
                    items.Add(new KeyValuePair<string, string>(p.Shared.CompName, "OK"));
                else
                    items.Add(new KeyValuePair<string, string>(p.Shared.CompName, errors));
            }

            DebugTableForm dtf = new DebugTableForm();
            dtf.SetDataSource(items);
            dtf.Show();
        }

        private void mi_switchtoGUInames_Click(object sender, EventArgs e)
        {
            // Showing GUI names turns pipe and unit labels on. The SUMO-names handler below turns
            // them off and swaps the check marks.
            SumoSettings.WorkingTableSettings.PipeLabelVisible = true;
            SumoSettings.WorkingTableSettings.UnitLabelVisible = true;

            mi_switchtoGUInames.Checked = true;
            mi_switchtoSUMOnames.Checked = false;

            // Runs an EmptyNameChange through the undo manager and then calls
            // DropUndoCommand(null). Refresh afterwards repaints with the new label setting.
            UndoManager.Instance.Execute(new EmptyNameChange(_table));
            UndoManager.Instance.DropUndoCommand(null);

            Refresh();
        }

        private void mi_switchtoSUMOnames_Click(object sender, EventArgs e)
        {
            SumoSettings.WorkingTableSettings.PipeLabelVisible = false;
            SumoSettings.WorkingTableSettings.UnitLabelVisible = false;

            mi_switchtoGUInames.Checked = false;
            mi_switchtoSUMOnames.Checked = true;

            UndoManager.Instance.Execute(new EmptyNameChange(_table));
            UndoManager.Instance.DropUndoCommand(null);

            Refresh();
        }

        private void _errorpanel_ProjectInfoPanelClose(object sender, EventArgs e)
        {
            // Closing the panel also marks pending messages as read.
            _errorpanel.Hide();

            _statusMgr.OnMessageRead();
        }

        private void bt_messagepane_Click(object sender, EventArgs e)
        {
            // Brought to front before toggling, so the panel is on top when it appears. Messages
            // are marked read whether it opens or closes.
            _errorpanel.BringToFront();
            _errorpanel.Visible = !_errorpanel.Visible;

            _statusMgr.OnMessageRead();
        }

        /// <summary>
        /// Rewrites the recent list with filename first, then earlier entries without repeats of
        /// it, capped at RecentProjects_Max when that is positive. Example: max 3, stored [a, b,
        /// c], saving b gives [b], then [b, a], b is skipped, then [b, a, c] reaches 3 and the loop
        /// stops. A null from LoadRecentProjects means the read failed, and nothing is written.
        /// </summary>
        private void SavedProject(string filename)
        {
            List<string> li = LoadRecentProjects();
            if (li == null) return;

            List<string> lout = new List<string>();
            lout.Add(filename);

            int max = INIManager.Instance.GetInteger("RecentProjects_Max");
            string path = INIManager.Instance.Value("RecentProjects_Data");

            foreach (string i in li)
            {
                if (i != filename)
                    lout.Add(i);

                // With a max of zero or less the cap check is skipped and every entry is kept.
                if (max <= 0)
                    continue;

                if (lout.Count >= max)
                    break;
            }

            // A named Windows mutex is shared by all processes, so other running instances use the
            // same lock on this file. If it is not acquired within one second, the save is dropped
            // and only logged.
            using (Mutex mutex = new Mutex(false, "Sumo21recent"))
            {
                if (mutex.WaitOne(1000, true))
                {

                    try
                    {
                        using (StreamWriter stream = new StreamWriter(path))
                        {
                            SumoLogger.LogDebug(LogCategory.SETUP, "saving recent");
                            foreach (string s in lout)
                            {
                                stream.WriteLine(s);
                                SumoLogger.LogDebug(LogCategory.SETUP, s);
                            }

                            SumoLogger.LogDebug(LogCategory.SETUP, "recent saved");
                        }
                        // The welcome page and the recent menu are refreshed only after the file
                        // was written. An exception skips both, but the mutex is still released
                        // below.
                        _welcome.FillRecentProjects(lout);
                        Load_Recent_List_With_Context_Menu();
                    }
                    catch (Exception e)
                    {
                        SumoLogger.LogException(e);
                        SumoLogger.LogError(LogCategory.SETUP, "Unable to reach " + path + "for saving");
                    }
                    mutex.ReleaseMutex();
                    return;
                }
                else
                    SumoLogger.LogError(LogCategory.SETUP, "Didn't get the mutex for saving");
            }
        }

        /// <summary>
        /// Returns an empty list when the file does not exist, and creates an empty file for later
        /// use. It returns the trimmed non-blank lines when the file is read, and null after an
        /// exception or a mutex timeout. Callers use null to tell failure apart from an empty list.
        /// </summary>
        private List<string> LoadRecentProjects()
        {
            List<string> l = new List<string>();
            string path = INIManager.Instance.Value("RecentProjects_Data");

            using (Mutex mutex = new Mutex(false, "Sumo21recent"))
            {
                if (mutex.WaitOne(1000, true))
                {
                    try
                    {
                        if (!SumoFileHandler.Exists(path))
                        {
                            StreamWriter stream = new StreamWriter(path);
                            SumoLogger.LogDebug(LogCategory.SETUP, "create empty recent");
                            stream.Close();
                            // Each return path inside the lock releases the mutex itself before
                            // leaving.
                            mutex.ReleaseMutex();
                            return l;
                        }

                        StreamReader reader = new StreamReader(path);
                        SumoLogger.LogDebug(LogCategory.SETUP, "loading recent");

                        string li = null;

                        while ((li = reader.ReadLine()) != null)
                        {
                            // Blank or whitespace-only lines are skipped. The others are trimmed
                            // before they are stored.
                            if (!string.IsNullOrWhiteSpace(li))
                            {
                                li = li.Trim();
                                l.Add(li);
                                SumoLogger.LogDebug(LogCategory.SETUP, li);
                            }
                        }

                        reader.Close();
                        SumoLogger.LogDebug(LogCategory.SETUP, "recent loaded");
                        mutex.ReleaseMutex();
                        return l;
                    }
                    catch (Exception e)
                    {
                        SumoLogger.LogException(e);
                        SumoLogger.LogError(LogCategory.SETUP, "Unable to reach " + path);
                        mutex.ReleaseMutex();
                        return null;
                    }
                }
                else
                    SumoLogger.LogError(LogCategory.SETUP, "Didn't get the mutex" + path);
                return null;
            }
        }

        private void gCCollectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Forces a full garbage collection, used from the debug menu.
            GC.Collect();
        }

        private void bt_messagepane_Paint(object sender, PaintEventArgs e)
        {
            // Draws the button image inset by 2 pixels on every side, so width and height each
            // shrink by 4.
            GraphicsExpander.DrawImageSafe(e.Graphics, bt_messagepane.Image, 2f, 2f,
                bt_messagepane.Width - 4, bt_messagepane.Height - 4);
        }

        /// <summary>
        /// Shows the license dialog and reacts to its result. Close and any unlisted result close
        /// the main form, and Demo leaves everything unchanged. Full or Viewer leave demo mode if
        /// it is active, refresh the welcome page's license text and apply the viewer restrictions.
        /// </summary>
        private void _welcome_WE_LicenseExtend(object sender, EventArgs e)
        {
            /////////////////////////////////////////////////
            //If this is demo we need to go back to the full version first
            LicenseResult lr;
            lr = NoLicenseWindow.Show("@TR_LICENSE_EXTENDLICENSE", tb_machinecode.Text, _engine.Core, _settings.RegistryPrefixHKCU, true);
            switch (lr)
            {
                case LicenseResult.Close:
                    Close();
                    return;
                case LicenseResult.Demo:
                    return;
                case LicenseResult.Full:
                case LicenseResult.Viewer:
                    if (_demo)
                    {
                        // These handlers are subscribed only while _demo is set, and _demo is
                        // cleared a few lines later, so a second extension does not subscribe them
                        // twice.
                        mi_save.Click += mi_save_Click;
                        mi_saveAs.Click += mi_saveAs_Click;
                        mi_saveasemail.Click += mi_saveasemail_Click;
                        tm_autosave.Tick += tm_autosave_Tick;

                        _currentProject.Environment.Simulate.bt_dreport.Enabled = true;
                        _currentProject.Environment.Simulate.bt_sreport.Enabled = true;

                        _demo = false;
                        _basicDrawingBoard.DemoMessage = false;
                    }
                    /////////////////////////////////////////////////
                    //Update Welcome Screen.

                    string last_str = _engine.Core.CSumo_License_Get_EndDate();
                    DateTime lasttime = SumoConverter.FromCoreDate(last_str);
                    string licensetype = _engine.Core.CSumo_License_Get_LicenseType();

                    // A permanent license shows plain text. Otherwise a warning appears when fewer
                    // than 30 days remain; with an end date 12 days away, for example, ts.Days is
                    // 12 and is passed into the translated message.
                    if (licensetype.Contains("Permanent License"))
                    {
                        _welcome.SetLicenseInfo("Permanent License");
                    }
                    else
                    {
                        if (lasttime != DateTime.MinValue)
                        {
                            TimeSpan ts = lasttime - DateTime.Now;
                            if (ts < TimeSpan.FromDays(30))
                                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_ABOUTTOEXPIRE", ts.Days.ToString()),
                                    LanguageSupport.Instance().Translate("@TR_LICENSE_WARNING"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }

                        string licensestring = "@TR_LICENSE_VALID_NORMAL";

                        if (licensetype.Contains("Network License"))
                            licensestring = "@TR_LICENSE_VALID_NETWORK";

                        // When FromCoreDate yields DateTime.MinValue, the raw core string is shown
                        // instead of a formatted date, and no expiry warning is given.
                        if (lasttime == DateTime.MinValue)
                            _welcome.SetLicenseInfo( licensestring, last_str);
                        else
                            _welcome.SetLicenseInfo( licensestring, lasttime.ToShortDateString());
                    }

                    _viewer = (lr == LicenseResult.Viewer);

                    // Viewer mode disables the drawing board, model setup and plant-wide tabs.
                    // FixTabControl and Refresh then update the tab strip before autosave is set
                    // up again.
                    tp_drawingboard.Enabled = tp_modelsetup.Enabled = tp_plantwide.Enabled = !_viewer;
                    FixTabControl();

                    tc.Refresh();

                    SetupAutosave();

                    break;
                default: Close();
                    return;
            }
        }

      
        private void mi_zoomToPlant_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.ZoomToPlantView();
        }

        private void mi_findUnitOrPipe_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.ActivateSearchField();
        }

        private void mi_corewindow_Click(object sender, EventArgs e)
        {
            // Init runs on every open so the window uses the current core. A minimized window is
            // restored and brought to front.
            form_acw.Init(_engine.Core);

            form_acw.Show();

            if (form_acw.WindowState == FormWindowState.Minimized)
                form_acw.WindowState = FormWindowState.Normal;
            form_acw.BringToFront();
        }

        private void mi_projectdir_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(_currentProject.ProjectDataPath);
        }

        private void mi_modellib_Click(object sender, EventArgs e)
        {
            // Only the first configured model base folder is opened.
            System.Diagnostics.Process.Start(_settings.GetModelBaseFolderPath()[0]);
        }

        private void mi_connectionCircles_Click(object sender, EventArgs e)
        {
            // The chained assignment flips the setting and sets the check mark to the new value in
            // one step.
            mi_connectionCircles.Checked = SumoSettings.WorkingTableSettings.ShowConnCircles =
                !SumoSettings.WorkingTableSettings.ShowConnCircles;
            Refresh();

        }

        private void lb_status_TextChanged(object sender, EventArgs e)
        {
            // Keeps the copy label's text identical to the status label's text.
            lb_statusCopy.Text =lb_status.Text;
        }

        private void mi_userscript_Click(object sender, EventArgs e)
        {
            form_script.Show();
            form_script.BringToFront();
        }
        #endregion

        private void _welcome_WE_ManualClicked(object sender, StringEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Message);
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: main");
        }

        private void showDPIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("DPI: " + Constants.DPI.DPIScale);
        }

        private void mi_updateParameters_Click(object sender, EventArgs e)
        {
           
            // Asks the unit expander to refresh parameters for each unit in the table.
            foreach (var pair in _table.Units)
            {
                _currentProject.Environment.UnitExpander.UpdateUnitParameters(_table, pair.Value);
            }

        }
        #region county
        private void mi_notes_Click(object sender, EventArgs e)
        {
            // Restores the notes window if it is minimized and brings it to front.
            form_notes.Show();
            if (form_notes.WindowState == FormWindowState.Minimized)
                form_notes.WindowState = FormWindowState.Normal;
            form_notes.BringToFront();
        }

        private void mi_welcomepage_Click(object sender, EventArgs e)
        {
            // The welcome-page item works by hiding all pages of tc.
            tc.HideAllPages();
        }
        #endregion

        private void mi_variablename_Click(object sender, EventArgs e)
        {
            // Name mode selects search index 1, while symbol mode uses 2. When the model is
            // Initialized, each chart tab re-reads from the engine so labels follow the choice.
            // Every tab page must be an OutputTab or the cast throws.
            SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Name;

            monitor.vtree.cb_search.SelectedIndex = 1;
            mi_variablename.Checked = true;
            mi_variablesymbol.Checked = false;

            if (_engine.Core.ModelLoaded ==  ModelLoadedStatus.Initialized)
                foreach (var p in monitor.GetChartTabs().TabPages)
                ((OutputTab)p).UpdateFromEngine(_engine);

            Refresh();
        }

        #region GUI State

        /// <summary>
        /// Counts ticks only while a save state is pending. A None state resets the counter at
        /// once.
        /// </summary>
        private void tm_saveTimer_Tick(object sender, System.EventArgs e)
        {
            if (_savestate == SaveState.None)
            {
                _st_time = 0;
                return;
            }

            _st_time++;
           
            // After 60 ticks the pending state is abandoned and form_wff, if present, is told to
            // quit. The elapsed time depends on the timer's interval.
            if (_st_time >= 60)
            {
                _savestate = SaveState.None;

                if (form_wff != null)
                    form_wff.Quit();
                _st_time = 0;
            }
        }

        #endregion

        private void mi_tools_Click(object sender, EventArgs e)
        {

            // Opens the "Process code\Tools" folder under the install path in the shell.
            Process.Start(Path.Combine(_settings.InstallPath, "Process code", "Tools"));

        }

      
        /// <summary>
        /// Copies current engine values into initial-condition parameters. A parameter whose
        /// SumoName ends in "_0" maps to an engine variable by dropping that suffix and replacing
        /// "__param__" with "__"; for example "x__param__S_0" becomes "x__S".
        /// </summary>
        private void mi_updateinitialconditions_Click(object sender, EventArgs e)
        {
            foreach (var p in _table.Units.Values)
            {
                foreach (var param in p.Parameters.ParameterBySymbol.Values)
                {
                    if (param.SumoName.EndsWith("_0"))
                    {
                        
                        string var_name = param.SumoName.Substring(0,param.SumoName.Length-2).Replace("__param__","__");
                        if (_engine.Core.Variables.ContainsKey(var_name))
                        {
                            // View is cleared before the value is set. Array values are rebuilt
                            // only when the parameter has array rules.
                            param.View = null;
                            param.Value = _engine.Core.CSumo_Var_Get(var_name);
                            if (param.Rule_Array.Count > 0)
                                param.CreateArrayValues(true);
                        }

                    }
                }
            }

            // Raising the selection-changed event refreshes views that show the updated parameter
            // values.
            _basicDrawingBoard.PlantView.Ev_SelectionChanged();
        }

        private void mi_advanced_DropDownOpening(object sender, EventArgs e)
        {
            // Evaluated each time the menu opens, so the item is enabled only while a model is
            // loaded.
            mi_updateinitialconditions.Enabled = _engine.IsModelLoaded;
        }


        private void mi_customlib_Click(object sender, EventArgs e)
        {
            string path = INIManager.Instance["ProcessCode2"];

            // When the custom library folder is missing, sample unit and model category subfolders
            // are created before it is opened.
            if (!SumoFileHandler.DirectoryExists(path))
            {
                SumoFileHandler.CreateLocalDirectory(Path.Combine(path, "Process Units\\My Process Unit Category\\My Process Unit"), false);
                SumoFileHandler.CreateLocalDirectory(Path.Combine(path, "Model base\\My Model Category"), false);
            }

            Process.Start(path);

        }

        private void mi_variablesymbol_Click(object sender, EventArgs e)
        {
            SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Symbol;

            monitor.vtree.cb_search.SelectedIndex = 2;
            mi_variablename.Checked = false;
            mi_variablesymbol.Checked = true;


            if (_engine.Core.ModelLoaded == ModelLoadedStatus.Initialized)
                foreach (var p in monitor.GetChartTabs().TabPages)
                    ((OutputTab)p).UpdateFromEngine(_engine);

            Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on explicit disposal, not during finalization,
            // and the base form is disposed after them.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }

}
