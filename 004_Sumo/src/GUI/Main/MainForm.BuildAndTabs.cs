/*
 * Main-window handlers for project builds, undoable edits, tab switching and start-up setup. A
 * timer tick checks that the plant-wide code file still exists, and turns off saving if it is
 * gone. Executed undo commands are sorted by context into plant, layout and model changes, which
 * refresh the view, re-pick automatic process units and revalidate them. Choosing the input,
 * monitor or simulate tab can start a model rebuild first. The shared drawing board is then taken
 * off every panel and attached to the one for the chosen tab. Init and SetupLanguage load
 * settings, translated captions and the help and language menus.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;
using System.Timers;
using System.Windows.Forms;

using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Support;
using Sumo.GUI.Charts;
using Sumo.SumoExport;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Constants = Sumo.Support.DataManipulation.Constants;
using Initialization = Sumo.Support.Initialization;

namespace Sumo.GUI.Main
{
        internal partial class MainForm : System.Windows.Forms.Form
        ///SUMO's main window.
        {
          /// <summary>
          /// Timer tick that checks the plant-wide code file is still on disk. The check is skipped
          /// while no project is set and while a file is loading, because the path is not valid yet
          /// at those times.
          /// </summary>
          private void _plantwideChecker_Tick(object sender, EventArgs e)
          {
            // _currentProject is still being set
            if (_currentProject != null && !_loadingFile && !SumoFileHandler.Exists(_currentProject.GetPlantWideCodeFilePathInvariant()))
            {
              SumoLogger.LogError(LogCategory.PROJECT, "PLANTWIDE FILE LOST");
              // Once the file is gone, all three save commands are turned off together so no path
              // can write a project file that would fail to load.
              mi_save.Enabled = mi_saveAs.Enabled = mi_saveasemail.Enabled = false;
              // tm_autosave does not save plantwide files therefore "will fail"
              tm_autosave.Stop();
              // The checker stops itself, so the log entry and the message box appear only once
              // and not on every later tick.
              _plantwideChecker.Stop();
              SumoMessageBox.Show("Plantwide file lost. Please send log to support@support.example. Saving is disabled to prevent the creation of unloadable .sumo file.");
            }
          }

          private void _builder_BuildStarted(object sender, EventArgs e)
          {
            // The output tabs are reset only when _firstbuild is false, so their chart updaters
            // and tables start empty for the new build's results.
            if (!_firstbuild)
            {
              // We need to reset chart updater (and its table)
              foreach (ITCPage page in monitor.GetChartTabs().TabPages)
              {
                ((OutputTab)page).Reset();
              }
              _firstbuild = false;
            }
          }

          private void _builder_BuildFinished(object sender, Sumo.Support.EventArguments.BuildFinishedArgs e)
          {
            // A finished build marks the project as modified, so the built results count as
            // unsaved changes.
            _currentProject.IsProjectModified = true;
          }

          private void initBoardEvents(WorkingTable table)
          {
            // Two handlers listen for zoom changes: one keeps the zoom bar in step and the other
            // updates the status bar. The next call sets the status bar to the current zoom,
            // because no change event has fired yet.
            _basicDrawingBoard.PlantView.ZoomChanged.RegisterPermanent(this._table_ZoomChanged);
            _basicDrawingBoard.PlantView.ZoomChanged.RegisterPermanent(this._statusMgr.OnZoomChanged);
            _statusMgr.SetZoom(_basicDrawingBoard.PlantView.Zoom);

            // Drawing-board warnings are shown as status text, and a loaded model is passed on to
            // the drawing board.
            _basicDrawingBoard.Warning.RegisterPermanent(_statusMgr.OnWarningText);
            _engine.ModelLoaded.RegisterPermanent(_basicDrawingBoard.OnModelLoaded);

            // The three blink events make a tab header flash, to point the user at a tab other
            // than the one being viewed.
            _basicDrawingBoard.PlantModifyingBlink.RegisterPermanent(_basicDrawingBoard_PlantModifyingBlink);
            _basicDrawingBoard.ElementMovementBlink.RegisterPermanent(_basicDrawingBoard_ElementMovementBlink);
            _basicDrawingBoard.ElementClickBlink.RegisterPermanent(_basicDrawingBoard_ElementClickBlink);
          }

          private void _basicDrawingBoard_ElementClickBlink(object sender, EventArgs e)
          {
            // The flash happens only while the simulate tab is selected. A click on an element
            // there points the user to the input constants tab.
            if (this.tc.SelectedTabIndex == sim.MyTabIndex)
            {
              tc.BlinkPage(tp_inputconstants);
            }
          }

          private void _basicDrawingBoard_ElementMovementBlink(object sender, EventArgs e)
          {
            // While the simulate tab is selected, moving an element flashes the monitor tab.
            if (this.tc.SelectedTabIndex == sim.MyTabIndex)
            {
              tc.BlinkPage(tp_monitor);
            }
          }

          private void _table_ZoomChanged(object sender, FloatEventArgs e)
          {
            // Zoom events may arrive on a thread other than the UI thread. In that case the
            // handler re-runs itself through Invoke and returns, so the zoom bar is only changed
            // on the UI thread.
            if (this.InvokeRequired)
            {
              this.Invoke((MethodInvoker)delegate { _table_ZoomChanged(sender, e); });
              return;
            }

            // _nozoombackfeed is true only while the bar is being set here. Code that checks it
            // can tell this update apart from a user moving the bar, so the new zoom is not
            // applied a second time.
            if (!_nozoombackfeed)
            {
              _nozoombackfeed = true;
              _zoombar.Value = ZoomFactorToZoomBar(e.Value);
              _nozoombackfeed = false;
            }

          }
          private void _basicDrawingBoard_PlantModifyingBlink(object sender, EventArgs e)
          {
            // Unlike the other two blinks, a plant-changing action flashes the drawing board tab
            // whatever tab is selected.
            this.tc.BlinkPage(this.tp_drawingboard);
          }

          private void msetup_ModelChanged(object sender, ModelChangedArgs e)
          {
            // All changes for one model switch go into a single group command, so one undo step
            // reverses the whole switch.
            GroupCommand group = new GroupCommand();
            group.AddCommand(new Sumo.GUI.Panels.ModelConfiguration.Commands.ChangeGlobalModelCommand(_currentProject, e.Table, e.OldModel, e.NewModel));

            // Options are matched against the text "model" plus the new model's name, without
            // regard to case. For example, a model named ASM1 gives "model asm1", which matches an
            // option whose value is "Model ASM1".
            var value = $"model {e.NewModel.Name}".ToLowerInvariant();
            bool done = false;
            foreach (ModelOptionParameter option in msetup.AdvancedMOP.Table.Rows)
            {
              // A change command is added for every matching option, so if two options match, both
              // are queued.
              if (value == option.Value.ToLowerInvariant())
              {
                done = true;
                group.AddCommand(new Sumo.Logic.SystemCodes.Commands.ChangeModelOptionCommand(_currentProject,
                  msetup.AdvancedMOP.Table, option));
              }
            }
            // If no option matches, the command is built with the advanced option object itself in
            // place of a table row.
            if (!done)
            {
              group.AddCommand(new Sumo.Logic.SystemCodes.Commands.ChangeModelOptionCommand(_currentProject,
                msetup.AdvancedMOP.Table, msetup.AdvancedMOP));
            }

            // Discard other model-option
            foreach (ModelOptionTable table in msetup.AdvancedMOP.Table.Owner.List)
            {
              // Every other table in the same owner list that has a selection gets a command
              // keeping its current selection. Tables with nothing selected are skipped.
              if (table != msetup.AdvancedMOP.Table)
              {
                if (table.Selected != null)
                {
                  // Add DiscardCommand to discard specific model-option
                  group.AddCommand(new Sumo.Logic.SystemCodes.Commands.ChangeModelOptionCommand(_currentProject, table, (ModelOptionParameter)table.Selected));  // retain selected one
                }
              }
            }
            // The group goes through the undo manager, so the global model change and all option
            // changes are recorded and undone together.
            UndoManager.Instance.Execute(group);
          }

          private void assignDefaultGlobalModel()
          {
            // The default global model is chosen by the working table itself.
            _table.AssignDefaultGlobalModel();
          }
          private void UndoManager_Executed(object sender, UndoableCommandEventArgs e)
          {
            // Commands may be executed off the UI thread. The handler then calls itself again
            // through Invoke and returns, so every control update below runs on the UI thread.
            if (this.InvokeRequired)
            {
              this.Invoke((MethodInvoker)delegate
                {
                  UndoManager_Executed(sender, e);
                });
              return;
            }

            // Any executed command closes the undo pop-up left by an earlier message.
            this.pn_popupundo.Hide();

            if (_currentProject != null)
            {
              // The title is redrawn after every command, so it tracks the project's current
              // state.
              setProjectNameInTitle(_currentProject.Name);
            }

            // While a file is loading, commands are replayed for loading only, so none of the
            // refresh work below runs.
            if (!_loadingFile)
            {
              // A command can belong to more than one context, so each check below runs on its own
              // and several can apply to the same command.
              if (e.Command.InContext(Constants.UndoManager.PlantModifyingCommand))
                {
                  _currentProject.OnPlantModified();
                }

              if (e.Command.InContext(Constants.UndoManager.LayoutModifyCommand))
                {
                  // The category viewer shows Energy units next to Regular ones only when the
                  // plant's Energy global attribute is set.
                  if (this._table.GetGlobalAttributeValue("Energy"))
                    {
                      dboard.FillCategoryViewer(new ProcUnitType[] { ProcUnitType.Energy, ProcUnitType.Regular });
                    }
                  else
                    {
                      dboard.FillCategoryViewer(ProcUnitType.Regular);
                    }
                  this.Refresh();
                }

              if (e.Command.InContext(Constants.UndoManager.ModelModifyingCommand))
                {
                  // Commands are gathered first and run after the loop, so enumerating
                  // Units.Values is finished before any unit is replaced. They are run directly
                  // with Execute, not through UndoManager.Execute.
                  List<ICommand> commands = new List<ICommand>();
                  foreach (ProcUnit unit in this._table.Units.Values)
                    {
                      // Only units flagged as auto-chosen get a new prototype picked for the
                      // current model. Units the user picked keep their type.
                      if (unit.AutoChosenPU)
                        {
                          ProcUnit prototype = unit.ModelBased.ChoosePrototype(_table, out Dictionary<string, Attribute<string>> attrs);
                          commands.Add(new Sumo.GUI.Panels.PlantConfiguration.Commands.ChangeProcessUnitCommand(_currentProject, unit, prototype, true, attrs));
                        }
                    }
                  foreach (ICommand cmd in commands)
                    {
                      cmd.Execute();
                    }

                  // After any replacement, every unit's validity for the model is worked out
                  // again. The error details returned here are not used.
                  foreach (ProcUnit unit in this._table.Units.Values)
                    {
                      unit.IsValidForModel = unit.ModelBased.IsValidModelForUnit(_table, unit, out Dictionary<string, Attribute<string>> errors);
                    }
                  this.Refresh();
                }

              if (e.Command.InContext(Constants.UndoManager.PlantModifyingCommand))
                {
                  // A plant change also updates the simulation parameter selection, so it matches
                  // the current units.
                  sim.ParameterSelection.UpdateSelection(_table);
                }
            }
          }

          private void UndoManager_PopUpMessageToUndo(object sender, StringEventArgs e)
          {
            // The pop-up is sized to its text. The undo label sits 10 pixels right of the message,
            // and the panel width adds the message's left offset as a right margin. For example, a
            // message at Left 5 and Right 120 puts the undo label at 130; if that label ends at
            // 170, the panel is 175 wide.
            this.lb_undopopuptext.Text = e.Message;
            this.pn_popupundo.Visible = true;
            this.lb_undo.Left = this.lb_undopopuptext.Right + 10;
            this.pn_popupundo.Width = this.lb_undo.Right + this.lb_undopopuptext.Left;
            // BringToFront keeps the pop-up above the tab pages and the drawing board.
            this.pn_popupundo.BringToFront();
          }

          private void Rebuild()
          {
            // Skip rebuild if table is empty
            if (_table.Units.Count == 0)
              return;

            // A build starts only if the plant has real units or the plant-wide attribute Changed
            // is True. Otherwise the model is unloaded and the plant stays marked as modified, so
            // a later rebuild is tried again.
            if (_table.RealUnitCount > 0 || _table.Plantwide.Attributes.GetAttributeValue("Changed") == AttributePresent.True)
            {
              // Earlier build and core messages are cleared, so the error panel only shows
              // messages from this build.
              this._errorpanel.ClosePanel();
              this._errorpanel.ClearMessages(SumoMessageCategory.ModelBuilding);
              this._errorpanel.ClearMessages(SumoMessageCategory.CoreMessages);

              // The previous simulation result is reset, since it belongs to the model about to be
              // replaced.
              sim.LastSimulation.Reset();

              // build will check dllfile anyway -> put here instead of _engine.UnloadModel();
              _currentProject.IsPlantModified = false;
              // The builder reads the project's model XML and writes the model DLL. Both paths
              // must be set before Start.
              _builder.InputFile = _currentProject.ModelXmlPath;
              _builder.OutputFile = _currentProject.ModelDllPath;
              this._builder.Start(_currentProject, _table);

              // The status line reports the build pre-check once the builder has been started.
              TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_BUILDPRECHECK"));
              _basicDrawingBoard.PleaseRefresh();
            }
            else
            {
              // if total is 0, core crashes
              _engine.UnloadModel();
              _currentProject.IsPlantModified = true;
            }
          }
          public void tc_TabPageSelected(object sender, DyTabPageSelectedEventArgs e)
          {
            // A rebuild is considered only when the TranslationOptions setting has no "--",
            // compiling is not forced off, and the form is not in viewer mode.
            if (!Initialization.INIManager.Instance.Value("TranslationOptions").Contains("--") && !_nocompile_forced)
            {
              if (!_viewer)
              {
                // Only the input, monitor and simulate tabs need a built model. Moving to any
                // other tab never starts a build.
                if (e.Index == inputsetup.MyTabIndex || e.Index == monitor.MyTabIndex || e.Index == sim.MyTabIndex)
                {
                  if (_currentProject != null)
                  {
                    // A rebuild is needed when the plant has changed, or when no build is running
                    // and the model DLL is missing from disk.
                    if (_currentProject.IsPlantModified
                      || ((!_builder.BuildingInProgress) && !SumoFileHandler.Exists(_currentProject.ModelDllPath)))
                    {
                      Rebuild();
                    }
                  }
                }
              }
            }

            // Every panel gives up the shared drawing board first, so at most one panel holds it
            // after this method.
            dboard.DisconnectBDBFromPanel();
            msetup.DisconnectBDBFromPanel();
            plantwide.DisconnectBDBFromPanel();
            inputsetup.DisconnectBDBFromPanel();
            inputconstants.DisconnectBDBFromPanel(); // plantsetup
            monitor.DisconnectBDBFromPanel();
            sim.DisconnectBDBFromPanel();  //sim setup

            // Leaving the drawing board tab calls EnterOnTextBox on the board before the switch
            // goes on.
            if (e.OldIndex == this.dboard.MyTabIndex)
            {
              this._basicDrawingBoard.EnterOnTextBox();
            }

            // Each branch shows the tab's page, attaches the drawing board to that panel, and sets
            // PanelSelected true only for the panel being shown.
            if (e.Index == this.dboard.MyTabIndex)
                {
                  this.tc.SetPage(this.tp_drawingboard);
                  this.dboard.ConnectBDBToPanel(this._basicDrawingBoard);
                  dboard.PanelSelected = true;
                  msetup.PanelSelected = false;
                  plantwide.PanelSelected = false;
                  inputsetup.PanelSelected = false;
                  inputconstants.PanelSelected = false;
                  monitor.PanelSelected = false;
                  sim.PanelSelected = false;
                }
            else if (e.Index == this.msetup.MyTabIndex)
                {
                  this.tc.SetPage(this.tp_modelsetup);
                  this.msetup.ConnectBDBToPanel(this._basicDrawingBoard);
                  dboard.PanelSelected = false;
                  msetup.PanelSelected = true;
                  plantwide.PanelSelected = false;
                  inputsetup.PanelSelected = false;
                  inputconstants.PanelSelected = false;
                  monitor.PanelSelected = false;
                  sim.PanelSelected = false;
                }
            else if (e.Index == this.plantwide.MyTabIndex)
                {
                  this.tc.SetPage(this.tp_plantwide);
                  this.plantwide.ConnectBDBToPanel(this._basicDrawingBoard);
                  dboard.PanelSelected = false;
                  msetup.PanelSelected = false;
                  plantwide.PanelSelected = true;
                  inputsetup.PanelSelected = false;
                  inputconstants.PanelSelected = false;
                  monitor.PanelSelected = false;
                  sim.PanelSelected = false;
                }
            else if (e.Index == this.inputsetup.MyTabIndex)
                {
                  // Coming from another tab, the input tab always opens on the constants page with
                  // Dynamics off. Clicking the tab again chooses the page from TopButtonSelected:
                  // top means constants, otherwise dynamic inputs.
                  if (e.OldIndex != this.inputsetup.MyTabIndex)
                    {
                      this.inputsetup.Dynamics = false;
                      this.inputconstants.PanelSelected = true;
                      this.inputsetup.PanelSelected = false;
                      this.tc.SetPage(this.tp_inputconstants);
                      this.inputconstants.ConnectBDBToPanel(this._basicDrawingBoard);
                    }
                  else
                    {
                      if (e.TopButtonSelected)
                        {
                          this.inputsetup.Dynamics = false;
                          this.inputsetup.PanelSelected = false;
                          this.inputconstants.PanelSelected = true;
                          this.tc.SetPage(this.tp_inputconstants);
                          this.inputconstants.ConnectBDBToPanel(this._basicDrawingBoard);
                        }

                      else
                        {
                          this.inputsetup.Dynamics = true;
                          this.inputsetup.PanelSelected = true;
                          this.inputconstants.PanelSelected = false;
                          this.tc.SetPage(this.tp_input);
                          this.inputsetup.ConnectBDBToPanel(this._basicDrawingBoard);
                        }
                    }
                  // inputsetup and inputconstants were set inside the branch above, so only the
                  // other panels are cleared here.
                  dboard.PanelSelected = false;
                  msetup.PanelSelected = false;
                  plantwide.PanelSelected = false;
                  monitor.PanelSelected = false;
                  sim.PanelSelected = false;
                }
            else if (e.Index == this.monitor.MyTabIndex)
                {
                  if (sim.PanelSelected)
                  {
                    sim.PanelSelected = false;
                  }
                  // Monitor and simulate share one set of chart tabs. _chartsOnOutputSetup records
                  // which panel holds them, and the charts are moved here only if the simulate
                  // panel has them.
                  if (!this._chartsOnOutputSetup)
                    {
                      var charts = sim.GetChartTabs();
                      this.monitor.SetCharts(charts);
                      this._chartsOnOutputSetup = true;
                    }
                  this.tc.SetPage(this.tp_monitor);
                  this.monitor.ConnectBDBToPanel(this._basicDrawingBoard);
                  dboard.PanelSelected = false;
                  msetup.PanelSelected = false;
                  plantwide.PanelSelected = false;
                  inputsetup.PanelSelected = false;
                  inputconstants.PanelSelected = false;
                  monitor.PanelSelected = true;
                  sim.PanelSelected = false;
                }
            else if (e.Index == this.sim.MyTabIndex)
                {
                  // The reverse move: if the monitor panel holds the charts, they go back to the
                  // simulate panel and the flag is cleared.
                  if (_chartsOnOutputSetup)
                    {
                      var charts = monitor.GetChartTabs();
                      sim.SetCharts(charts);
                      _chartsOnOutputSetup = false;
                    }

                  this.tc.SetPage(this.tp_simulate);
                  this.sim.ConnectBDBToPanel(this._basicDrawingBoard);
                  dboard.PanelSelected = false;
                  msetup.PanelSelected = false;
                  plantwide.PanelSelected = false;
                  inputsetup.PanelSelected = false;
                  inputconstants.PanelSelected = false;
                  monitor.PanelSelected = false;
                  sim.PanelSelected = true;
                }
            else if (e.Index >= 0)
                {
                  // Any other index of zero or more is shown as the game page, with no panel
                  // selected and no drawing board attached.
                  tc.SetPage(this.tp_game);
                  dboard.PanelSelected = false;
                  msetup.PanelSelected = false;
                  plantwide.PanelSelected = false;
                  inputsetup.PanelSelected = false;
                  inputconstants.PanelSelected = false;
                  monitor.PanelSelected = false;
                  sim.PanelSelected = false;
                }
            else
                {
                  // A negative index means no tab is selected, so every panel is deselected and
                  // all pages are hidden.
                  dboard.PanelSelected = false;
                  msetup.PanelSelected = false;
                  plantwide.PanelSelected = false;
                  inputsetup.PanelSelected = false;
                  inputconstants.PanelSelected = false;
                  monitor.PanelSelected = false;
                  sim.PanelSelected = false;
                  this.tc.HideAllPages();
                }

            this.tc.Refresh();
          }

          private void DisconnectBasicDrawingBoard(int oldTabIndex)
        {
          // The drawing board is taken off a panel here only when the old tab was the drawing
          // board tab.
          if (oldTabIndex == this.dboard.MyTabIndex)
          {
            this.dboard.DisconnectBDBFromPanel();
          }
        }
        private void Init()
          {
          //align the menu to settings
          mi_pipenames.Checked = this._settings.GetDefaultShowPipesNames();
          // Menu check marks and drawing-board class settings come from user settings and the INI
          // file before the window is used.
          mi_showProcUnitnames.Checked = Initialization.INIManager.Instance.GetBoolean("Default_ShowUnitNames");
          Pipe.DragPointRadius = _settings.GetDefaultPipeDragPointRadius();
          BasicDrawingBoard.SnapDistance = Initialization.INIManager.Instance.GetFloat("SnapDistance");
          BasicDrawingBoard.DrawingBoardMoveMargin = Initialization.INIManager.Instance.GetFloat("DrawingBoardMoveMargin");
          BasicDrawingBoard.DrawingBoardMoveSpeed = Initialization.INIManager.Instance.GetFloat("DrawingBoardMoveSpeed");
          // The table chart copies the drawing board's move margin and speed, cut to whole
          // numbers. For example, a margin of 12.7 becomes 12.
          Constants.TableChart.MoveMargin = (int)BasicDrawingBoard.DrawingBoardMoveMargin;
          Constants.TableChart.MoveSpeed = (int)BasicDrawingBoard.DrawingBoardMoveSpeed;
          this.tc.Logo = ImageCache.TabLogo;
          }
        private void SetupLanguage()
          {
          // Tab pages have no plain text property, so this setter casts the control to DyTabPage
          // and puts the translated text in its Title.
          Action<object, string> settext = (x, val) => { ((DyTabPage)x).Title = LanguageSupport.Instance().Translate(val); };

          LanguageSupport lang = LanguageSupport.Instance();
          // The form registers for language changes before any captions are registered.
          lang.LanguageChanged.RegisterPermanent(lang_LanguageChanged);

          // The window title is fixed and is not registered for translation.
          this.Text = "SUMO";
          lang.AddControl(this.mi_file, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_FILEMENU");
          lang.AddControl(this.mi_language, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_LANGUAGES");
          lang.AddControl(this.tp_drawingboard, settext, "@TR_DRAWINGBOARD_LABEL_TITLE");
          lang.AddControl(this.tp_modelsetup, settext, "@TR_MODELSETUP_LABEL_TITLE");
          lang.AddControl(this.tp_plantwide, settext, "@TR_PLANTWIDE_LABEL_TITLE");
          lang.AddControl(this.tp_simulate, settext, "@TR_SIMULATE_LABEL_TITLE");
          lang.AddControl(this.mi_edit, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_EDIT");
          lang.AddControl(this.mi_delete, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DELETE");
          lang.AddControl(this.mi_selectAll, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SELECTALL");
          lang.AddControl(this.mi_view, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_VIEW");
          lang.AddControl(this.mi_examples, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_EXAMPLES");
          lang.AddControl(this.mi_pipenames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SHOWPIPENAMES");
          lang.AddControl(this.mi_showProcUnitnames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SHOWPROCUNITNAMES");
          lang.AddControl(this.tp_monitor, settext, "@TR_MONITOR_LABEL_TITLE");
          lang.AddControl(this.mi_newProject, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_NEWPROJECT");
          lang.AddControl(this.mi_openProject, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_OPENPROJECT");
          lang.AddControl(this.mi_save, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SAVE");
          lang.AddControl(this.mi_saveAs, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SAVEAS");
          lang.AddControl(this.mi_saveasemail, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SAVEASEMAIL");
          lang.AddControl(this.mi_closeProject, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_CLOSEPROJECT");
          lang.AddControl(this.mi_quit, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_QUIT");
          lang.AddControl(this.mi_copy, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_COPY");
          lang.AddControl(this.mi_paste, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_PASTE");
          lang.AddControl(this.mi_options, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_OPTIONS");
          lang.AddControl(this.mi_help, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_HELP");
          lang.AddControl(this.mi_unitsystem, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_UNITSYSTEMS");
          lang.AddControl(this.mi_zoomtype, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMTYPE");
          lang.AddControl(this.mi_zoomtopleft, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMTOPLEFT");
          lang.AddControl(this.mi_zoommouse, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMMOUSE");

          lang.AddControl(this.mi_clearSelection, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_CLEARSELECTION");
          lang.AddControl(this.mi_advanced, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ADVANCED");
          lang.AddControl(this.mi_variableIdentifier, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_VARIABLEID");
          lang.AddControl(this.mi_variablename, LanguageSupport.MenuItemText, "@TR_SETTINGS_LABEL_VARIABLEID_NAME");
          lang.AddControl(this.mi_variablesymbol, LanguageSupport.MenuItemText, "@TR_SETTINGS_LABEL_VARIABLEID_SYMBOL");
          lang.AddControl(this.mi_usersettings, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_USERSETTINGS");
          lang.AddControl(this.mi_welcomepage, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_WELCOMEPAGE");
          lang.AddControl(this.mi_zoomToPlant, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMTOPLANT");
          lang.AddControl(this.mi_corewindow, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_COREWINDOW");
        
          lang.AddControl(this.mi_viewnametypes, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_NAMETYPES");

          lang.AddControl(this.mi_switchtoGUInames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SWITCHTOGUINAMES");
          lang.AddControl(this.mi_switchtoSUMOnames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SWITCHTOSUMONAMES");
          lang.AddControl(this.mi_findUnitOrPipe, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_FINDUNITORPIPE");

          lang.AddControl(this.mi_debug, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DEBUG");
          lang.AddControl(this.mi_about, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ABOUT");

          lang.AddControl(this.tp_input, settext, "@TR_INPUTSETUP_LABEL_TITLE");
          // Both input pages use the same title key, so the tab reads the same whether the
          // constants or the dynamic page is shown.
          lang.AddControl(this.tp_inputconstants, settext, "@TR_INPUTSETUP_LABEL_TITLE");

          lang.AddControl(this.lb_undo, LanguageSupport.ControlText, "@TR_GUI_LABEL_POPUPPANEL_UNDO");

          // Directory Settings
          lang.AddControl(this.mi_directories, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES");
          lang.AddControl(this.mi_installdir, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_INSTALL");
          lang.AddControl(this.mi_modellib, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_MODELLIB");
          lang.AddControl(this.mi_logdir, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_LOGS");
          lang.AddControl(this.mi_tools, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_TOOLS");
          lang.AddControl(this.mi_projectdir, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_PROJECT");
          lang.AddControl(this.mi_customlib, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_CUSTOM");

          lang.AddControl(this.form_script, LanguageSupport.ControlText, "@TR_GUI_LABEL_SCRIPTFORM_TITLE");
          // Sets the default text of the user script editor. The false argument is passed to
          // SetText as is.
          this.form_script.SetText(
@"# This user-written script will be executed when one of the 'start' buttons are pressed
# Consult the SumoCore Command documentation for available commands.

# To get more information, remove # from the front of these lines:
# set Sumo__Debug 1;
# set Sumo__SilentSolvers 0;
", false);
          lang.AddControl(this.mi_userscript, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_USERSCRIPT");
          lang.AddControl(this.mi_notes, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_NOTES");
          lang.AddControl(this.lb_machinecode, LanguageSupport.ControlText, "@TR_GUI_LABEL_MACHINECODE");

          lang.AddControl(this.mi_updateinitialconditions, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_OVERWRITEINIT");

          // update a few menu entrys
          SumoSettings.WorkingTableSettings.UnitLabelVisible = SumoSettings.WorkingTableSettings.PipeLabelVisible = Initialization.INIManager.Instance.GetBoolean("Default_Advanced_ShowCoreNames") == false;
          // Each switch menu item is checked only when both label flags agree with it.
          mi_switchtoGUInames.Checked = SumoSettings.WorkingTableSettings.UnitLabelVisible & SumoSettings.WorkingTableSettings.PipeLabelVisible;
          mi_switchtoSUMOnames.Checked = !SumoSettings.WorkingTableSettings.UnitLabelVisible & !SumoSettings.WorkingTableSettings.PipeLabelVisible;

          mi_variablename.Checked = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name;
          mi_variablesymbol.Checked = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Symbol;

          // The variable search box selects entry 1 when variables are identified by name, and
          // entry 2 for any other identifier setting.
          this.monitor.vtree.cb_search.SelectedIndex = SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name ? 1 : 2;

          #region build pdf list
          // Each PDF in the install's Documents folder becomes a Help menu item, unless the file
          // handler says to ignore it. If the folder is missing, no items are added.
          var dirInfo = new DirectoryInfo(Path.Combine(_settings.InstallPath, "Documents"));
          if (dirInfo.Exists)
          {
            var files = dirInfo.GetFiles("*.pdf");

            
            for (int i = 0; i < files.Length; i++)
            {
              if (!SumoFileHandler.IgnoreFile(files[i]))
              {
                ToolStripMenuItem item = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(files[i].Name));
                // The item's Tag holds the file's full path, and the item's text is the file name
                // without its extension.
                item.Tag = files[i].FullName;
                item.Click += new System.EventHandler(this.mi_manual_Click);
                mi_help.DropDownItems.Add(item);
              }
            }
          }
          #endregion build pdf list

          // Add available languages to menu
          #region build language list
          try
            {
            // Each language gets a menu item whose Name is the language string, so the click
            // handler can tell which one was picked.
            foreach(string str in lang.GetLanguages())
              {
              ToolStripMenuItem item = new ToolStripMenuItem(str);
              item.Name = str;
              item.Click += new System.EventHandler(this.langitem_Click);
              mi_language.DropDownItems.Add(item);
              }
            }
          catch(Exception)
            {
            // If listing the languages throws, the language menu is hidden instead of being left
            // partly filled.
            mi_language.Visible = false;
            }
          #endregion
          try
            {
            // The configured default language is applied; if that throws, English is used instead.
            lang.ChangeLanguage(_settings.GetDefaultLanguage());
            }
          catch(Exception)
            {
            lang.ChangeLanguage("English");
            }
        }

          private void lang_LanguageChanged(object sender, EventArgs e)
        {
          // After a language change, the current zoom is sent to the status manager again, so the
          // zoom it shows is built again in the new language.
          _statusMgr.OnZoomChanged(this, new FloatEventArgs(_basicDrawingBoard.PlantView.Zoom));

          this.Refresh();
        }
    }

}
