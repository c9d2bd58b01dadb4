/*
 * Handles the main window's Edit, view and File menu actions: language switching, unit delete,
 * select, undo and redo, clipboard copy and paste, and creating, opening and saving projects.
 * Opening runs in stages. openProject checks the path, resets the board, creates an empty project
 * and starts a BackgroundWorker. Its bw_DoWork calls thread_loadProject, which loads on the worker
 * thread and sends every control update back with Invoke. The _loadingFile flag blocks a second
 * open while one runs, and the loader clears it on each of its exit paths. Saving goes through
 * save, which falls back to saveAs on a first save or a read-only location; SaveState records
 * which save is underway.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using Ionic.Zip;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.GUI.Basic;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support.Initialization;
using Sumo.GUI.Basic.Panels;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Charts;
using Sumo.GUI.Panels;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using Sumo.Support;

namespace Sumo.GUI.Main
{
    partial class MainForm
    {
        /// <summary>
        /// The clicked menu item's visible text is passed as the language name. Any failure is
        /// broadcast as an Initialization message and logged, not rethrown, so a bad language entry
        /// leaves the form running in its current language.
        /// </summary>
        private void langitem_Click(object sender, EventArgs e)
        {
            try
            {

                // The cast assumes this handler is attached only to ToolStripMenuItem entries; any
                // other sender throws InvalidCastException, which the catch below reports.
                LanguageSupport.Instance().ChangeLanguage(((ToolStripMenuItem)sender).Text);
                // Repaints the form so labels drawn with the new language show at once.
                Refresh();
            }
            catch (Exception ex)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, "Exception during language change: " + ex.Message, "Please contact support@vendor.example and send them the log of this. You can reach the logs View->Directories->Logs. The needed log should be the latest.", BasicErrorTypes.Info));
                SumoLogger.LogException(ex);
            }
        }

        /// <summary>
        /// When the drawing board is hidden, its tab blinks to point the user there and nothing is
        /// removed, so Delete cannot remove units the user cannot see.
        /// </summary>
        private void mi_delete_Click(object sender, EventArgs e)
        {
            if (!dboard.Visible)
            {
                tc.BlinkPage(tp_drawingboard);
                return;
            }

            // Removes the plant view's selected units, then repaints only the drawing board rather
            // than the whole form.
            _basicDrawingBoard.PlantView.RemoveSelected();
            this.dboard.Refresh();
        }

        /// <summary>
        /// Unlike Delete, this does not check whether the drawing board is visible.
        /// </summary>
        private void mi_selectAll_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.PlantView.SelectAll();
            this.Refresh();
        }
        /// <summary>
        /// Undo and redo both go through the shared UndoManager singleton and then repaint the
        /// whole form, since a step may change more than the board.
        /// </summary>
        private void mi_undo_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Undo();
            this.Refresh();
        }
        private void mi_redo_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Redo();
            this.Refresh();
        }

        /// <summary>
        /// Labels are rebuilt each time the Edit menu opens, passing the undo manager's description
        /// of the next undo and redo step as a translation argument, so the items name the action
        /// they will reverse or repeat.
        /// </summary>
        private void mi_edit_DropDownOpening(object sender, EventArgs e)
        {
            mi_undo.Text =  LanguageSupport.Instance().Translate("@TR_GUI_LABEL_MENUITEM_UNDO", UndoManager.Instance.GetUndoString());
            mi_redo.Text = LanguageSupport.Instance().Translate("@TR_GUI_LABEL_MENUITEM_REDO", UndoManager.Instance.GetRedoString());
        }
        /// <summary>
        /// Clears the unit selection in the plant view first, then notifies the drawing board
        /// through SelectionCleared.
        /// </summary>
        private void mi_clearSelection_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.PlantView.ClearUnitSelection();
            _basicDrawingBoard.SelectionCleared();
            this.Refresh();
        }

        /// <summary>
        /// Flips the stored setting, mirrors it in the menu checkmark and writes it to every pipe
        /// currently in _table, so existing pipes follow the new setting as well.
        /// </summary>
        private void mi_showPipenames_Click(object sender, EventArgs e)
        {
            SumoSettings.WorkingTableSettings.ShowPipeNames = !SumoSettings.WorkingTableSettings.ShowPipeNames;
            mi_pipenames.Checked = SumoSettings.WorkingTableSettings.ShowPipeNames;
            foreach (Pipe p in _table.Pipes.Values)
                p.ShowName = SumoSettings.WorkingTableSettings.ShowPipeNames;
            this.Refresh();
        }

        /// <summary>
        /// Same pattern as the pipe-name toggle, applied to the process units in _table.
        /// </summary>
        private void mi_showProcUnitnames_Click(object sender, EventArgs e)
        {
            SumoSettings.WorkingTableSettings.ShowProcUnitNames = !SumoSettings.WorkingTableSettings.ShowProcUnitNames;
            mi_showProcUnitnames.Checked = SumoSettings.WorkingTableSettings.ShowProcUnitNames;
            foreach (ProcUnit pu in _table.Units.Values)
                pu.ShowName = SumoSettings.WorkingTableSettings.ShowProcUnitNames;
            this.Refresh();
        }

        /// <summary>
        /// Copies plant units only when the drawing board has focus. Otherwise Ctrl+C is sent to
        /// the focused control through SendKeys, so text boxes and similar controls keep their
        /// normal copy behaviour.
        /// </summary>
        private void mi_copy_Click(object sender, EventArgs e)
        {
            if (DrawingBoardFocused())
            {
				 if (!dboard.Visible)
                {
                    tc.BlinkPage(tp_drawingboard);
                    return;
                }

                _basicDrawingBoard.PlantView.ClipboardCopyUnits();
            }
            else
            {
                SendKeys.Send("^(c)");
            }
        }

        /// <summary>
        /// Mirrors the copy handler: units are pasted only when the drawing board has focus,
        /// otherwise Ctrl+V goes to the focused control.
        /// </summary>
        private void mi_paste_Click(object sender, EventArgs e)
        {
            if (DrawingBoardFocused())
            {
                if(!dboard.Visible)
                {
                    tc.BlinkPage(tp_drawingboard);
                    return;
                }
                // Board refreshes are suppressed while ClipboardPasteUnits runs; a single form
                // refresh follows once they are re-enabled.
                _basicDrawingBoard.DoNotRefresh = true;

                this._basicDrawingBoard.PlantView.ClipboardPasteUnits();
               
                _basicDrawingBoard.DoNotRefresh = false;
                this.Refresh();
            }
            else
            {
                SendKeys.Send("^(v)");
            }
        }
        /// <summary>
        /// There are three cases. A workspace with no real units, no unsaved changes and nothing
        /// loaded is reused by re-running tab selection. With the OpenProjectInNewWindow INI option
        /// set, a new instance of the executable starts with "-new". Otherwise the current project
        /// is closed with handleCloseProject(true) and tab selection is re-run on the cleared
        /// workspace.
        /// </summary>
        private void mi_newProject_Click(object sender, EventArgs e)
        {
            if (_table.RealUnitCount == 0 && !_currentProject.IsProjectModified && !_loaded)
            {
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 0, tc.SelectedTabIndex, true));
            }
            else if (INIManager.Instance.GetBoolean("OpenProjectInNewWindow"))
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(Application.ExecutablePath, "-new");
                p.Start();
            }
            else
            {
                handleCloseProject(true);
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 0, tc.SelectedTabIndex, true));
            }
        }

        /// <summary>
        /// The chosen path goes to LoadNewProject as a StringEventArgs; cancelling the dialog does
        /// nothing.
        /// </summary>
        private void mi_openProject_Click(object sender, EventArgs e)
        {

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Sumo files (*.sumo)|*.*sumo";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                LoadNewProject(this, new StringEventArgs(dlg.FileName));
            }
        }

        /// <summary>
        /// Starts an asynchronous project load. It rejects an empty path or a missing file with a
        /// warning box before any state changes.
        /// </summary>
        private void openProject(string path)
        {
            // Returns without a message while another load runs, since _loadingFile stays true
            // until thread_loadProject finishes, fails or hands over to an autosave.
            if (_loadingFile)
                return;

            if (string.IsNullOrEmpty(path))
            {
                SumoMessageBox.Show("File path can not be empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!SumoFileHandler.Exists(path))
            {
                SumoMessageBox.Show("File does not exists", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Set before the worker starts, so a second call made before the load completes is
            // rejected by the guard above.
            this._loadingFile = true;
            FileInfo fInfo = new FileInfo(path);
            // The file's last write time is kept so the loader can later tell whether an autosave
            // of this project is newer than the file being opened.
            _loadedProjectStamp = fInfo.LastWriteTime;
            SumoLogger.LogInfo(LogCategory.PROJECT, string.Format("Opening project ... ({0})", path));
            _basicDrawingBoard.Reset();

            // The empty project is created here, on the UI thread, so SaveFinished is wired and
            // the loading form can show it before the worker's Open fills it in.
            _currentProject = _projectFactory.CreateProjectForLoading();

            _currentProject.SaveFinished.RegisterProject(_currentProject_SaveFinished);

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            // RunWorkerAsync returns at once, so SavedProject and the loading form run on the UI
            // thread while the worker loads in parallel.
            bw.RunWorkerAsync(path);
            SavedProject(path);
            form_loading.ShowLoadingProject(_currentProject);

        }

        /// <summary>
        /// A thread's name can be set only once, so it is named only when unnamed. _lcount is
        /// incremented after each load returns, including loads that ended in the catch of
        /// thread_loadProject.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "BackgroundWorker Thread";

            thread_loadProject((string)e.Argument);
            _lcount++;
        }

       /// <summary>
       /// Folds the segments left to right with Path.Combine; for example {"C:\\A", "B", "c.xls"}
       /// gives "C:\\A\\B\\c.xls". A null array throws ArgumentNullException, and an empty array
       /// throws InvalidOperationException from Aggregate.
       /// </summary>
       public static string CombinePaths(params string[] paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }
            return paths.Aggregate(Path.Combine);
        }

        /// <summary>
        /// Runs on the worker thread. It opens the file into the prepared project, sets up tabs and
        /// charts, and records issues when hashes of system, plant-wide or process code differ. It
        /// then loads or deletes the model DLL and lets plugins load their data. It offers a newer
        /// autosave and finally sets up the view. Every control access goes through Invoke, which
        /// blocks until the UI thread has run the delegate.
        /// </summary>
        private void thread_loadProject(string path)
        {
            try
            {
                // Board refreshes stay off for the whole load and are turned back on only in the
                // final view setup or in the catch below.
                _basicDrawingBoard.DoNotRefresh = true;
                this._loaded = true;
                _autosaves.Clear();
                Reinitialize();
                // Open receives the project created in openProject and returns the loaded project,
                // which replaces the field.
                _currentProject = _projectFactory.Open(path, _currentProject);

                // A failed open (null) ends the way a thrown load does, below.
                if (_currentProject == null)
                    throw new IOException("Unable to open file: " + path);
                
                this.Invoke((MethodInvoker)(() => setProjectNameInTitle(_currentProject.Name)));

                // Ev_LoadingEvent reports a named progress step with its constant; the same
                // pattern marks each stage below.
                _currentProject.Ev_LoadingEvent("Setting Tabs", Constants.Loading.SetTabs);

                // _table now refers to the loaded plant, and later handlers such as the name
                // toggles act on it.
                _table = _currentProject.Plant;
                this.Invoke((MethodInvoker)delegate { mi_showProcUnitnames.Checked = SumoSettings.WorkingTableSettings.ShowProcUnitNames;
                    mi_pipenames.Checked = SumoSettings.WorkingTableSettings.ShowPipeNames;
                    setProjectToTabs(_currentProject); });
                // Cleared so a later save writes straight to the opened path; it is set back to
                // true below when the load reports issues, which makes the next save ask for a
                // path.
                this._firstSave = false;

                _currentProject.Ev_LoadingEvent("Setting Charts", Constants.Loading.SetCharts);
                // One chart is added to the monitor for each output tab, and the resulting chart
                // tabs are handed to sim.
                this.Invoke((MethodInvoker)delegate
                {
                    foreach (OutputTab ot in _currentProject.Results.Outputs)
                        monitor.AddChart(ot);
                    sim.SetCharts(monitor.GetChartTabs());
                    _chartsOnOutputSetup = false;
                });

                //set hash codes
                if (_currentProject.SystemCodeMD5Check != _systemcode.MD5Check)
                {
                    // The stored hash is updated to the current system code's value and an Info
                    // issue is recorded; any entry in ErrorsList later keeps the model DLL from
                    // loading and opens the error panel.
                    _currentProject.SystemCodeMD5Check = _systemcode.MD5Check;
                    _currentProject.ErrorManager.AddError(BasicErrorTypes.Info,LanguageSupport.Instance().Translate("@PROJECTISSUES_SYSTEMCODE_CHANGED"),LanguageSupport.Instance().Translate("@PROJECTISSUES_SYSTEMCODE_CHANGED_SUGGESTION"),Constants.IssuePriorities.SystemCode);

                }

                // The plant-wide code file is hashed and compared with the stored hash. On a
                // mismatch the new hash is stored and the plant is marked modified, which stops
                // the model DLL from being loaded below, and an Info issue is added.
                if (DConv.MD5ofFile(_currentProject.GetPlantWideCodeFilePathInvariant()) != _currentProject.PlantwideMD5)
                {
                    _currentProject.PlantwideMD5 = DConv.MD5ofFile(_currentProject.GetPlantWideCodeFilePathInvariant());
                    _currentProject.IsPlantModified = true;
                    _currentProject.ErrorManager.AddError(BasicErrorTypes.Info,LanguageSupport.Instance().Translate("@PROJECTISSUES_PLANTWIDECODE_CHANGED"),"",Constants.IssuePriorities.PlantWide);

                }
                // Process code stored with the project under Attachments\Process Code is compared,
                // file by file, with the units' process code files.
                if (Directory.Exists(Path.Combine(_currentProject.ProjectDataPath, "Attachments")))
                {
                    string activeCodeInZip = Path.Combine(_currentProject.ProjectDataPath, "Attachments", "Process Code");
                    if (Directory.Exists(activeCodeInZip))
                    {
                        foreach (var filepath in Directory.GetFiles(activeCodeInZip, "*", SearchOption.AllDirectories))
                        {
                            string activeCodeInZipMD5 = DConv.MD5ofFile(filepath);
                            string filePathInPC = Path.Combine(_settings.InstallPath, "Process Code");
                            if (Directory.Exists(filePathInPC))
                            {
                                string[] temp = filepath.Split(new string[] { "Process Code" }, StringSplitOptions.None).Last().Split('\\');

                                if (temp.Length > 0)
                                {
                                    string[] pathArgs = new string[temp.Length];
                                    pathArgs[0] = filePathInPC;
                                    for (int i = 1; i < temp.Length; i++)
                                    {
                                        pathArgs[i] = temp[i];
                                    }
                                    string combinedPath = CombinePaths(pathArgs);
                                    List<string> altered = new List<string>();
                                    // Only file names are compared with each palette unit's
                                    // ExcelFile. The altered list makes each ExcelFile be hashed
                                    // once per attached file, and an issue names the file when its
                                    // hash differs from the attached copy.
                                    foreach (var pu in _table.UnitPalette.Units.Values)
                                    {
                                        if ( Path.GetFileName(pu.Shared.ExcelFile) == Path.GetFileName(combinedPath) && !altered.Contains(pu.Shared.ExcelFile))
                                        {
                                            if (DConv.MD5ofFile(pu.Shared.ExcelFile) != activeCodeInZipMD5)
                                            {
                                                _currentProject.ErrorManager.AddError(BasicErrorTypes.Info, LanguageSupport.Instance().Translate("@PROJECTISSUES_CUSTOM_PROCESS_CODE_FOUND"), pu.Shared.ExcelFile, Constants.IssuePriorities.ProcUnit);
                                            }
                                            altered.Add(pu.Shared.ExcelFile);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Skipped in PullExamples mode or when no model DLL exists. If any issue was
                // recorded the DLL is deleted. A compatible, unmodified plant has its DLL loaded,
                // a modified plant only reports the model as unloaded, and an incompatible load
                // deletes the DLL.
                if (!SumoSettings.GUISettings.PullExamples && SumoFileHandler.Exists(_currentProject.ModelDllPath))
                {
                    UndoManager.Instance.Clear();
                    if (_currentProject.ErrorManager.ErrorsList.Count > 0)
                    {
                        _firstbuild = false;
                      
                        this.Invoke((MethodInvoker)(() => {
                       
                            SumoFileHandler.Delete(_currentProject.ModelDllPath);
                        }));
                    }
                    else
                    {
                        if (!_currentProject.Plant.IncompatibleLoad)
                        {
                            _firstbuild = false;
                            if (!_currentProject.IsPlantModified)
                            {
                                _currentProject.Ev_LoadingEvent("Loading Model DLL", Constants.Loading.LoadModelDLLStart);
                                _engine.LoadModel(_currentProject.ModelDllPath, _currentProject.Plant);
                            }
                            else
                            {
                            
                                this.Invoke((MethodInvoker)(() =>
                                {
                                    _statusMgr.OnModelUnloaded(this, EventArgs.Empty);
                                }));
                            }

                        }
                        else
                        {
                            
                            this.Invoke((MethodInvoker)(() =>
                            {
                                SumoFileHandler.Delete(_currentProject.ModelDllPath);
                            }));
                        }
                    }
                }


                // Undo history is cleared after loading, so no undo step leads back into the load
                // process.
                UndoManager.Instance.Clear();

                if (!SumoSettings.GUISettings.PullExamples)
                {
                    // If issues were recorded, the error panel is filled and shown and _firstSave
                    // becomes true, so the next save asks for a path.
                    this.Invoke((MethodInvoker)(() => {
                        if (_currentProject.ErrorManager.ErrorsList.Count > 0)
                        {
                            _firstbuild = true;
                            _currentProject.Ev_LoadingEvent("Populating error board", Constants.Loading.PopulateErrorBoard);

                            _errorpanel.PopulateProjectInfo(_currentProject);
                            _errorpanel.Show();
                            _firstSave = true;
                        }
                        else
                            SumoLogger.LogInfo(LogCategory.PROJECT, "Project opened successfully!");

                        // When the advanced model-option entry is the selected one, its label is
                        // set to Transparent and then to the selected colour.
                        if (msetup.AdvancedMOP.Table.Selected == msetup.AdvancedMOP)
                        {
                            msetup.AdvancedMOP.Label.ForeColor = Color.Transparent;
                            msetup.AdvancedMOP.Label.ForeColor = SumoSettings.ModelOptionColors.Col_Selected;
                        }
                    }));
                }
                // Each plugin loads its own data from the project's data folder, after the model
                // step and before the autosave check.
                foreach (var plugin in PluginList.Plugins)
                {
                    plugin.Load(_currentProject.ProjectDataPath);
                }

                //compare to newest autosave
                var newestChangeTimestampFromAutosaves = new DateTime();
                
                //clear dat files
                try
                {
                    // Leftover .dat files in the project data folder are deleted; a failure here
                    // is logged and loading continues.
                    var di = new DirectoryInfo(_currentProject.ProjectDataPath);
                    var datFiles = di.GetFiles("*.dat");
                    foreach (var file in datFiles)
                        SumoFileHandler.Delete(file.FullName);
                }
                catch (Exception e)
                {
                    SumoLogger.LogException(e);
                }

                // In viewer mode a load with issues gets a warning box.
                if (_viewer && _currentProject.ErrorManager.ErrorsList.Count > 0)
                {
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_VIEWER_REBUILD"), "SUMO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                if (!SumoSettings.GUISettings.PullExamples)
                {
                    // Scans this project's autosaves for the latest timestamp. The comparison
                    // starts from a default DateTime, so any autosave found replaces it.
                    AutoSaveInfo newestasi = null;
                    var autoSaveInfos = AutoSaveInfo.RestoreInfosFromDirectory(_currentProject.Name);
                    foreach (var asi in autoSaveInfos)
                    {
                        SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "Found autosave: {0}", asi.FileName);
                        if (asi.TimeStamp > newestChangeTimestampFromAutosaves)
                        {
                            newestChangeTimestampFromAutosaves = asi.TimeStamp;
                            newestasi = asi;
                        }
                    }

                    // The project is marked unmodified after the load-time hash updates, and the
                    // title is refreshed to match.
                    _currentProject.IsProjectModified = false;
                    setProjectNameInTitle(_currentProject.Name);

                    _currentProject.Ev_LoadingEvent("Load finished", Constants.Loading.LoadingFinished);

                    // The autosave prompt appears only when the newest autosave is later than the
                    // file's last write time recorded in openProject. Because Invoke blocks, dres
                    // holds the answer before it is tested.
                    if (newestChangeTimestampFromAutosaves > _loadedProjectStamp)
                    {
                        {
                            
                            DialogResult dres = DialogResult.No;
                            this.Invoke((MethodInvoker)(() => {
                                dres = SumoMessageBox.Show(
                                    LanguageSupport.Instance().Translate("@TR_GUI_LABEL_NEWERAUTOSAVE", newestasi.FileName),
                                    LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE"), MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Information);
                            }));
                            if (dres == DialogResult.Yes)
                            {
                                // _loadingFile must be cleared first or the openProject guard
                                // would drop the autosave. The current project is then closed on
                                // the UI thread, and the autosave opens only if closing succeeded;
                                // the return skips the final view setup.
                                this._loadingFile = false;
                                SumoLogger.LogInfo(LogCategory.GUI_OPERATION, "User choose to load autosave");
                                
                                this.Invoke((MethodInvoker)(() => {
                                    if (handleCloseProject(false))
                                        openProject(newestasi.FileName);
                                }));
                                return;
                            }
                        }
                    }

                }
                else
                    _currentProject.Ev_LoadingEvent("Load finished", Constants.Loading.LoadingFinished);


                
                // Final view setup on the UI thread. The category viewer includes Energy units
                // when the plant's Energy attribute is set. After zooming to fit, a zoom above 1
                // is reset to 1 around the board centre, so the view never opens magnified.
                this.Invoke((MethodInvoker)(() => {
                    try
                    {
                        if (_table.GetGlobalAttributeValue("Energy"))
                            dboard.FillCategoryViewer(ProcUnitType.Energy, ProcUnitType.Regular);
                        else
                            dboard.FillCategoryViewer(ProcUnitType.Regular);

                        _basicDrawingBoard.ZoomToPlantView();
                        if (_basicDrawingBoard.PlantView.Zoom > 1)
                        {
                            var newlMid =
                                _basicDrawingBoard.PlantView.TableCoords(_basicDrawingBoard.Width*0.5f,
                                                                         _basicDrawingBoard.Height*0.5f);
                            _basicDrawingBoard.PlantView.ZoomAt(newlMid.X, newlMid.Y, 1);
                        }
                        // Refreshes come back on here, after the zoom, and the label mode is
                        // applied from settings; errors in this block are only logged.
                        _basicDrawingBoard.DoNotRefresh = false;
                        _basicDrawingBoard.ForceBoundaryFix();
                        if (SumoSettings.WorkingTableSettings.UnitLabelVisible)
                            mi_switchtoGUInames_Click(this, EventArgs.Empty);
                        else
                            mi_switchtoSUMOnames_Click(this, EventArgs.Empty);

                    }
                    catch(Exception ex)
                    {
                        SumoLogger.LogException(ex);
                    }
                }));
              

            }
            catch (Exception ex)
            {
                // On any load failure refreshes are re-enabled, _forcedClear is set and
                // _loadingFile is cleared so another open can start. In PullExamples mode the
                // error is added to the project's issue list with priority 999999. Otherwise the
                // user is told and the project is closed.
                _basicDrawingBoard.DoNotRefresh = false;
                SumoLogger.LogException(ex);
                _forcedClear = true;
                _loadingFile = false;

                if (SumoSettings.GUISettings.PullExamples)
                    _currentProject?.ErrorManager.ErrorsList.Add(new BasicError(BasicErrorTypes.Error, ex.Message,
                                                                               ex.StackTrace, 999999));

                _currentProject?.Ev_LoadingEvent("Load aborted", Constants.Loading.LoadingFinished);
                if (!SumoSettings.GUISettings.PullExamples)
                {
                    this.Invoke((MethodInvoker)(() => {
                        SumoMessageBox.Show("Unable to open project:\n\n" + ex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        handleCloseProject(true);
                    }));
                }

                return;

            }
            // Reached only after a load without the autosave hand-over; in viewer mode the notes
            // are opened next.
            _loadingFile = false;
            if (_viewer)
            {
                this.Invoke((MethodInvoker)(() => mi_notes_Click(mi_notes, EventArgs.Empty)));
            }
        }

        /// <summary>
        /// Starts a save only when no save or autosave is recorded in SaveState; otherwise the user
        /// is told one is in progress.
        /// </summary>
        internal void mi_save_Click(object sender, EventArgs e)
        {
            if (SaveState == SaveState.None)
            {
                SetSaveEnabled(false);
                save(false, false);
            }
            else
            {
                SumoMessageBox.Show("Save is in progress");
            }
        }
        /// <summary>
        /// Records whether this is a save or an autosave in SaveState. A first save or a read-only
        /// location resets it and moves on to saveAs. Otherwise plugins save first and the factory
        /// saves as Email type when the SaveMSumo command-line option is set. A null project
        /// returns true with nothing written.
        /// </summary>
        private bool save(bool forClosure, bool autosave)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION,"Save");
            SaveState = (autosave) ? SaveState.AutoSave : SaveState.Save;
            try
            {
                if (_currentProject != null)
                {
                    if (_firstSave || SumoFileHandler.ReadonlyLocation(_currentProject.SumoFilePath))
                    {
                        SaveState = SaveState.None;
                        return saveAs(forClosure, SaveType.Normal, autosave);
                    }

                    foreach (var plugin in PluginList.Plugins)
                        plugin.Save(_currentProject.ProjectDataPath);

                    _projectFactory.Save(_currentProject, GlobalSumo.CommandLineArguments.SaveMSumo ? SaveType.Email : SaveType.Normal, forClosure, autosave);


                    SavedProject(_currentProject.SumoFilePath);
                    // An autosave leaves the modified flag set, so the project still counts as
                    // unsaved until a real save.
                    if (!autosave)
                        _currentProject.IsProjectModified = false;
                    setProjectNameInTitle(_currentProject.Name);

                    return true;
                }
                return true;

            }
            catch (Exception ex)
            {
                // Resetting SaveState lets later saves start; the waiting form is closed and false
                // tells callers the save failed.
                SaveState = SaveState.None;
                if (form_wff != null)
                    form_wff.Quit();

                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Unable to save project:\n\n" + ex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        /// <summary>
        /// DANGER!
        /// </summary>
        public void ForceSaveAndCrash(Exception oex)
        {
            // Marks the form as quitting, cancels the background expander and blanks the autosave
            // directory before the emergency save.
            _quiting = true;
            _backgroundExpander.CancelAsync();
            _autosavedir = "";

            // The message keys are built from shortReason; an OutOfMemoryException gives
            // "@ERROR_OUTOFMEMORY", "@ERROR_OUTOFMEMORY_NOPATH" or "@ERROR_OUTOFMEMORY_NOSAVE".
            bool isOutOfMemory = oex is OutOfMemoryException;
            string shortReason = oex is OutOfMemoryException ? "OUTOFMEMORY" : "UNHANDLEDEXCEPTION";
            string title = isOutOfMemory
                ? LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE_OUTOFMEMORY")
                : LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE");

            AutoSaveInfo asi = null;
            string logpath = "N/A";
            // If the log path or the project's AutoSaveInfo cannot be obtained, for example with
            // no current project, the NOPATH message is shown and the form closes without saving.
            try
            {
                logpath = SumoLogger.FilePath;
                asi = new AutoSaveInfo(_currentProject.Name);
            }
            catch (Exception)
            {
                SumoMessageBox.Show(
                    LanguageSupport.Instance().Translate("@ERROR_" + shortReason + "_NOPATH", INIManager.Instance.Value("AutoSave_Directory"), logpath),
                    title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            try
            {
                // Each plugin save is wrapped on its own, so one failing plugin neither stops the
                // others nor the project save.
                foreach (var plugin in PluginList.Plugins)
                {
                    try
                    {
                        plugin.Save(_currentProject.ProjectDataPath);
                    }
                    catch (Exception e)
                    {
                        SumoLogger.LogException(e);
                    }
                }
                // Writes the project to the autosave file with the autosave's save type and clears
                // the modified flag before closing the project, then shows where the save went and
                // where the log is.
                SaveState = SaveState.CrashSave;
                _projectFactory.SaveAs(_currentProject, asi.FileName, asi.SaveType, true, false);
                _currentProject.IsProjectModified = false;

                handleCloseProject(false);

                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_" + shortReason, asi.FileName, logpath), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                // Any failure in the emergency save shows the NOSAVE message; the form closes in
                // both cases.
                SumoMessageBox.Show(
                    LanguageSupport.Instance().Translate("@ERROR_" + shortReason + "_NOSAVE", asi.FileName, logpath),
                    title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Close();
        }

        /// <summary>
        /// Saves current project to new location.
        /// </summary>
        private bool saveAs(bool forClosure, SaveType defaultExt, bool forExport)
        {
            // Dialog_FileOk is attached so a read-only location is refused while the dialog is
            // still open. The filter index is one-based: Normal picks .sumo (1), Debug .dsumo (2)
            // and Email .msumo (3).
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, forExport ? "Save As": "Export");
            SaveState = SaveState.Save;
            SaveFileDialog fDialog = new SaveFileDialog();
            fDialog.FileOk += Dialog_FileOk;
            fDialog.Filter = "Sumo files (*.sumo)|*.sumo|Debug Sumo files (*.dsumo)|*.dsumo|Sumo files for email (*.msumo)|*.msumo";
            fDialog.FileName = _currentProject.Name;
            switch (defaultExt)
            {
                case SaveType.Debug:
                    fDialog.FilterIndex = 2;
                    break;
                case SaveType.Email:
                    fDialog.FilterIndex = 3;
                    break;
                default:
                    fDialog.FilterIndex = 1;
                    break;
            }
            // Starts in the current file's folder only when the project has a path and that folder
            // is not read-only.
            if (!String.IsNullOrEmpty(_currentProject.SumoFilePath) &&
                !SumoFileHandler.ReadonlyLocation(_currentProject.SumoFilePath))
            {
                fDialog.InitialDirectory = Path.GetDirectoryName(_currentProject.SumoFilePath);
            }
            if (fDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string projectName = _currentProject.Name;

                    SaveType dialogSaveType = SaveType.Normal;
                    // The save type follows the extension actually chosen, lower-cased so ".DSUMO"
                    // also counts, not defaultExt; any other extension saves as Normal.
                    String path = fDialog.FileName.ToLowerInvariant();
                    if (path.EndsWith(".dsumo"))
                    {
                        dialogSaveType = SaveType.Debug;
                    }
                    else if (path.EndsWith(".msumo"))
                    {
                        dialogSaveType = SaveType.Email;
                    }

                    // Read-only is checked again after the dialog closes; the method then resets
                    // SaveState, closes the waiting form and returns false without writing.
                    if (SumoFileHandler.ReadonlyLocation(fDialog.FileName))
                    {
                        SaveState = SaveState.None;
                        if (form_wff != null)
                            form_wff.Quit();
                        return false;
                    }

                    foreach (var plugin in PluginList.Plugins)
                        plugin.Save(_currentProject.ProjectDataPath);

                    // AutoSaveProjectDataPath takes the current data folder before SaveAs writes
                    // to the new location.
                    _currentProject.AutoSaveProjectDataPath = _currentProject.ProjectDataPath;
                    _projectFactory.SaveAs(_currentProject, fDialog.FileName, dialogSaveType, forClosure, forExport);
                    _firstSave = false;
                    // If SaveAs changed the project name, each autosave recorded in _autosaves is
                    // renamed to match.
                    if(projectName!=  _currentProject.Name)
                      foreach (AutoSaveInfo info in _autosaves)
                        info.Rename(_currentProject.Name);

                    SavedProject(_currentProject.SumoFilePath);
                    _currentProject.IsProjectModified = false;

                    // The title is updated only for an ordinary save-as, not when saving for
                    // closure or export.
                    if(!forClosure && !forExport)
                      setProjectNameInTitle(_currentProject.Name);

              
                    return true;
                }
                catch (Exception ex)
                {
                    // On failure the save state is reset, the waiting form closed and the save
                    // items re-enabled so the user can retry.
                    SaveState = SaveState.None;
                 
                    if (form_wff != null)
                        form_wff.Quit();
                    mi_save.Enabled = true;
                    mi_saveAs.Enabled = true;

                    SumoLogger.LogException(ex);
                    SumoMessageBox.Show("Unable to save project:\n\n" + ex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                // A cancelled dialog resets the same state and returns false, which save passes on
                // to its callers.
                SaveState = SaveState.None;
                if (form_wff != null)
                    form_wff.Quit();
                SetSaveEnabled(true);
                return false;
            }
        }

        /// <summary>
        /// Setting Cancel keeps the dialog open so the user can pick another location after the
        /// warning.
        /// </summary>
        private void Dialog_FileOk(object sender, CancelEventArgs e)
        {
            SaveFileDialog dlg = sender as SaveFileDialog;
            e.Cancel = SumoFileHandler.ReadonlyLocation(dlg.FileName);
            if (e.Cancel)
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SAVE_READONLYLOCATION"), LanguageSupport.Instance().Translate("SUMO"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// When called off the UI thread it re-invokes itself through Invoke, so the menu items are
        /// touched only on the UI thread.
        /// </summary>
        private void SetSaveEnabled(bool val)
        {
            if (InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => SetSaveEnabled(val)));
                return;
            }

            mi_saveAs.Enabled = mi_saveasemail.Enabled = mi_save.Enabled = true;
        }
        /// <summary>
        /// Same guard as Save; it always offers .sumo by default and saves neither for closure nor
        /// for export.
        /// </summary>
        private void mi_saveAs_Click(object sender, EventArgs e)
        {
            if (SaveState == SaveState.None)
            {
                SetSaveEnabled(false);
                saveAs(false, SaveType.Normal, false);
            }
            else
            {
                SumoMessageBox.Show("Save is in progress");
            }
        }

    }
}
