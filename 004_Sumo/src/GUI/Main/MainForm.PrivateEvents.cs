/*
 * Runs the main window's periodic autosave, its one-time GUI startup, the recent-project context
 * menus and the zoom, unit-system, DPI, license and closing handlers. Autosave writes the project
 * to a freshly generated data directory and keeps a bounded queue of autosaves, oldest first.
 * SaveState is shared with the closing handler: autosave sets it before writing, and closing waits
 * while it is not None. MainForm_OldLoad wires panels, palettes, undo events, unit-system items,
 * DPI handlers and plugins in a fixed order. Later steps rely on earlier ones, such as the
 * unit-system items existing before the change handler is registered.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Examples;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using System.Data;

using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Engine;

using Sumo.Support.Undomanager;
using Sumo.GUI.Main;
using Sumo.SumoExport;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Charts;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;

namespace Sumo.GUI.Main
{
	internal partial class MainForm
	{
		/// <summary>
		/// The checks run in this order: reconfigure the timer, then stop if autosave is off, the
		/// project is unmodified, the engine is running, or a save is already under way.
		/// </summary>
		private void tm_autosave_Tick(object sender, EventArgs e)
		{
			// An interval of 1 ms or less counts as not yet configured, so SetupAutosave runs
			// before any other check.
			if (tm_autosave.Interval <= 1)
				SetupAutosave();

			if (!INIManager.Instance.GetBoolean("AutoSave_On")) return;
			if (!_currentProject.IsProjectModified) { SumoLogger.LogInfo(LogCategory.SAVE, "Autosaved skipped because project is saved"); return; }
			// _autosavemissed records that a save was skipped because of a running simulation. It
			// is cleared only after a successful autosave further down.
			if (_engine.IsRunning) { SumoLogger.LogInfo(LogCategory.SAVE, "Autosaved missed because simulation is running"); _autosavemissed = true; return; }

			if (SaveState == SaveState.None)
			{
				SumoLogger.LogDebug(LogCategory.SAVE, "Autosaving");
				try
				{
					// Setting the state before any file work makes overlapping ticks take the
					// "saving already" branch. It also makes FormClosing show its wait dialog.
					SaveState = SaveState.AutoSave;

					// Each autosave gets a newly generated data directory. _autosavedir keeps it
					// as the target for the plantwide file copies.
					_currentProject.AutoSaveProjectDataPath = GlobalSumo.GenerateProjectDataDirectory();
					_autosavedir = _currentProject.AutoSaveProjectDataPath;

					_projectFactory.CreateFolderStructure(_currentProject.AutoSaveProjectDataPath);

					// special case : copy excel template, epcfiles

					string filepath = Path.Combine(_currentProject.ProjectDataPath, "plantwide.xlsx");
					// The plantwide spreadsheet and epc files are copied only when they exist in
					// the current data directory, overwriting any copy already there.
					if (File.Exists(filepath))
						SumoFileHandler.Copy(filepath, Path.Combine(_autosavedir, "plantwide.xlsx"), true);

					filepath = Path.Combine(_currentProject.ProjectDataPath, "plantwide.epc");
					if (File.Exists(filepath))
						SumoFileHandler.Copy(filepath, Path.Combine(_autosavedir, "plantwide.epc"), true);

					// Plugins write their own data into the autosave directory before the project
					// file itself is saved.
					foreach (var plugin in PluginList.Plugins)
						plugin.Save(_currentProject.AutoSaveProjectDataPath);

					SumoFileHandler.CreateLocalDirectory(INIManager.Instance.Value("AutoSave_Directory"), false);
					var autosave = new AutoSaveInfo(_currentProject.Name);

					_projectFactory.SaveAs(_currentProject, autosave.FileName, autosave.SaveType, false, true);
                    _autosaves.AddLast(autosave);

					SumoLogger.LogInfo(LogCategory.SAVE, "Autosave to " + autosave.FileName);

					// New autosaves are appended at the end, so the front holds the oldest. With
					// AutoSave_Count 3 and four entries, the first is deleted from disk and
					// dropped. A count of 0 or less removes every entry, including the one just
					// written.
					while (_autosaves.Count > INIManager.Instance.GetInteger("AutoSave_Count"))
					{
						_autosaves.First.Value.Delete();
                        _autosaves.RemoveFirst();
					}
					_autosavemissed = false;
				}
				catch (Exception ex)
				{
					// Returning to None lets later ticks try again after a failure.
					SaveState = SaveState.None;
					SumoLogger.LogException(ex);
					SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_AUTOSAVE_FAILED", ex.Message), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else 
			{
				SumoLogger.LogDebug(LogCategory.SAVE, "Autosave skipped because we're saving already");
			}

		}

		/// <summary>
		/// Outside design mode, builds the whole GUI in dependency order: model options before
		/// model setup, process palette before NewPlantwide, menu items before their change
		/// handler. The status manager reset and the GUILoaded event at the end run even in design
		/// mode.
		/// </summary>
		private void MainForm_OldLoad()
		{
			if (!this.DesignMode)
			{
				SplashInfo("Polishing GUI");

				tc.Base = tp_base;
				EventArgs evargs = EventArgs.Empty;
				// Calls the resize handler once directly, so the tab control is laid out on its
				// new base before the panels are initialized.
				tp_base_Resize(this, evargs);

				mi_debug.Visible = GlobalSumo.CommandLineArguments.DebugMode;
				mi_language.Visible = false;

				// Zoombar
				_zoombar.AutoSize = false;
				// The bar spans -100 to 100. ZoomBarToZoomFactor maps this to zoom factors 0.05 to
				// 8.0, with 0 meaning 1.0.
				_zoombar.Height = 16;
				_zoombar.Minimum = -100;
				_zoombar.Maximum = 100;
				_zoombar.ValueChanged += _zoombar_ValueChanged;
				_zoombar.TickFrequency = 100;
				_zoombar.SmallChange = 10;
				_zoombar.LargeChange = 50;
				ss.Items.Add(new ToolStripControlHost(_zoombar));

				// Apply user settings
				ApplyUserSettings();

				SetupLanguage();

				SplashInfo("Loading Examples");
				_examples.LoadExamples(_settings.InstallPath + "/Examples", _settings.GetBuildFolderPath() + "/Viewed Examples");

				// The click handler looks the example up by the item's string form, which for a
				// ToolStripItem is its Text, here the example Name.
				foreach (Example ex in _examples.Examples.Values)
				{
					ToolStripItem mi = new ToolStripMenuItem();
					mi.Text = ex.Name;
					mi.Click += mi_examples_Click;
					this.mi_examples.DropDownItems.Add(mi);
				}

				_welcome.SetExamples(_examples);
				_table.GlobalModelChanged.RegisterPermanent(_table_GlobalModelChanged);

				SplashInfo("Initializing Model Options");
				_systemcode.ModelOptions.Init(_currentProject);
				// Model option labels get a click handler now. They are inserted into the status
				// strip later, after lb_model.
				foreach (ModelOptionTable mot in _systemcode.ModelOptions.List)
				{
					if (mot.StatusLabel != null)
						mot.StatusLabel.Click += new EventHandler(lb_model_Click);
				}

				SplashInfo("Initializing Global Models");
				msetup.ClearControl();
				msetup.Init(_table, _engine, _systemcode.ModelOptions);
				_table.ModelPalette.Environment = _currentProject.Environment;
				_table.ModelPalette.LoadPalette(_settings.GetModelBaseFolderPath());
				assignDefaultGlobalModel();
				msetup.CalculateMOPs();

				SplashInfo("Creating Welcome Screen");
				_welcome.Init(_table);

				dboard.ConnectBDBToPanel(_basicDrawingBoard);

				dboard.ClearControl();
				dboard.Init(_table);
				sim.ClearControl();
				sim.Init(_table, _engine);
				monitor.ClearControl();
				monitor.Init(_table, _settings, _engine);
				plantwide.ClearControl();
				plantwide.Init(_table, _settings);
				inputsetup.ClearControl();
				inputsetup.Init (_table, _engine);
				inputconstants.ClearControl();
				inputconstants.Init (_table,_engine);

                foreach (ISumoPlugin sp in PluginList.Plugins)
                {
                    sp.Init(_currentProject);
                }

				UnitPalette.Instance().Environment = _currentProject.Environment;


				// Fill Palette
				SplashInfo("Loading Process units");
				// The loader reports progress as a fraction, scaled here to a percentage for the
				// splash form: 0.37 becomes 37.
				_table.UnitPalette.LoadPalette(_settings.ProcessCodes, delegate(double d)
					{
						form_splash.project_LoadingEvent(this, new ProgressEventArgs("", (int)(100 * d)));

					});
				SplashInfo("Filling Palette");
				_table.NewPlantwide();

                // update the categories viewer
                dboard.FillCategoryViewer(new ProcUnitType[1]);
				plantwide.FillControllers();

				//Fill UndoManager
				UndoManager.Instance.PopUpMessageToUndo.RegisterPermanent(UndoManager_PopUpMessageToUndo);
				// Executed, Undone and Redone all go to the same handler.
				UndoManager.Instance.Executed.RegisterPermanent(UndoManager_Executed);
				UndoManager.Instance.Undone.RegisterPermanent(UndoManager_Executed);
				UndoManager.Instance.Redone.RegisterPermanent(UndoManager_Executed);
                UndoManager.Instance.LicenseInactive.RegisterPermanent(Instance_LicenseInactive);

				// Set page indexes   
				dboard.PanelSelected = true;
                // Each panel gets the tab index it answers to. inputconstants and inputsetup both
                // use index 3.
                dboard.MyTabIndex = 0;

                msetup.PanelSelected = false;
                msetup.MyTabIndex = 1;

				plantwide.PanelSelected = false;
                plantwide.MyTabIndex = 2;

				inputconstants.PanelSelected = false;
                inputconstants.MyTabIndex = 3;

                inputsetup.PanelSelected = false;
                inputsetup.MyTabIndex = 3;

				monitor.PanelSelected = false;
                monitor.MyTabIndex = 4;

				sim.PanelSelected = false;
                sim.MyTabIndex = 5;

				tc.CustomDrawing.RegisterPermanent(inputsetup.tc_CustomDraw);
				tc.TabPageSelected.RegisterPermanent(tc_TabPageSelected);

				//all unit handling
				SplashInfo("Initializing Unit conversions");
				mi_unitsystem.DropDownItems.Clear();
				foreach (string system in _systemcode.UnitConverter.UnitSystems)
				{
					if (!system.StartsWith("!"))
					{
						ToolStripMenuItem item = new ToolStripMenuItem(system);
						LanguageSupport.Instance().AddControl(item, LanguageSupport.MenuItemTextPC, system);
						item.Click += unitsystemmenuitem_Click;
						item.Tag = system;
						mi_unitsystem.DropDownItems.Add(item);
					}
				}

                // Must be after adding all of the unit system menu items
                UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterPermanent(UnitConverter_SystemChanged);


				if (UnitConverter.MasterInstance.UnitSystems.Contains(INIManager.Instance.Value("Default_UnitSystem")))
				{
					UnitConverter.MasterInstance.CurrentUnitSystem = INIManager.Instance.Value("Default_UnitSystem");
				}

				SplashInfo("Last section of GUI initialization");
				mi_showProcUnitnames.Checked = true;
				SumoSettings.WorkingTableSettings.ShowProcUnitNames = true;



				// Selecting the appropriate (first) tab will set the appropriate settings for the buttons



				tc.SetPage(this.tp_drawingboard);
				// Every page is selected once in turn. Afterwards all PanelSelected flags are
				// cleared and all pages are hidden again.
				tc.SetPage(this.tp_input);
				tc.SetPage(this.tp_inputconstants);
				tc.SetPage(this.tp_plantwide);
				tc.SetPage(this.tp_modelsetup);
				tc.SetPage(this.tp_monitor);
				tc.SetPage(this.tp_simulate);

				// As this causing problems in monitoring, its just set here!
				_table.Project.HorizontalSplitterPercentagle = 0.20f;
				_table.Project.VerticalSplitterPercentagle = 0.50f;

				dboard.PanelSelected = false;
				msetup.PanelSelected = false;
				plantwide.PanelSelected = false;
				inputsetup.PanelSelected = false;
				inputconstants.PanelSelected = false;
				monitor.PanelSelected = false;
				sim.PanelSelected = false;

				tc.HideAllPages();
				// Finds the slot right after lb_model in the status strip. If lb_model is not
				// there, start_index stays 0 and the labels go at the front. Labels keep
				// ModelOptions order and copy lb_model's margin.
				int start_index = 0;
				for (int i = 0; i < ss.Items.Count; i++)
				{
					if (ss.Items[i] == lb_model)
					{
						start_index = i + 1;
						break;
					}
				}
				foreach (ModelOptionTable mot in _systemcode.ModelOptions.List)
				{
					if (mot.StatusLabel != null)
					{
						mot.StatusLabel.Margin = lb_model.Margin;
						ss.Items.Insert(start_index, mot.StatusLabel);
						start_index++;
					}
				}

				// The welcome screen is filled before the context menus are attached, because
				// Load_Recent_List_With_Context_Menu walks the controls it created.
				List<string> recent = LoadRecentProjects();
				_welcome.FillRecentProjects(recent);

				/* Context Menu*/
				Load_Recent_List_With_Context_Menu();

				SplashInfo("Setting DPI");
				// All panel DPI handlers are registered before FireFrom, so the initial firing
				// with the design-time DPI reaches every one of them.
				_dpihandler.DPIChanged.RegisterPermanent(_dpihandler_DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(dboard.DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(msetup.DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(plantwide.DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(inputconstants.DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(inputsetup.DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(monitor.DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(sim.DPIChanged);
				_dpihandler.DPIChanged.RegisterPermanent(_errorpanel.DPIChanged);
				_dpihandler.FireFrom(_designTimeDPI);

			
				// Plugins are told the GUI is loaded only after every panel, menu and handler is
				// in place.
				SplashInfo("Initializing Plugins");
				foreach (ISumoPlugin sp in PluginList.Plugins)
				{
					sp.GUILoaded(this);
				}
			
				form_acw.Init(_engine.Core);

			}

			_statusMgr.OnZoomChanged(this, new FloatEventArgs(1.0f));
			_statusMgr.OnModelUnloaded(this, EventArgs.Empty);

			_currentProject.Environment.API.Events.GUILoaded.Raise(SumoVoid.Instance);
		}




		#region Context Menu



		/// <summary>
		/// Gives each recent-project control a new two-item context menu. Both items carry the
		/// project path as the single element of an object array in Tag, which the click handlers
		/// unpack. Called again after each deletion, replacing the menu on every control returned.
		/// </summary>
		private void Load_Recent_List_With_Context_Menu()
		{
			foreach (KeyValuePair<Control, string> tmp in _welcome.GetRecentProject())
			{
				ContextMenuStrip contextMenu = new ContextMenuStrip();
				ToolStripMenuItem deleteFromHistory = new ToolStripMenuItem();
				ToolStripMenuItem deleteFromDisk = new ToolStripMenuItem();

				LanguageSupport.Instance().AddControl(deleteFromHistory, LanguageSupport.MenuItemText, "@TR_WELCOME_LABEL_RECENT_DELETE_FROM_HISTORY");
				LanguageSupport.Instance().AddControl(deleteFromDisk, LanguageSupport.MenuItemText, "@TR_WELCOME_LABEL_RECENT_DELETE_FROM_DISK");

				contextMenu.Items.Add(deleteFromHistory);
				contextMenu.Items.Add(deleteFromDisk);

				deleteFromHistory.Click += new EventHandler(mi_deleteFromHistory_Click);
				deleteFromHistory.Tag = new object[] { tmp.Value };

				deleteFromDisk.Click += new EventHandler(mi_deleteFromDisk_Click);
				deleteFromDisk.Tag = new object[] { tmp.Value };

				tmp.Key.ContextMenuStrip = contextMenu;
			}
		}

		#endregion Context Menu

		#region Delete from Disk      

		void mi_deleteFromDisk_Click(object sender, EventArgs e)
		{

			// Sender must be one of the items built by Load_Recent_List_With_Context_Menu, or the
			// casts throw.
			string loadedFile = (string)((object[])((ToolStripMenuItem)sender).Tag)[0];
			try
			{
				if (File.Exists(loadedFile))
				{
					// Only a Yes answer deletes the file. The recent list is rewritten only if the
					// path was in it, but the menus are rebuilt either way. Only IOException is
					// caught here.
					if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_WELCOME_LABEL_RECENT_DELETE_FROM_DISK_CONFIRM"), LanguageSupport.Instance().Translate("@TR_WELCOME_LABEL_RECENT_DELETE_FROM_DISK"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
						File.Delete(loadedFile);
						List<string> recent = LoadRecentProjects();
						if (recent.Remove(loadedFile))
						{
							SaveLoadedProjects(recent);
						}
						Load_Recent_List_With_Context_Menu();
						Console.WriteLine("File deleted.");
					}

				}
				else
				{
					Console.WriteLine("File not found");
				}
			}
			catch (System.IO.IOException ex)
			{
				Console.WriteLine("The file cannot delete: {0}", ex.Message);
			}

		}

		#endregion Delete from Disk

		#region Delete From Memory


		/// <summary>
		/// Removes the path from the recent list only and leaves the file on disk.
		/// </summary>
		void mi_deleteFromHistory_Click(object sender, EventArgs e)
		{
			string loadedFile = (string)((object[])((ToolStripMenuItem)sender).Tag)[0];
			List<string> recent = LoadRecentProjects();
			if (recent.Remove(loadedFile))
			{
				SaveLoadedProjects(recent);
			}
			Load_Recent_List_With_Context_Menu();
		}
		/// <summary>
		/// Keeps the first RecentProjects_Max paths and writes them one per line to
		/// RecentProjects_Data. For example, a max of 5 with 8 entries keeps the first 5, and a max
		/// of 0 or less keeps all. A null list writes nothing.
		/// </summary>
		public void SaveLoadedProjects(List<string> recent)
		{
			if (recent == null)
				return;

			List<string> newRecent = new List<string>();

			int maxCount = INIManager.Instance.GetInteger("RecentProjects_Max");
			string path = INIManager.Instance.Value("RecentProjects_Data");
			foreach (string loaded in recent)
			{
				newRecent.Add(loaded);
				// The count is checked after adding, so with a max of 5 the loop stops right after
				// the fifth path.
				if (maxCount > 0 && newRecent.Count >= maxCount)
				{
					break;
				}
			}

			// A named mutex is system-wide, so this write is serialized with any process opening
			// the same name. If ownership is not gained within one second, the file is left
			// unwritten and only an error is logged.
			using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, "Sumo21recent"))
			{
				// Request for mutex ownership
				if (mutex.WaitOne(1000, true))
				{
					try
					{
						using (StreamWriter stream = new StreamWriter(path))
						{
							SumoLogger.LogDebug(LogCategory.SETUP, "saving recent");
							foreach (string file in newRecent)
							{
								stream.WriteLine(file);
								SumoLogger.LogDebug(LogCategory.SETUP, file);
							}
							SumoLogger.LogDebug(LogCategory.SETUP, "recent saved");
						}
						// The welcome list is refreshed only after the file was written without an
						// exception.
						_welcome.FillRecentProjects(newRecent);
					}
					catch (Exception ex)
					{
						SumoLogger.LogException(ex);
						SumoLogger.LogError(LogCategory.SETUP, "Unable to reach " + path + "for saving");
					}
					// Released after the try/catch, so the mutex is freed whether the write
					// succeeded or threw.
					mutex.ReleaseMutex();
				}
				else
				{
					SumoLogger.LogError(LogCategory.SETUP, "Didn't get the mutex for saving");
				}
			}
		}
		#endregion Delete From Memory

		private void Instance_LicenseInactive(object sender, IntEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke((MethodInvoker)delegate { Instance_LicenseInactive(sender, e); });
				return;
			}
            int err = 0;
			while((err = _engine.Core.CSumo_License_Is_Active()) != 0)
			{
                if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE" + err), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.Cancel)
				{
                    this.Close();
				}
			}
		}



		/// <summary>
		/// Ignored while a file is loading. If the current plant has real units and
		/// OpenProjectInNewWindow is set, starts the same executable with the quoted path and
		/// "-size left top width height windowstate". Otherwise the current project is closed
		/// first, and the new one is opened only if that close succeeded.
		/// </summary>
		public void LoadNewProject(object sender, StringEventArgs e)
		{
			if (_loadingFile)
				return;

			if (_currentProject.Plant.RealUnitCount > 0 && INIManager.Instance.GetBoolean("OpenProjectInNewWindow"))
			{
				ProcessStartInfo info = new ProcessStartInfo();
				info.FileName = System.Windows.Forms.Application.ExecutablePath;
				info.Arguments = string.Format("\"{0}\" -size {1} {2} {3} {4} {5}", e.Message, Left, Top, Width, Height, (int)WindowState);
				Process.Start(info);
			}
			else
			{
				if (handleCloseProject(false))
					openProject(e.Message);
			}

		}

		/// <summary>
		/// The base sizes are multiplied by the scale: at DPIScale 1.5 the tab buttons become 63 by
		/// 255 and the message-pane button 36 wide.
		/// </summary>
		private void _dpihandler_DPIChanged(object sender, DPIChangedEventArgs e)
		{
			tc.ButtonHeight = (int)(42 * DPI.DPIScale);
			tc.ButtonWidth = (int)(170 * DPI.DPIScale);
			bt_messagepane.Width = (int)(24 * DPI.DPIScale);
			DPI.DPICheck(e.Graphics);
		}

		#region GUI settings
		private void ApplyUserSettings()
		{
			// Any ZoomStyle other than "TopLeft" falls back to mouse-position zoom. The handlers
			// are called with a null EventArgs just to set the checked item and the setting.
			string ss = INIManager.Instance.Value("ZoomStyle");
			switch (ss)
			{
				case "Mouse":
					mi_zoommouse_Click(this, null);
					break;
				case "TopLeft":
					mi_zoomtopleft_Click(this, null);
					break;
				default:
					mi_zoommouse_Click(this, null);
					break;
			}
			// The identifier is matched case-insensitively, and any unknown value means Name.
			var varident = INIManager.Instance.Value("VariableIdentifier").ToLowerInvariant();
			switch (varident)
			{
				case "name":
					SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Name;
					break;
				case "symbol":
					SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Symbol;
					break;
				default:
					SumoSettings.GUISettings.VariableIdentifier = SumoSettings.VarIdentifier_e.Name;
					break;
			}
			
			// Viewer mode hides model setup, drawing board and plantwide, but not the input or
			// monitor tabs.
			tp_modelsetup.ButtonVisible = (!GlobalSumo.CommandLineArguments.NoModelOptions &&
				INIManager.Instance.GetBoolean("ModelSetup_Visible") && !_viewer); ;
			tp_drawingboard.ButtonVisible = (INIManager.Instance.GetBoolean("Configure_Visible") && !_viewer);

			tp_plantwide.ButtonVisible = (INIManager.Instance.GetBoolean("Plantwide_Visible") && !_viewer);
			tp_inputconstants.ButtonVisible = tp_input.ButtonVisible = INIManager.Instance.GetBoolean("InputSetup_Visible");
			tp_monitor.ButtonVisible = INIManager.Instance.GetBoolean("OutputSetup_Visible");

			mi_variablename.Checked = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name;
			mi_variablesymbol.Checked = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Symbol;
			// The search box index follows the identifier: 1 for Name, 2 for Symbol.
			monitor.vtree.cb_search.SelectedIndex = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name ? 1 : 2;
			tc.ResetMap();
			

		    // Chart tabs are refreshed from the engine only when a model is fully initialized.
		    if(_engine.Core.ModelLoaded == ModelLoadedStatus.Initialized) {
                foreach(OutputTab ot in monitor.GetChartTabs().TabPages) {
		            ((OutputTab) ot).UpdateFromEngine(_engine);
		        }
		    }
            Refresh();
		}
		#endregion GUI settings

		/// <summary>
		/// Marshals to the UI thread if needed, then shows "none" when no global model is set.
		/// </summary>
		private void _table_GlobalModelChanged(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke((MethodInvoker)delegate { _table_GlobalModelChanged(sender, e); });
				return;
			}

			lb_model.Text = _table.GlobalModel == null ? "none" : _table.GlobalModel.Name;
			this.Refresh();
		}

		private void mi_examples_Click(object sender, EventArgs e)
		{
			LoadNewProject(this, new StringEventArgs(_examples.Examples[sender.ToString()].FullPath));
		}

		/// <summary>
		/// Negative values scale by 0.0095 per step and positive ones by 0.07 per step. So -100
		/// gives 0.05, -50 gives 0.525, 50 gives 4.5 and 100 gives 8.0.
		/// </summary>
		private double ZoomBarToZoomFactor(int value)
		{
			if (value < 0)
				return (1.0 + 0.95f * value * 0.01);
			else if (value > 0)
				return (1.0 + 7.0f * value * 0.01);
			else return 1.0;
		}

		/// <summary>
		/// Inverse of ZoomBarToZoomFactor: 0.525 gives (0.475/0.95)*100-100 = -50, and 4.5 gives
		/// 3.5/7*100 = 50. The cast truncates toward zero.
		/// </summary>
		private int ZoomFactorToZoomBar(double factor)
		{
			if (factor < 1)
				return (int)(((factor - 0.05f) / 0.95f) * 100) - 100;
			else if (factor > 1)
				return (int)((factor - 1.0) / 7.0 * 100);
			else return 0;
		}

		void _zoombar_ValueChanged(object sender, EventArgs e)
		{
			// While the zoom is being applied, the flag makes any nested ValueChanged return at
			// once. It is cleared before the refresh.
			if (!_nozoombackfeed)
			{
				_nozoombackfeed = true; // need this
				// zoom to mousepos/corner
				if (SumoSettings.GUISettings.ZoomType == ZoomType.MousePosition)
				{
					// In mouse-position mode the zoom is centred on the table coordinates of the
					// board's midpoint. The top-left mode zooms about the origin.
					PointF f = _basicDrawingBoard.PlantView.TableCoords(_basicDrawingBoard.Width / 2, _basicDrawingBoard.Height / 2);
					_basicDrawingBoard.PlantView.ZoomAt(f.X, f.Y, (float)ZoomBarToZoomFactor(_zoombar.Value));
				}
				else
					_basicDrawingBoard.PlantView.ZoomAt(0, 0, (float)ZoomBarToZoomFactor(_zoombar.Value));
				_nozoombackfeed = false; // need this
				this.Refresh();
			}
		}

        private void UnitConverter_SystemChanged(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate { UnitConverter_SystemChanged(sender, e); });
                return;
            }

            // Checks only the item whose Text equals the current unit system, unchecking the rest.
            foreach (var subitem in mi_unitsystem.DropDownItems)
            {
                ((ToolStripMenuItem) subitem).Checked =
                    (((ToolStripMenuItem) subitem).Text == UnitConverter.MasterInstance.CurrentUnitSystem);
            }
            Refresh();
        }

        private void unitsystemmenuitem_Click(object sender, EventArgs e)
        {
            var item = (sender as ToolStripMenuItem);
            // Uses Tag, which holds the untranslated system name set when the item was created.
            UnitConverter.MasterInstance.CurrentUnitSystem = item.Tag as string;
            _basicDrawingBoard.PleaseRefresh();
        }

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Flags quitting and asks the background expander to cancel. While any save state is
			// active, a modal wait dialog blocks until it finishes.
			_quiting = true;
			_backgroundExpander.CancelAsync();
			SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "Closing GUI - waiting for potential save to finish");
			if (SaveState != SaveState.None)
			{
				form_wff = new WaitForFinish();
				form_wff.ShowDialog();
			}
			try
			{
				SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "Closing GUI");
				// If closing the project is refused, the form close is cancelled. Any exception is
				// swallowed, and the form then closes.
				if (!handleCloseProject(false))
				{
					e.Cancel = true;
				}
				else
				{
                    _projectFactory.Clear();
				}
			}
			catch (Exception)
			{
				// user canceled, or anything else failed ...just get out of this
			}
		}

        private void mi_zoomtopleft_Click(object sender, EventArgs e)
		{
            // Unchecks every zoom-type item before checking this one, so exactly one stays
            // checked.
            foreach (var subitem in mi_zoomtype.DropDownItems)
            {
                ((ToolStripMenuItem)subitem).Checked = false;
            }

            this.mi_zoomtopleft.Checked = true;
            SumoSettings.GUISettings.ZoomType = ZoomType.TopLeftCorner;
		}

        private void mi_zoommouse_Click(object sender, EventArgs e)
		{
            // Same exclusive-check pattern as the top-left handler, selecting mouse-position zoom.
            foreach (var subitem in mi_zoomtype.DropDownItems)
            {
                ((ToolStripMenuItem)subitem).Checked = false;
            }

            this.mi_zoommouse.Checked = true;
            SumoSettings.GUISettings.ZoomType = ZoomType.MousePosition;
        }



		#region Methods

		bool DrawingBoardFocused()
		{
			return _basicDrawingBoard.Focused;
		}

		/// <summary>
		/// Descends through ActiveControl of nested containers until reaching a control that is not
		/// a container. A non-container argument is returned unchanged. A container with no active
		/// control yields null.
		/// </summary>
		public static Control FindFocusedControl(Control control)
		{
			var container = control as IContainerControl;
			while (container != null)
			{
				control = container.ActiveControl;
				container = control as IContainerControl;
			}
			return control;
		}
		#endregion Methods
	}
}
