/*
 * Runs the main window's project lifecycle and startup: it closes the current project after an
 * optional save prompt, builds a fresh default project and wires it into every tab panel, finishes
 * manual saves and autosaves, and drives startup through window placement, the splash screen, the
 * license check and an optional command-line project load or test run. handleCloseProject tears
 * down the builder, engine, plant-wide checker, factory and project, then may call
 * createDefaultProject. That in turn calls Reinitialize and setProjectToTabs, so the panels end up
 * bound to the new _currentProject, _table and _engine. Many methods re-post themselves through
 * Invoke when called off the UI thread, so their control updates run on that thread. The license
 * result decides which save handlers are attached and whether the form runs in full, viewer or
 * demo mode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

using Sumo.Engine;
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Logic.SystemCodes.Commands;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Main {
	internal partial class MainForm : Form {

        /// <summary>
        /// A new save-as starts only when SaveState is None. _currentProject_SaveFinished sets it
        /// back to None and re-enables the save items that are disabled here.
        /// </summary>
        private void mi_saveasemail_Click(object sender, EventArgs e) {
            if (SaveState == SaveState.None) {
                SetSaveEnabled(false);
                saveAs(false, SaveType.Email, true);
            } else {
                SumoMessageBox.Show("Save is in progress");
            }
        }

        private void mi_closeProject_Click(object sender, EventArgs e) {
            // Passing true makes a successful close leave a new empty Unnamed project open rather
            // than no project at all.
            handleCloseProject(true);
        }

        private void mi_quit_Click(object sender, EventArgs e) {
            // Close raises FormClosing, which MainForm_OldShown hooks to MainForm_FormClosing.
            // Application.Exit then ends the message loops.
            Close();
            Application.Exit();
        }

        private void AnalyzeLanguage(string codedirectory) {
            LanguageSupport.Instance().AnalyzeCode(codedirectory);
        }

        /// <summary>
        /// The undo popup panel is hidden first, then the shared UndoManager performs an undo with
        /// a null argument.
        /// </summary>
        private void lb_undo_Click(object sender, EventArgs e) {
            pn_popupundo.Hide();
            UndoManager.Instance.Undo(null);

        }

        /// <summary>
        /// The about dialog is modal and owned by the main form, so the main window stays blocked
        /// until it closes.
        /// </summary>
        private void mi_about_Click(object sender, EventArgs e) {
            AboutForm a = new AboutForm();
            a.ShowDialog(this);
        }

        private void setProjectNameInTitle(string projectName) {
            if (InvokeRequired) {
                Invoke((MethodInvoker)(() => setProjectNameInTitle(projectName)));
                return;
            }

            string pnamedisplayed = string.IsNullOrEmpty(projectName) ? "Unnamed" : projectName;
            if (_currentProject.IsProjectModified) {
                Text = LanguageSupport.Instance().Translate("@TR_GUI_TITLE_UNSAVED", pnamedisplayed);
            } else {
                Text = LanguageSupport.Instance().Translate("@TR_GUI_TITLE_NORMAL", pnamedisplayed);
            }
            // The script and notes titles are registered through LanguageSupport.AddControl with
            // the key and the name suffix in one string. The core window title is set directly and
            // is not translated.
            LanguageSupport.Instance().AddControl(form_script, LanguageSupport.ControlText, "@TR_GUI_LABEL_SCRIPTFORM_TITLE" + " - " + pnamedisplayed);
            LanguageSupport.Instance().AddControl(form_notes, LanguageSupport.ControlText, "@TR_GUI_LABEL_NOTESFORM_TITLE" + " - " + pnamedisplayed);
            form_acw.Text = "Core Window" + " - " + pnamedisplayed;
        }

        /// <summary>
        /// Closes the current project and returns false if the user cancels, if saving fails or
        /// throws, or if a simulation is running while not quitting. True means the old project has
        /// been torn down, and with createNewOne a default project replaces it. The save prompt is
        /// skipped for unmodified projects, in demo mode, and when _forcedClear is set.
        /// </summary>
        private bool handleCloseProject(bool createNewOne) {
            //If any changes have been made
            if (_currentProject != null && _currentProject.IsProjectModified && !_demo) {
				DialogResult res2;
                //Check if we should close the engine first.
                if (_engine.IsRunning) {
                    //Engine is running
                    if (_quiting) {
                        //Show force quit dialog
                        DialogResult res = ForceQuitForm.Show(_engine);
                        // Cancel from the force-quit dialog aborts the close, Yes saves first, and
                        // any other answer continues quitting without saving.
                        if (res == DialogResult.Cancel) {
                            //User should handle it
                            return false;
                        }
                        if (res == DialogResult.Yes) {
                            //Save the project and stop if saving failed
                            try {
                                // Both a false result and an exception from save abort the close,
                                // so changes are not discarded after a failed save.
                                if (!save(true, false)) {
                                    return false;
                                }
                            } catch (Exception e) {
                                SumoMessageBox.Show("Unable to save project:\n\n" + e.Message, @"Error",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
						//User decides not to save, so continue with quitting the program.
                    } else {
                        //Engine is running but we are not quitting.
                        //Ask user to finish first
                        SumoMessageBox.Show(@"Please pause/finish the simulation before you try to open a new project",
						@"Simulation is running", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Returning here leaves the running simulation and the modified project
                        // untouched.
                        return false;
                    }
                } else {
                    //Engine is not running.
                    //Only show dialog if project isn't force cleared
                    if (!_forcedClear) {
                        //Ask user if he wants to quit
                        string prekey = @"@TR_GUI_QUIT_SAVE";
                        // A project with at least one entry in its error list gets the error
                        // variant of the prompt text.
                        if (_currentProject.ErrorManager.ErrorsList.Count > 0) {
                            prekey = @"@TR_GUI_QUIT_SAVE_ERRORS";
                        }
                        res2 = SumoMessageBox.Show(LanguageSupport.Instance().Translate(prekey), LanguageSupport.Instance().Translate("@TR_GUI_QUIT_TITLE"),
                            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                        // Yes saves first, No falls through and discards the changes, and Cancel
                        // aborts just below.
                        if (DialogResult.Yes == res2) {
                            //Save the project and stop if saving failed
                            try {
                                if (!save(true, false)) {
                                    return false;
                                }
                            } catch (Exception e) {
                                SumoMessageBox.Show("Unable to save project:\n\n" + e.Message, @"Error",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }

                        }
                        if (DialogResult.Cancel == res2) {
                            return false;
                        }
                    }
                }
            }

			// Everything from here runs for modified and unmodified projects alike. The flags are
			// reset before the builder is aborted and the engine is checked.
			_chartsOnOutputSetup = true;

			//Specify we are saving the file for the first time.
			_firstSave = true;

			//Stop running model builder
			_builder.Abort();

			//Handling stopping the engine if necessary
			if (_engine.IsRunning) {
                //We need to stop the engine first.
                if (_quiting) {
                    //Hard-quit the engine
                    _engine.Core.ForceQuit();
                } else {
                    //Can't stop nicely, ask user to finish manually.
                    SumoMessageBox.Show(@"Please pause/finish the simulation before you try to open a new project", @"Simulation is running",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // This second engine check also catches unmodified projects, which skipped the
                    // prompt block above. By this point the builder is aborted and the flags are
                    // reset, but the project itself is still open.
                    return false;
                }
            } else {
				//Make sure the engine doesn't have any models loaded.
				_engine.UnloadModel();
			}
            // EventHandling.ClearProject runs after the engine is stopped or unloaded and before
            // the plant is reset and the project is closed.
            EventHandling.ClearProject();

			// The plant-wide checker is restarted only when a new default project is created.
			// After a close without createNewOne it stays stopped.
			_plantwideChecker.Stop();
			//Make sure plant is cleaned
			if (_currentProject != null && _currentProject.Plant != null) {
				// NewDocument is called on the old plant with the old project, so the plant is
				// reset before its project is closed.
				_currentProject.Plant.NewDocument(_currentProject);
			}

			//Clear the project factory
			_projectFactory.Clear();

			//Close the current project
			if (_currentProject != null) {
                _currentProject.Close();
            }
			// _currentProject stays null until createDefaultProject or a load assigns it again.
			// setProjectNameInTitle dereferences it without a null check.
			_currentProject = null;

			// The two branches differ: on the invoked path GC.Collect runs even when no new
			// project is made, while on the direct path it runs only with createNewOne.
			if (InvokeRequired) {
				Invoke((MethodInvoker)(() => {
                    //Collect the trash

                    GC.Collect();

                    if (createNewOne) {
                        createDefaultProject();
                        _plantwideChecker.Start();
                    }
                    // The zoom bar returns to 0 whether or not a new project is created.
                    _zoombar.Value = 0;
                    Refresh();
                }));
			} else {
                if (createNewOne) {
                    //Collect the trash
                    GC.Collect();
                    createDefaultProject();
                    _plantwideChecker.Start();
                }
                _zoombar.Value = 0;
                Refresh();
            }

			return true;
		}
		/// <summary>
		/// Creates the "Unnamed_plant" project from the factory and wires it into the form. It
		/// enables the tabs, hooks the save-finished callback, binds the drawing board once, loads
		/// the note and class templates, and reinitialises every panel. It then applies the model
		/// options through the undo manager and clears the undo history and the modified flags, so
		/// the new project starts clean.
		/// </summary>
		private void createDefaultProject() {
			if (InvokeRequired) {
				Invoke((MethodInvoker)(() => createDefaultProject()));
				return;
			}
			// Clearing _forcedClear means a later close of this project shows the save prompt
			// again once it is modified.
			_forcedClear = false;

            //Make the menu and tabs accesible
            tp_drawingboard.Enabled = true;
            tp_modelsetup.Enabled = true;
            tp_plantwide.Enabled = true;
            tp_input.Enabled = true;
            tp_inputconstants.Enabled = true;
            tp_monitor.Enabled = true;
            
			tc.ResetMap();

            //Create the project
            _currentProject = _projectFactory.Create("Unnamed_plant");
            // The callback is registered on each newly created project, so every save of it ends
            // in _currentProject_SaveFinished.
            _currentProject.SaveFinished.RegisterProject(_currentProject_SaveFinished);
            _currentProject.SystemCodeMD5Check = _systemcode.MD5Check;

            // _table is the plant that the drawing board and every panel are initialised with
            // below and in Reinitialize.
            _table = _currentProject.Plant;
			//Setup the drawingboard
			if (needinit) {
                // The drawing board and its events are bound only for the first project. needinit
                // then stays false, so later projects don't rebind the board here or add its
                // events a second time.
                _basicDrawingBoard.Init(_table);
                initBoardEvents(_table);
				needinit = false;
            }

            //Load and setup the information from settings
            string classpath = _settings.GetClassTemplateFilePath();
            string noterft = _currentProject.Environment.Settings.GetNoteTemplate();

            // The note template from the project's settings goes both into the plant setup and
            // into the notes form, so both start with the same text.
            _currentProject.Environment.PlantSetup.SetNoteRtf(noterft);
            form_notes.SetText(noterft, true);
            // The class template is attached only when its file exists; otherwise no plant-wide
            // code file is set here.
            if (SumoFileHandler.Exists(classpath)) {
                _currentProject.SetPlantWideCodeFile(classpath);
            }



            //Init all panels with the project
            Reinitialize();
            

            //Set title properly
            setProjectNameInTitle(_currentProject.Name);

            //Select the graphics tab
            setProjectToTabs(_currentProject);

            //Perform the systemcode updates
            _systemcode.ModelOptions.Init(_currentProject);
            // Each model option is applied as a ChangeModelOptionCommand with its current Selected
            // value, run through the undo manager against the new project. The Clear that follows
            // removes these steps, so the user cannot undo them.
            foreach (ModelOptionTable i in _systemcode.ModelOptions.List) {
                UndoManager.Instance.Execute(new ChangeModelOptionCommand(_currentProject, i, i.Selected));
            }

            UndoManager.Instance.Clear();

            //Not modified
            _currentProject.IsPlantModified = false;
            // Both flags are cleared after the option commands have run, so the new project counts
            // as unmodified and closing it raises no save prompt.
            _currentProject.IsProjectModified = false;

            //Deselect the drawingboard and other tabs
            dboard.PanelSelected = false;
            msetup.PanelSelected = false;
            plantwide.PanelSelected = false;
            inputsetup.PanelSelected = false;
            inputconstants.PanelSelected = false;
            monitor.PanelSelected = false;
            sim.PanelSelected = false;

            //Hide all pages
            tc.HideAllPages();
        }

		/// <summary>
		/// Runs when a manual save or an autosave ends. While quitting, it only closes the wait
		/// form and resets SaveState, without moving to the UI thread. Otherwise, on the UI thread,
		/// it reports the result for each kind of save and offers a retry for failed manual saves
		/// through e.Retry. After autosaves it deletes the autosave directory, and in the end it
		/// resets SaveState, closes the wait form and re-enables saving.
		/// </summary>
		private void _currentProject_SaveFinished(object sender, Support.EventArguments.SaveEventArgs e) {
            SumoLogger.LogDebug(LogCategory.SAVE, "Save finished");

            // The quitting check comes before the thread check, so in that case form_wff.Quit is
            // called on whichever thread raised the event.
            if (_quiting) {
                if (form_wff != null) {
                    form_wff.Quit();
                }
                SaveState = SaveState.None;
                return;
            }

            if (InvokeRequired) {
                SumoLogger.LogDebug(LogCategory.SAVE, "Save finished - invoke required.");
                Invoke((MethodInvoker)(() => _currentProject_SaveFinished(sender, e)));
                return;
            }

            SumoLogger.LogDebug(LogCategory.SAVE, "Save finished - running last touches.");

            // A failed manual save leaves the project marked modified, so handleCloseProject still
            // offers to save it.
            if (!e.Succeed && SaveState == SaveState.Save) {
                _currentProject.IsProjectModified = true;
            }

            if (e.Succeed) {
                // Any SaveState other than Save is treated as an autosave in the branches below.
                if (SaveState == SaveState.Save) {
                    TextBroadcaster.Broadcast(this, this, Support.EventArguments.BroadCastType.StatusTemp,
                        LanguageSupport.Instance().Translate("@TR_STATUS_SAVESUCCEED", _currentProject.SumoFilePath));
                } else {
                    TextBroadcaster.Broadcast(this, this, Support.EventArguments.BroadCastType.StatusTemp,
                        LanguageSupport.Instance().Translate("@TR_STATUS_AUTOSAVESUCCEED", _currentProject.AutoSaveFilePath));

                    try {
                        // After a successful autosave the autosave directory is removed. Any
                        // exception is only logged, so cleanup never stops the completion steps
                        // below.
                        if (!string.IsNullOrEmpty(_autosavedir)) {
                            SumoFileHandler.DeleteDirectory(_autosavedir, true);
                        }
                    } catch (Exception exc) {
                        SumoLogger.LogException(exc);
                    }
                }
            } else {
                if (SaveState == SaveState.Save) {
                    if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SAVE_MESSAGE"), LanguageSupport.Instance().Translate("@ERROR_SAVE_TITLE"),
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry) {
                        // Returning early skips the reset at the end, so SaveState stays Save and
                        // the save items stay disabled while the retry request goes back through
                        // e.
                        e.Retry = true;
                        return;
                    }
                } else {
                    TextBroadcaster.Broadcast(this, this, Support.EventArguments.BroadCastType.StatusTemp,
                        LanguageSupport.Instance().Translate("@TR_STATUS_AUTOSAVEFAILED", _currentProject.AutoSaveFilePath));
                    try {
                        // A failed autosave also removes the autosave directory. Errors are logged
                        // and ignored.
                        SumoFileHandler.DeleteDirectory(_autosavedir, true);
                    } catch (Exception exc) {
                        SumoLogger.LogException(exc);
                    }
                }
            }

            // Resetting to None lets mi_saveasemail_Click start a new save.
            SaveState = SaveState.None;
            if (form_wff != null) {
                form_wff.Quit();
            }
            SetSaveEnabled(true);
            SumoLogger.LogDebug(LogCategory.SAVE, "Save finished - finished.");
        }

		/// <summary>
		/// Rebuilds every tab panel for the current _table, _engine and _currentProject. Panels are
		/// cleared on every call after the first, plant view events are suppressed during Init,
		/// model options are re-read from the project, and each loaded plugin receives the new
		/// project.
		/// </summary>
		private void Reinitialize() {
			if (InvokeRequired) {
				Invoke((MethodInvoker)(() => Reinitialize()));
				return;
			}

			//clear all the panels
			if (_initialized) {
                // The _initialized guard skips ClearControl on the very first call, before any
                // panel has been initialised.
                dboard.ClearControl();
                msetup.ClearControl();
                inputsetup.ClearControl();
                inputconstants.ClearControl();
                sim.ClearControl();
                monitor.ClearControl();
                plantwide.ClearControl();
            }

            //Prevent updates
            _basicDrawingBoard.PlantView.DisableEvents = true;

            _initialized = true;

            //Init with new sumo file
            _systemcode.ModelOptions.Init(_currentProject);

            dboard.Init(_table);
            msetup.Init(_table, _engine, null);
            plantwide.Init(_table, _settings);
            inputsetup.Init(_table, _engine);
            inputconstants.Init(_table, _engine);
            sim.Init(_table, _engine);
            monitor.Init(_table, _settings, _engine);

            // Plugins are initialised after all built-in panels and receive the project rather
            // than the plant.
            foreach (ISumoPlugin p in PluginList.Plugins) {
                p.Init(_currentProject);
            }

            //Allow updates
            _basicDrawingBoard.PlantView.DisableEvents = false;
        }

        /// <summary>
        /// Makes the given project current by taking its plant and engine. It copies the view
        /// options from the menu check states and settings into the shared working-table settings,
        /// hands the project to the tab panels, and raises a tab selection for the first tab.
        /// </summary>
        private void setProjectToTabs(BasicProject project) {
            if (InvokeRequired) {
                Invoke((MethodInvoker)(() => setProjectToTabs(project)));
                return;
            }

            _currentProject = project;
            _table = _currentProject.Plant;
            // From here on the engine checks in handleCloseProject act on this project's engine.
            _engine = _currentProject.Engine;
			SumoSettings.WorkingTableSettings.ShowPipeNames = mi_pipenames.Checked;
            SumoSettings.WorkingTableSettings.ShowProcUnitNames = mi_showProcUnitnames.Checked;
            SumoSettings.WorkingTableSettings.ShowConnCircles = _settings.GetDefaultShowConnectorCircles();

            // The model label keeps its previous text when the plant has no global model.
            if (_table != null && _table.GlobalModel != null) {
                lb_model.Text = _table.GlobalModel.Name;
            }
            //setup tabs
            inputconstants.Project = project;
            msetup.Project = project;
            monitor.Project = project;
            sim.Project = project;
            plantwide.Project = project;

			if(_basicDrawingBoard != null && _basicDrawingBoard.PlantView != null) {
				// The zoom is passed to the status manager only once the drawing board and its
				// plant view exist.
				_statusMgr.SetZoom(_basicDrawingBoard.PlantView.Zoom);
            }
			
			// The synthetic event goes through the same handler as a user's tab click. The value
			// that differs between the branches, 5 or 0, is the tab to open, and _viewer is set by
			// handleLicense.
			if (_viewer) {
				//Viewer will set the simulation tab as the first tab.
				tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 5, tc.SelectedTabIndex, true));
            } else {
                //Otherwise the drawingboard is the first tab.
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 0, tc.SelectedTabIndex, true));
			}

		}
		
        /// <summary>
        /// Does its work only while form_splash is null, and MainForm_OldShown later unsubscribes
        /// it. It places the window, then hides it and shows the splash on the same screen. The
        /// splash is modal except in test mode, so this handler normally blocks until the splash
        /// closes.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e) {
			//Puts these options off until the shown event, to prevent painting of the form secretly in the background.
			//Which resulted in issues on multiple or non-primary screens.
			if(form_splash == null) {
                //Position the window if no specific position was given in the command line.
                if(GlobalSumo.CommandLineArguments.MainRect.Size.Height == 0) {
				    //Maximizing main form on proper screen
				    Screen s = Screen.FromControl(this);
				    // A zero height in the command-line rectangle means no position was given, so
				    // the form fills the working area of its current screen. For example, a
				    // 1920x1040 working area gives a 1920x1040 form at that area's origin.
				    Height = s.WorkingArea.Height;
				    Width = s.WorkingArea.Width;
				    Location = s.WorkingArea.Location;
                } else {
                    Top = GlobalSumo.CommandLineArguments.MainRect.Top;
                    Left = GlobalSumo.CommandLineArguments.MainRect.Left;
                    Width = GlobalSumo.CommandLineArguments.MainRect.Width;
                    Height = GlobalSumo.CommandLineArguments.MainRect.Height;
                    // The window state from the command line is applied after the bounds, so a
                    // maximized state overrides the given size on screen.
                    WindowState = GlobalSumo.CommandLineArguments.MainWindowState;
                }

                //Hide form to create illusion of splash screen on location
                Visible = false;

				//Forms trick
                form_loading = new LoadingForm(Screen.FromControl(this), null, true);

                //Show splash screen
                form_splash = new LoadingForm(Screen.FromControl(this), ImageCache.LongLogo, true);
                // The real initialisation is deferred from the splash's Load event to a timer
                // tick, so it runs inside the splash's message loop after the splash appears.
                form_splash.Load += form_splash_Load;
                if (GlobalSumo.CommandLineArguments.TriggerTest) {
                    // In test mode the splash is shown modeless, so this handler returns instead
                    // of blocking in a modal loop.
                    form_splash.Show();
                } else {
                    form_splash.ShowDialog();
                }
            }
        }

		private void form_splash_Load(object sender, EventArgs e) {
			// A WinForms Timer fires on the UI thread, here after its default 100 ms interval.
			// splashInit_Tick stops and disposes it on the first tick, which makes it one-shot.
			Timer tmp = new Timer();
            tmp.Tick += splashInit_Tick;
            tmp.Start();
        }

		private void splashInit_Tick(object sender, EventArgs e) {
			Timer tmp = (Timer)sender;
            tmp.Stop();
            tmp.Dispose();
            // SplashInit runs after the timer is disposed, so it cannot be triggered a second time
            // by this timer.
            SplashInit();
		}

		/// <summary>
		/// Passes a progress text with a value of -1 to the splash. Once form_splash is null, calls
		/// are ignored.
		/// </summary>
		private void SplashInfo(string info) {
			if (form_splash != null) {
                form_splash.project_LoadingEvent(this, new Support.EventArguments.ProgressEventArgs(info, -1));
                // Refresh repaints the splash right away, so the text appears even while the UI
                // thread is busy with initialisation.
                form_splash.Refresh();
            }
        }

		/// <summary>
		/// Continues startup after the splash: it hooks FormClosing, unhooks the Shown handler so
		/// it won't run again, closes the splash and runs the license check, exiting the
		/// application if the license is refused. In test mode, or when an existing project file is
		/// given, a 100 ms _loadtimer defers the test run or project load to _loadtimer_Tick.
		/// </summary>
		public void MainForm_OldShown() {
            //We start the applications shown logic
            FormClosing += MainForm_FormClosing;
            Shown -= MainForm_Shown;
            form_splash.Close();

            //Handle the license
            if (!handleLicense()) {
                //User chose not to use the program, close directly.
                Close();
                // Under Mono a form closed before the message loop runs does not end Application.Run;
                // the thread's message loop and the application are ended here so the exit goes through.
                Application.ExitThread();
                Application.Exit();
                return;
            }
            // Test mode ignores any project argument; _loadtimer_Tick runs the plugin test instead
            // of opening a file.
            if (GlobalSumo.CommandLineArguments.TriggerTest) {
                _loadtimer.Interval = 100;
                _loadtimer.Tick += _loadtimer_Tick;
                _loadtimer.Start();
                return;
            }

			if (!string.IsNullOrEmpty(GlobalSumo.CommandLineArguments.OpenProject)) {
                //Create a new project if requested
                if (GlobalSumo.CommandLineArguments.OpenProject == "-new") {
					// "-new" only selects the first tab, and no load is scheduled.
					tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 0, tc.SelectedTabIndex, true));
                } else {
                    //Make sure the file exists
                    if (!SumoFileHandler.Exists(GlobalSumo.CommandLineArguments.OpenProject)) {
                        SumoMessageBox.Show("Unable to open project: " + GlobalSumo.CommandLineArguments.OpenProject, "Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // A missing file shows an error and leaves the application running with
                        // the current project.
                        return;
                    }

                    // The load starts from the message loop 100 ms after this method returns, not
                    // inside the startup call.
                    _loadtimer.Interval = 100;
                    _loadtimer.Tick += _loadtimer_Tick;
                    _loadtimer.Start();
                }
            }
        }

		/// <summary>
		/// Shows the process working set in the status strip and keeps the peak seen at any tick.
		/// For example, a reading of 300 with _maxmemory at 200 raises the peak to 300, and a later
		/// reading of 250 leaves it at 300.
		/// </summary>
		private void _performanceTimer_Tick(object sender, EventArgs e) {
            _memory = System.Environment.WorkingSet;
			if (_memory > _maxmemory) {
                _maxmemory = _memory;
            }

            ts_log.Text = "RAM: " + _memory / _mega + " Max: " + _maxmemory / _mega + " E: " + _expanding;
        }

		private void _loadtimer_Tick(object sender, EventArgs e) {
            // Stopping first makes the tick one-shot. The timer is disposed and set to null at the
            // end, so it cannot fire again.
            _loadtimer.Stop();
			//If TriggerTest is toggled, we'll start that one instead

			if(GlobalSumo.CommandLineArguments.TriggerTest) {
                PluginList.Testing.Execute(GlobalSumo.CommandLineArguments.SingleTest, GlobalSumo.CommandLineArguments.TestHasSteady);
            } else {
                openProject(GlobalSumo.CommandLineArguments.OpenProject);
            }
            _loadtimer.Dispose();
            _loadtimer = null;
        }

		/// <summary>
		/// Starts the save timer every time, but starts the autosave timer only when the INI turns
		/// autosave on with a positive interval. For example, AutoSave_Interval 300000 with
		/// AutoSave_On true ticks every 300000 ms, while an interval of 0 leaves autosave off.
		/// </summary>
		private void SetupAutosave() {
			tm_saveTimer.Start();
			int auinterval = INIManager.Instance.GetInteger("AutoSave_Interval");
			bool auon = INIManager.Instance.GetBoolean("AutoSave_On");

			if (auinterval > 0 & auon) {
                tm_autosave.Interval = auinterval;
                tm_autosave.Start();
            }
        }

		/// <summary>
		/// Checks the license and configures the form for the result, returning false only when the
		/// application should close. If the core failed to load, it returns true with the save and
		/// open handlers removed. Otherwise the license path comes from the command-line override
		/// or the registry. A missing path, a missing file or an invalid license opens
		/// NoLicenseWindow, and the resulting Full, Viewer or Demo mode is then applied.
		/// </summary>
		private bool handleLicense() {
            if (!_engine.Core.CoreLoaded) {
                SumoMessageBox.Show(@"Sumo failed to load the core. This means you won't be able to load or save projects " +
                "and you won't be able to simulate.\nPlease contact support@vendor.example.");
                _nocompile_forced = true;
                _welcome.SetLicenseInfo("Failed to load Core");
                // With their Click handlers removed, these menu items do nothing when clicked.
                mi_save.Click -= mi_save_Click;
                mi_saveAs.Click -= mi_saveAs_Click;
                mi_saveasemail.Click -= mi_saveasemail_Click;
                mi_openProject.Click -= mi_openProject_Click;

                SetSaveEnabled(false);
                mi_openProject.Enabled = false;
                // Returning true keeps the application open, but without loading, saving or
                // simulating.
                return true;
            }

			
            // A command-line override takes precedence over the License value under the settings'
            // HKCU prefix plus PATHS. Registry.GetValue returns null if the key or the value is
            // absent, which leads to the no-license window.
            string licensepath = string.IsNullOrEmpty(GlobalSumo.CommandLineArguments.LicenseOverride)
                ? (string)Registry.GetValue(_settings.RegistryPrefixHKCU + "PATHS", "License", null) : GlobalSumo.CommandLineArguments.LicenseOverride;
            _welcome.SetLicenseInfo("Checking license...");
            // The machine code is shown in tb_machinecode and passed to each NoLicenseWindow call
            // below.
            string code = _engine.Core.CSumo_License_Machine_Identification_Code();
            tb_machinecode.Text = code;

			LicenseResult r = LicenseResult.Close;
			// An override license is checked directly, and if it is refused the program closes
			// without showing the license window.
			if (!string.IsNullOrEmpty(GlobalSumo.CommandLineArguments.LicenseOverride)) {
                r = NoLicenseWindow.CheckLicense(_engine.Core, _settings.RegistryPrefixHKCU, licensepath);
                if (r == LicenseResult.Close) {
                    return false;
                }
            } else if (string.IsNullOrEmpty(licensepath)) {
                r = NoLicenseWindow.Show(@"@TR_LICENSE_NOLICENSE", code, _engine.Core, _settings.RegistryPrefixHKCU, false);
            } else if (!SumoFileHandler.Exists(licensepath)) {
                r = NoLicenseWindow.Show(@"@TR_LICENSE_NOFILE", code, _engine.Core, _settings.RegistryPrefixHKCU, false);
            } else {
                r = NoLicenseWindow.CheckLicense(_engine.Core, _settings.RegistryPrefixHKCU, licensepath);
                if (r == LicenseResult.Close) {
                    int err = _engine.Core.CSumo_License_Get_ErrorCode();
                    // The core's error code is appended to the key, so error 3 looks up
                    // @TR_LICENSE_NOTVALID3.
                    r = NoLicenseWindow.Show(@"@TR_LICENSE_NOTVALID" + err, code, _engine.Core, _settings.RegistryPrefixHKCU, false);

                }
            }

			// The loop handles one license result per pass. Only the Demo branch sets runagain,
			// when the user asks to enter a license, and the new result from NoLicenseWindow is
			// then handled on the next pass.
			bool runagain = true;
            while (runagain) {
                runagain = false;
                switch (r) {
                    case LicenseResult.Full:
                    case LicenseResult.Viewer:
                        // Full and Viewer are the only results that attach the save, save-as,
                        // email-save and autosave tick handlers in this method.
                        _demo = false;
                        _basicDrawingBoard.DemoMessage = false;
                        mi_save.Click += mi_save_Click;
                        mi_saveAs.Click += mi_saveAs_Click;
                        mi_saveasemail.Click += mi_saveasemail_Click;
                        tm_autosave.Tick += tm_autosave_Tick;


                        string licenceend = _engine.Core.CSumo_License_Get_EndDate();
                        // DateTime.MinValue means there is no usable end date: the raw core string
                        // is shown and no expiry warning is given.
                        DateTime licencedate = SumoConverter.FromCoreDate(licenceend);

                        string lt = _engine.Core.CSumo_License_Get_LicenseType();
                        // The license type text picks the welcome message. "Permanent License"
                        // skips the expiry check entirely, and "Network License" selects the
                        // network wording.
                        if (lt.Contains("Permanent License")) {
                            _welcome.SetLicenseInfo("@TR_LICENSE_VALID_PERMANENT");
                        } else {
                            if (licencedate != DateTime.MinValue) {
                                TimeSpan timeleft = licencedate - DateTime.Now;
                                // Warns when fewer than 30 days remain. An end date 12.5 days away
                                // shows 12 because TimeSpan.Days truncates, and an expired date
                                // gives a negative count and still warns.
                                if (timeleft < TimeSpan.FromDays(30)) {
                                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_ABOUTTOEXPIRE", timeleft.Days.ToString()),
                                        LanguageSupport.Instance().Translate("@TR_LICENSE_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                            string texttoshow = "@TR_LICENSE_VALID_NORMAL";
                            if (lt.Contains("Network License")) {
                                texttoshow = "@TR_LICENSE_VALID_NETWORK";
                            }
                            if (licencedate == DateTime.MinValue) {
                                _welcome.SetLicenseInfo(texttoshow, licenceend);
                            } else {
                                _welcome.SetLicenseInfo(texttoshow, licencedate.ToShortDateString());
                            }
                        }

                        // Viewer mode disables the drawing board, model setup and plant-wide tabs.
                        // The same _viewer flag makes setProjectToTabs open the simulation tab.
                        _viewer = r == LicenseResult.Viewer;
                        tp_drawingboard.Enabled = !_viewer;
                        tp_modelsetup.Enabled = !_viewer;
                        tp_plantwide.Enabled = !_viewer;
                        //Fix tabcontrol
                        FixTabControl();
                        tc.Refresh();

						// Autosave is set up only on this path; demo mode and a failed core never
						// start the save timers here.
						SetupAutosave();
                        break;
                    case LicenseResult.Demo:
                        DateTime dd = SumoConverter.FromCoreDate(_engine.Core.CSumo_License_Get_EndDate());
                        _welcome.SetLicenseInfo("@TR_LICENSE_VALID_DEMO", dd.ToShortDateString());

                        // Demo mode disables saving and both simulation report buttons, and _demo
                        // makes handleCloseProject skip the save prompt.
                        SetSaveEnabled(false);
                        SimulateButton bt = sim.bt_sreport;
                        sim.bt_dreport.Enabled = false;
                        bt.Enabled = false;
                        mi_save.Enabled = false;
                        mi_saveAs.Enabled = false;
                        mi_saveasemail.Enabled = false;
                        _demo = true;
                        _basicDrawingBoard.DemoMessage = true;

                        // Answering Yes reopens the license window and sends its result round the
                        // loop again. A valid license then applies the Full or Viewer setup, while
                        // Close exits through the default branch.
                        if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_DEMO_POPUP", dd.ToShortDateString()),
                            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes) {
                            runagain = true;
                            r = NoLicenseWindow.Show(@"@TR_LICENSE_NOLICENSE", code, _engine.Core, _settings.RegistryPrefixHKCU, false);
                        }
                        break;
                    default:
                        // Currently: Close. This is used if a license is not found or the user clicks 'Close' (or the cross) on the window.
                        return false;
                }
            }

			// Calls the tab base resize handler directly before reporting success.
			tp_base_Resize(this, EventArgs.Empty);
            return true;
        }
		/// <summary>
		/// Engine has finished simulating
		/// </summary>
		private void _engine_SimulationFinished(object sender, EventArgs e) {
                // Acts only when an autosave was missed. With autosave on, the timer is restarted
                // on the UI thread with a 1 ms interval, so the skipped autosave runs right after
                // the simulation ends.
                if (_autosavemissed) {
                    SumoLogger.LogInfo(LogCategory.GUI_OPERATION, "Simulation finished, restarting autosave");
                    if (INIManager.Instance.GetBoolean("AutoSave_On")) {
                        Invoke((MethodInvoker)(() => {
                            tm_autosave.Stop();
                            tm_autosave.Interval = 1; //Become active straight away, but don't stop since timer still needs to initialize
                            tm_autosave.Start();
                        }));
                    }
                }
            }
        }
}
