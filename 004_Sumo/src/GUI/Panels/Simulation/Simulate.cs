/*
 * Runs the simulation tab: it reads the stop time and data-communication interval, starts the
 * engine in algebraic, steady, steady-then-dynamic, cold-start, hot-start or continue mode, and
 * updates the run buttons as core message codes come back. Each start or pause click sets
 * _coreIsBusy, and the started, continued and paused codes clear it, so clicks are refused until
 * the core answers. _triggerDynamicRun links a steady run to a hot start when
 * _engine_SimulationFinished fires. Scenario tabs hold per-scenario parameter values from
 * ParameterSelection; ObjectXML and FromXML save and restore them. Init must run before any start
 * handler, because those handlers use _engine and _table.
 */
namespace Sumo.GUI.Panels.Simulation {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using Sumo.Engine;
    using Sumo.Engine.Interfaces;
    using Sumo.GUI.Basic.Buttons;
    using Sumo.GUI.Basic.Drawingboards;
    using Sumo.GUI.Basic.InputFields;
    using Sumo.GUI.Basic.Panels;
    using Sumo.GUI.Basic.ProgressBars;
    using Sumo.GUI.Basic.TableViews;
    using Sumo.GUI.Charts;
    using Sumo.GUI.Charts.Popups;
    using Sumo.GUI.Charts.Timecharts;
    using Sumo.GUI.Panels.OutputConfiguration.Commands;
    using Sumo.GUI.Panels.Simulation.Commands;
    using Sumo.Plugins;
    using Sumo.Plugins.PUConverter;
    using Sumo.Logic.Models;
    using Sumo.Logic.Plants;
    using Sumo.Logic.Projects;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    using Sumo.Support.EventArguments;
    using Sumo.Support.Initialization;
    using Sumo.Support.Logging;
    using Sumo.Support.Undomanager;

    internal partial class Simulate : SumoTabPanel, IVariablesListener {
        /// <summary>
        /// Milliseconds per time unit, indexed by the selected index of the unit combo boxes, in
        /// the order week, day, hour, minute, second that Init and _lang_LanguageChanged use to
        /// fill them; index 2 (hour) gives 3,600,000.
        /// </summary>
        private static double[] _toms = new[] { 1000.0 * 7 * 24 * 3600, 1000.0 * 24 * 3600, 1000.0 * 3600, 1000.0 * 60, 1000 };

        /// <summary>
        /// Plain-text record of the last run: start type, stop time, data comm, their unit captions
        /// and the scenario name. The start handlers fill it and sendScripts sets the scenario.
        /// </summary>
        public class LastSimSettings {
            public string StartType { get; set; }
            public string StopTime { get; set; }
            public string StopUnit { get; set; }
            public string DataComm { get; set; }
            public string DataUnit { get; set; }
            public string Scenario { get; set; }

            /// <summary>
            /// Used by Init and by the algebraic and steady starts, which take no stop time or data
            /// comm, so those four fields show "-" instead of values from an earlier run.
            /// </summary>
            public void Reset() {
                StartType = "none";
                Scenario = "";
                DataUnit = DataComm = StopUnit = StopTime = "-";
            }
        }

        /// <summary>
        /// Assigned from outside this class. Renaming, deleting, scripts, reports and FromXML all
        /// dereference it, so it must be set before those paths run.
        /// </summary>
        public Sumo.Logic.Projects.V1.BasicProject Project { get; set; }
        /// <summary>
        /// Set from _engine.Initialized after a start and by OnEngineSystemStateLoaded. Cleared by
        /// ClearControl and OnArrayResized. While true, editing the stop time re-evaluates whether
        /// pause/continue is offered.
        /// </summary>
        public bool HasRun { get; set; }
        /// <summary>
        /// Drawing board adopted by ConnectBDBToPanel; null until then, which is why every drawing
        /// call checks it first.
        /// </summary>
        private BasicDrawingBoard pn;
        private WorkingTable _table;
        private ProtoEngine _engine;
        /// <summary>
        /// _isRunning is true from OnEngineContinue until pause or finish; it picks pause or
        /// continue in bt_pause_Click and makes inactivateOutputs do nothing. _refreshneeded is set
        /// by LoadSystemStateValue and DrawAllowedNow and cleared by doResumeDrawing.
        /// </summary>
        private bool _isRunning, _refreshneeded;
        /// <summary>
        /// Handle of the BeginInvoke queued by ResumeDrawing. It is awaited before another is
        /// queued, so at most one asynchronous repaint is pending.
        /// </summary>
        private IAsyncResult _endinvoke;
        /// <summary>
        /// Measures the wall-clock duration reported when a run finishes. It is reset only when no
        /// dynamic run is chained, so a steady-then-dynamic run is timed as one span.
        /// </summary>
        private System.Diagnostics.Stopwatch _simTimer = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Progress fraction 0..1 from the latest engine callback; shown as a percentage in the
        /// pause status and the taskbar.
        /// </summary>
        private double _simprog = 0;
        /// <summary>
        /// Set only by bt_steadystatestart_Click. When the steady run finishes,
        /// _engine_SimulationFinished sees it and launches a hot start.
        /// </summary>
        private bool _triggerDynamicRun;
        /// <summary>
        /// Set by each start, pause and interrupt click, cleared when the core reports started,
        /// continued or paused. CheckIfIsCoreBusy refuses clicks while it is set.
        /// </summary>
        private bool _coreIsBusy = false;
        /// <summary>
        /// Tab control (tc or tc_scenarios) that was last right-clicked or double-clicked; rename
        /// and delete act on its selected tab.
        /// </summary>
        private DyPanelTC _context;
        /// <summary>
        /// Set by cold start so that finishing that run skips saving the system state file.
        /// </summary>
        private bool _resetRun;
        /// <summary>
        /// Number of core error and warning messages since the last StartContinueCore; past 100 the
        /// run is stopped.
        /// </summary>
        private int _errors;
        /// <summary>
        /// Set by two resize-related message codes and consumed when the core message burst stops,
        /// so several such codes cause one reload.
        /// </summary>
        private bool _arrayResized;
        /// <summary>
        /// Scenario tab that was last sent to the core; it is highlighted and written with
        /// active="True" by ObjectXML.
        /// </summary>
        private ITCPage _lastScenarioPage;

        public LastSimSettings LastSimulation { get; private set; }

        private LoadStateForm form_loadstate = new LoadStateForm();

        /// <summary>
        /// Parses the stop time text and converts it to milliseconds. Unparsable or negative text
        /// gives NaN. Zero is allowed, but a positive result under 1 ms is rejected. Example: "1.5"
        /// with hours gives 1.5 × 3,600,000 = 5,400,000; "0.0005" with seconds gives 0.5 ms, which
        /// is NaN.
        /// </summary>
        public double StopTime {
            get {
                double val = tb_stopTime.ThreadSafeText.ToDouble();
                if (double.IsNaN(val) || val < 0)
                    return double.NaN;
                val *= _toms[cb_stunit.ThreadSafeSelectedIndex];
                if (val != 0 && val < 1)
                    return double.NaN;
                return val;
            }
        }
        /// <summary>
        /// Converts milliseconds to days by dividing by 86,400,000; NaN stays NaN. Example:
        /// 5,400,000 ms gives 0.0625 days.
        /// </summary>
        public double StopTimeInDays => StopTime / (24 * 3600 * 1000);

        /// <summary>
        /// Same conversion as StopTime, but zero is rejected too, since a data-communication
        /// interval must be positive. Example: "30" seconds gives 30,000 ms; "0" gives NaN.
        /// </summary>
        public double DataComm {
            get {
                double val = tb_dataComm.ThreadSafeText.ToDouble();
                if (double.IsNaN(val) || val <= 0)
                    return double.NaN;
                val *= _toms[cb_dcunit.ThreadSafeSelectedIndex];
                if (val < 1)
                    return double.NaN;
                return val;
            }
        }
        /// <summary>
        /// Parameters picked for scenarios, each with values per scenario id; a scenario id is the
        /// Tag of its tab in tc_scenarios.
        /// </summary>
        public ParameterSelection ParameterSelection { get; private set; }
        /// <summary>
        /// Raised at the end of OnCallbackEnded, after drawing has resumed, so subscribers see the
        /// finished frame.
        /// </summary>
        public Sumo.Support.DataManipulation.Event<CallbackEndedEventArgs> CallbackProcessed = new Sumo.Support.DataManipulation.Event<CallbackEndedEventArgs>(true);
        #region constructors

        /// <summary>
        /// Builds the designer layout, then moves the three run panels into pn_left as tabs, wires
        /// the time inputs to the undo-aware change handlers, assigns icons and sets the row order
        /// of each vertical layout.
        /// </summary>
        public Simulate() {
            InitializeComponent();

            // Registered permanently for the life of the panel; splitter moves are stored into the
            // project by fp_SplitterMoved.
            fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);
            tc_scenarios.TabSelected.RegisterPermanent(tc_scenarios_TabSelected);
            tc.TabSelected.RegisterPermanent(tc_TabSelected);

            HasRun = false;

            pn_dynamic.Text = "dynamic";
            pn_steady.Text = "steady";
            pn_algebraic.Text = "algebraic";

            pn_dynamic.Scroll += new ScrollEventHandler(pn_left_Scroll);
            pn_steady.Scroll += new ScrollEventHandler(pn_left_Scroll);
            pn_algebraic.Scroll += new ScrollEventHandler(pn_left_Scroll);

            pn_dynamic.Dock = DockStyle.Fill;
            pn_algebraic.Dock = DockStyle.Fill;
            pn_steady.Dock = DockStyle.Fill;

            // The tab order gives algebraic index 0, steady index 1 and dynamic index 2;
            // OnModelInitialized selects tabs by these indexes.
            pn_left.TabPages.Add(pn_algebraic);
            pn_left.TabPages.Add(pn_steady);
            pn_left.TabPages.Add(pn_dynamic);
            pn_left.TabButtonStyle = TabButtonStyle.Skretch;
            pn_left.InitTabs();
            pn_left.SelectTab(1, false);
            pn_left.AllowReorder = false;
            // All run buttons stay disabled until OnModelInitialized reports a successful load.
            setButtonsEnabled(false);


            // The last-value fields are seeded before the handlers are attached, so the first edit
            // is compared against the designer default "1". The unit indexes start at 0.
            _lastStopTime = this.tb_stopTime.Text;
            _lastDataComm = this.tb_dataComm.Text;

            // Text and unit changes go through one handler per field, so changing either one
            // produces a single undo command carrying both text and unit.
            tb_stopTime.TextChanged += Txt_StopTime_Changed;
            cb_stunit.SelectedIndexChanged += Txt_StopTime_Changed;
            tb_dataComm.TextChanged += this.Txt_DataComm_Changed;
            cb_dcunit.SelectedIndexChanged += this.Txt_DataComm_Changed;

            ParameterSelection = new ParameterSelection();

            HoverFocusHelper.RegisterBreaker(tb_renametab);
            HoverFocusHelper.RegisterBreaker(tb_stopTime);
            HoverFocusHelper.RegisterBreaker(tb_dataComm);

            HoverFocusHelper.RegisterControl(pn_dynamic);
            HoverFocusHelper.RegisterControl(pn_steady);
            HoverFocusHelper.RegisterControl(pn_algebraic);

            HoverFocusHelper.RegisterControl(tlp_stdc);
            HoverFocusHelper.RegisterControl(tc);

            HoverFocusHelper.RegisterControl(pn_steady);

            pn_left.Refresh();

            LastSimulation = new LastSimSettings();

            // Each dynamic-panel button and its steady or algebraic counterpart share an icon.
            bt_startalgebraic.Icon = ImageCache.Start_Cold;
            bt_steadyReset.Icon = bt_coldstart.Icon = ImageCache.Reset;
            bt_hotstart.Icon = ImageCache.Start_Hot;
            bt_interruptalgebraic.Icon = bt_interruptsteady.Icon = bt_pause.Icon = ImageCache.Pause;
            bt_steadystatestart.Icon = bt_steadystart.Icon = ImageCache.SteadyState;
            bt_areport.Icon = bt_sreport.Icon = bt_dreport.Icon = ImageCache.Excel;
            bt_steadysavestates.Icon = bt_savestates.Icon = ImageCache.FloppySave;
            bt_steadyloadstates.Icon = bt_loadstates.Icon = ImageCache.FloppyLoad;

            // Left pressed selects the first set of solver commands in sendScripts; FromXML may
            // override it from the project.
            bt_jacobianMode.LeftPressed = true;

            // The rows are laid out top to bottom in the order added, with the given height. The
            // third argument is true for the run controls and the time table and false for the
            // save, load and report rows.
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_hotstart, 40, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_steadystatestart, 40, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_jacobianMode, 40, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_coldstart, 40, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_pause, 40, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(tlp_stdc, 60, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_savestates, 40, false));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_loadstates, 40, false));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_dreport, 40, false));

            pn_steady.Rows.Add(new DyLayoutRow(bt_steadystart, 40, true));
            pn_steady.Rows.Add(new DyLayoutRow(bt_interruptsteady, 40, true));
            pn_steady.Rows.Add(new DyLayoutRow(bt_steadyReset, 40, true));
            pn_steady.Rows.Add(new DyLayoutRow(lb_steadyWarning, 60, true));
            pn_steady.Rows.Add(new DyLayoutRow(bt_steadysavestates, 40, false));
            pn_steady.Rows.Add(new DyLayoutRow(bt_steadyloadstates, 40, false));
            // The steady fast/accurate toggle is hidden and gets no row, so the steady panel never
            // lays it out.
            bt_fastoraccuratesteady.Visible = false;
            pn_steady.Rows.Add(new DyLayoutRow(bt_sreport, 40, false));

            pn_algebraic.Rows.Add(new DyLayoutRow(bt_startalgebraic, 40, true));
            pn_algebraic.Rows.Add(new DyLayoutRow(bt_interruptalgebraic, 40, true));
            pn_algebraic.Rows.Add(new DyLayoutRow(bt_areport, 40, false));

            tc.PagesReordered.RegisterPermanent(tc_PagesReordered);

            // An empty ContextMenu replaces the text box's default edit menu while renaming a tab.
            tb_renametab.ContextMenu = new ContextMenu();

        }

        #endregion constructors

        /// <summary>
        /// Rebuilds Project.Results.Outputs in the new visual order of the chart tabs, so the
        /// stored output list follows any drag reorder.
        /// </summary>
        private void tc_PagesReordered(object sender, EventArgs e) {
            Project.Results.Outputs.Clear();
            foreach (ITCPage t in tc.TabPages) {
                Project.Results.Outputs.Add(t as OutputTab);
            }
        }

        #region functions

        private void pn_left_Scroll(object sender, ScrollEventArgs e) {
        }

        /// <summary>
        /// The first board passed in is kept: later calls reuse pn even when given another board.
        /// If pn is already inside pn_right nothing changes. Otherwise it is set to allow selection
        /// only (no moving, no plant edits) and docked into pn_right.
        /// </summary>
        public void ConnectBDBToPanel(Sumo.GUI.Basic.Drawingboards.BasicDrawingBoard drawingBoard) {
            if (drawingBoard == null)
                return;
            if (this.pn == null)
                pn = drawingBoard;
            if (pn_right.Contains(pn))
                return;
            pn.AllowBasicUnitSelect = true;
            pn.WarnEmptyPorts = false;
            pn.AllowMoveElements = false;
            pn.AllowRectangleUnitSelect = true;
            pn.EnablePlantModifiers(false);
            pn.BackColor = System.Drawing.Color.White;
            pn.Dock = System.Windows.Forms.DockStyle.Fill;
            pn.Location = new System.Drawing.Point(0, 10);
            pn.Name = "pn";
            pn.Size = new System.Drawing.Size(418, 227);
            pn.TabIndex = 1;
            // The board uses pn_right's scrollbars instead of its own, so scrolling stays with the
            // right-hand panel.
            pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);
            pn_right.Controls.Add(pn);
            pn.BringToFront();
            pn.Focus();
        }

        public void DisconnectBDBFromPanel() {
        }

        private string _lastStopTime, _lastDataComm;
        private int _lastStopUnit, _lastDataUnit;
        /// <summary>
        /// Handles changes to both the text and the unit; it acts only if one differs from the last
        /// recorded value. This filters repeated events, for example the ones raised when an undo
        /// command writes back the same values.
        /// </summary>
        private void Txt_StopTime_Changed(object sender, EventArgs e) {
            if (tb_stopTime.Text != _lastStopTime || _lastStopUnit != cb_stunit.SelectedIndex) {
                try {
                    // After a run, offers continue only in dynamic mode when the new stop time
                    // lies beyond the current simulated time. Example: at day 3, stop 5 days
                    // enables pause; stop 2 days disables it. A NaN stop time compares false and
                    // disables it.
                    if (HasRun) {
                        double newval = StopTimeInDays;
                        if (_engine.RunningMode == "dynamic" && newval > _engine.GetCurrentSimTimeInDays())
                            enableButton(bt_pause);
                        else
                            disableButton(bt_pause);
                    }
                    // Only execute the command if the undomanager is not already executing a command.
                    // This provides a safety measure against infinite recursion while working with thread-unsafe controls.
                    if (UndoManager.Instance.State == UndoState.Inactive && Project != null) {
                        // The command receives the previous and new text and unit, so undo can
                        // restore both. The _last fields are updated only after this call for that
                        // reason.
                        UndoManager.Instance.Execute(
                            new CommandChangeStopTime(Project, _lastStopTime, _lastStopUnit, this.tb_stopTime.Text, cb_stunit.SelectedIndex, this.tb_stopTime, this.cb_stunit, "@TR_SIMULATE_LABEL_CHANGE_STOP_TIME_COMMAND"));
                    }
                    _lastStopTime = tb_stopTime.Text;
                    _lastStopUnit = cb_stunit.SelectedIndex;
                    // Red marks a value StopTime rejects; the run buttons show an error box for
                    // the same condition.
                    if (double.IsNaN(StopTime)) {
                        this.tb_stopTime.BackColor = Color.Red;
                    } else {
                        this.tb_stopTime.BackColor = Color.White;
                    }
                }
                catch (Exception) {
                    // Any exception here, for example when _engine is still unset, just marks the
                    // field invalid.
                    this.tb_stopTime.BackColor = Color.Red;
                }
            }
        }
        /// <summary>
        /// Same flow as the stop time handler for the data-communication field, without the pause
        /// logic. It builds the same command type with its own controls and label key.
        /// </summary>
        private void Txt_DataComm_Changed(object sender, EventArgs e) {
            if (this.tb_dataComm.Text != _lastDataComm || _lastDataUnit != cb_dcunit.SelectedIndex) {
                try {
                    // Only execute the command if the undomanager is not already executing a command.
                    // This provides a safety measure against infinite recursion while working with thread-unsafe controls.
                    if (UndoManager.Instance.State == UndoState.Inactive && Project != null) {
                        UndoManager.Instance.Execute(
                            new CommandChangeStopTime(Project, _lastDataComm, _lastDataUnit, this.tb_dataComm.Text, cb_dcunit.SelectedIndex, this.tb_dataComm, this.cb_dcunit, "@TR_SIMULATE_LABEL_CHANGE_DATA_COMM_COMMAND"));
                    }
                    _lastDataComm = this.tb_dataComm.Text;
                    _lastDataUnit = cb_dcunit.SelectedIndex;
                    if (double.IsNaN(DataComm)) {
                        this.tb_dataComm.BackColor = Color.Red;
                    } else {
                        this.tb_dataComm.BackColor = Color.White;
                    }
                }
                catch (Exception) {
                    this.tb_dataComm.BackColor = Color.Red;
                }
            }
        }
        /// <summary>
        /// Must be called once before any run. It stores the table and engine, subscribes to finish
        /// and core message events, registers translatable captions and fills both unit lists.
        /// </summary>
        public void Init(Sumo.Logic.Plants.WorkingTable table, ProtoEngine engine) {
            _table = table;
            _engine = engine;

            _engine.SimulationFinished.RegisterPermanent(_engine_SimulationFinished);

            LanguageSupport lang = LanguageSupport.Instance();

            lang.AddControl(bt_coldstart, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_RESET_BUTTON");
            lang.AddControl(bt_hotstart, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_START_BUTTON");
            lang.AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_PAUSE_BUTTON");
            lang.AddControl(bt_jacobianMode, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_FASTORSTEADY_BUTTON");
            lang.AddControl(bt_steadystatestart, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STEADYSTATE_BUTTON");
            lang.AddControl(bt_steadyReset, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_RESET_BUTTON");
            lang.AddControl(lb_stoptime, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STOPTIME_LABEL");
            lang.AddControl(lb_datacomm, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_DATACOMM_LABEL");
            lang.AddControl(bt_startalgebraic, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STARTALGEBRAIC_BUTTON");
            lang.AddControl(bt_steadystart, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STARTSTEADY_BUTTON");
            lang.AddControl(bt_interruptsteady, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_INTERRUPTSTEADY_BUTTON");
            lang.AddControl(bt_interruptalgebraic, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_INTERRUPTALGEBRAIC_BUTTON");
            lang.AddControl(lb_steadyWarning, LanguageSupport.ControlText, "@INFO_SIMULATE_DYNAMICTABLESDISABLED");
            lang.AddControl(pn_steady, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STEADYSTATE_TABTITLE");
            lang.AddControl(pn_dynamic, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_DYNAMIC_TABTITLE");
            lang.AddControl(pn_algebraic, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_ALGEBRAIC_TABTITLE");
            lang.AddControl(bt_savestates, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_SAVESTATES_BUTTON");
            lang.AddControl(bt_loadstates, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_LOADSTATES_BUTTON");
            lang.AddControl(bt_steadysavestates, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_SAVESTATES_BUTTON");
            lang.AddControl(bt_steadyloadstates, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_LOADSTATES_BUTTON");


            // Clearing and refilling the items, then setting SelectedIndex, raises
            // SelectedIndexChanged. The change handlers therefore run here and record the default
            // units.
            cb_dcunit.Items.Clear();
            cb_stunit.Items.Clear();

            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));

            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));

            // Defaults: data comm in hours (index 2) and stop time in days (index 1), matching the
            // fallbacks FromXML uses.
            cb_dcunit.SelectedIndex = 2;
            cb_stunit.SelectedIndex = 1;
            lang.AddControl(bt_dreport, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_REPORT_BUTTON");
            lang.AddControl(bt_sreport, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_REPORT_BUTTON");
            lang.AddControl(bt_areport, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_REPORT_BUTTON");

            // SelectTab(-1) leaves both tab strips with no selection after clearing.
            tc.TabPages.Clear();
            tc.SelectTab(-1, false);
            tc_scenarios.TabPages.Clear();
            // Scenario tabs are created lazily: the default scenario appears only when the first
            // parameter is added to the selection.
            ParameterSelection.CollectionModified.RegisterProject(ParameterSelection_CollectionModified);

            tc_scenarios.SelectTab(-1, false);

            // Restores the splitter positions saved in the project; Simulate_VisibleChanged does
            // the same whenever the panel is shown.
            if (_table.Project != null) {
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
            }

            _engine.CoreMessageArrived.RegisterPermanent(_engine_CoreMessageArrived);
            _engine.CoreMessagesStopped.RegisterPermanent(_engine_CoreMessageStopped);

            lang.LanguageChanged.RegisterPermanent(_lang_LanguageChanged);
            // Called once directly so the unit captions are built in the current language right
            // away.
            _lang_LanguageChanged(this, EventArgs.Empty);

            LastSimulation.Reset();
        }

        /// <summary>
        /// Rebuilds every scenario tab from scratch: it removes all controls and adds one
        /// VariableSetter row, 35 high, per enabled parameter. Each setter gets the tab Tag as its
        /// scenario id, so it edits that scenario's value.
        /// </summary>
        public void UpdateScenariosLayout() {
            foreach (DyVerticalLayout tab in tc_scenarios.TabPages) {
                tab.Controls.Clear();
                tab.Rows.Clear();
                foreach (KeyValuePair<Parameter, ParameterSelection.ParameterValues> pair in ParameterSelection.Parameters) {
                    if (pair.Value.Enabled) {
                        VariableSetter block = new VariableSetter();
                        block.Init(TableViewParameter.FromParameter(pair.Key), _table, ParameterSelection, (int)tab.Tag, pair.Value.OwnerSelection.Model, pair.Value.OwnerSelection.ProcUnit);
                        DyLayoutRow row = new DyLayoutRow(block, 35, true);
                        block.DyLayoutRow = row;

                        tab.Rows.Add(row);

                        tab.Controls.Add(block);
                    }
                }
                tab.UpdateLayout();
            }
        }

        /// <summary>
        /// Does nothing while no parameter is selected. For the first parameter it creates the
        /// default scenario with id 0 and a "+" tab holding a fresh id. Selecting "+" later adds a
        /// scenario through tc_scenarios_TabSelected.
        /// </summary>
        private void ParameterSelection_CollectionModified(object sender, EventArgs e) {
            if (ParameterSelection.Parameters.Count == 0) {
                return;
            }

            if (tc_scenarios.TabPages.Count == 0) {
                DyVerticalLayout page = new DyVerticalLayout();
                page.Text = LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TITLE_DEFAULTSCENARIO");
                page.Tag = 0;
                tc_scenarios.TabPages.Add(page);
                page = new DyVerticalLayout();
                page.Text = "+";
                page.Tag = ParameterSelection.GetId();
                tc_scenarios.TabPages.Add(page);
                tc_scenarios.SelectTab(0, false);
            }
            UpdateScenariosLayout();
        }

        /// <summary>
        /// Clearing the items drops the selection, so the selected indexes are saved first and
        /// restored after the lists are rebuilt. The item order must stay in step with _toms.
        /// </summary>
        private void _lang_LanguageChanged(object sender, EventArgs e) {
            int dcunitindex = cb_dcunit.SelectedIndex;
            int stunitindex = cb_stunit.SelectedIndex;

            cb_dcunit.Items.Clear();
            cb_stunit.Items.Clear();

            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));

            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));


            cb_dcunit.SelectedIndex = dcunitindex;
            cb_stunit.SelectedIndex = stunitindex;
        }

        /// <summary>
        /// Clears the runtime variable pool unless this is a dynamic run with stop time 0, such as
        /// the cold start, then continues as on resume.
        /// </summary>
        private void OnEngineStarted() {
            if (_engine.GetStopTimeInDays() > 0 || _engine.RunningMode != "dynamic") {
                RunTimeVariablesPool.Instance.Reset();
            }
            OnEngineContinue();
        }

        /// <summary>
        /// Clears the busy flag and re-arms the one-per-run broadcast of core errors and warnings.
        /// It locks the start buttons and time inputs, enables pause and interrupt, and rescales
        /// every chart.
        /// </summary>
        private void OnEngineContinue() {
            _coreIsBusy = false;
            surpresserrors = surpresswarnings = false;

            disableButton(bt_startalgebraic);
            disableButton(bt_steadystart);
            disableButton(bt_coldstart);
            disableButton(bt_jacobianMode);
            disableButton(bt_steadyReset);
            disableButton(bt_hotstart);
            enableButton(bt_pause);
            disableButton(bt_steadystatestart);
            enableButton(bt_interruptsteady);
            setSTDCEnabled(false);
            _isRunning = true;

            HasRun = _engine.Initialized;
            // Charts are scaled to the engine's own stop time in dynamic mode, and to the text box
            // stop time in the other modes.
            double stopTime = _engine.RunningMode == "dynamic" ? _engine.GetStopTimeInDays() : this.StopTimeInDays;
            foreach (ITCPage page in tc.TabPages) {
                if (page is TimeChartTab) {
                    (page as TimeChartTab).Scale(stopTime, _engine.RunningMode);
                } else if (page is XYChartTab) {
                    (page as XYChartTab).Scale(stopTime, _engine.RunningMode);
                }
            }
            Invoke(new MethodInvoker(() => {
                LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_PAUSE_BUTTON");
            }
            ));
        }

        /// <summary>
        /// Unlocks the start, save and load buttons and the time inputs. The algebraic start stays
        /// disabled. The pause button is relabelled "continue", and because _isRunning is now
        /// false, the next click takes the continue branch of bt_pause_Click.
        /// </summary>
        private void OnEnginePaused() {
            _coreIsBusy = false;
            _isRunning = false;
            disableButton(bt_startalgebraic);
            enableButton(bt_steadystatestart);
            enableButton(bt_hotstart);
            enableButton(bt_coldstart);
            enableButton(bt_jacobianMode);
            enableButton(bt_steadyReset);
            enableButton(bt_pause);
            disableButton(bt_interruptsteady);
            enableButton(bt_steadystart);
            enableButton(bt_savestates);
            enableButton(bt_steadysavestates);
            enableButton(bt_loadstates);
            enableButton(bt_steadyloadstates);
            setSTDCEnabled(true);

            if (this.InvokeRequired) {
                Invoke(new MethodInvoker(() => LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_CONTINUE_BUTTON")));
            } else {
                LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_CONTINUE_BUTTON");
            }
            // Shows progress as a whole percentage: _simprog 0.4237 is shown as "42".
            TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMPAUSED", (_simprog * 100).ToString("0")));
            setScenariosEnabled(true);
        }

        /// <summary>
        /// Runs on the UI thread. Before marshalling, it waits for any pending repaint from
        /// ResumeDrawing. It reloads the chart tabs from the output setup, resizes variables,
        /// refreshes popups and output arrays, and re-registers listeners.
        /// </summary>
        private void OnArrayResized() {
            if (this.InvokeRequired) {
                if (_endinvoke != null) {
                    EndInvoke(_endinvoke);
                    _endinvoke = null;
                }
                Invoke(new MethodInvoker(() => OnArrayResized()));
                return;
            }
            if (Project != null && Project.Engine.IsModelLoaded) {
                SetCharts(_table.Project.Environment.OutputSetup.GetChartTabs());
                // With HasRun false and pause disabled, a run cannot be continued after the arrays
                // change; a new start is needed.
                HasRun = false;
                disableButton(bt_pause);
                foreach (Variable v in Project.Engine.Core.Variables.Values) {
                    v.FixSize();
                }
                foreach (Popup p in Project.Environment.DrawingBoard.Popups) {
                    p.UpdateFromEngine();
                }
                if (Project.Environment.DrawingBoard.CurrentPopup != null) {
                    Project.Environment.DrawingBoard.CurrentPopup.UpdateFromEngine();
                }

                foreach (OutputTab tab in GetChartTabs().TabPages) {
                    tab.CheckArrays(Project.Engine);
                }
                activateOutputs();
                _engine.PollListenerValues();
            }
        }

        private void OnEngineMessage(CoreMessageEventArgs e) {
            // The text must match exactly, including the trailing space. For every unit parameter
            // known to the core, the value is copied back from the core and the cached view is
            // dropped. Array parameters are regenerated.
            if (e.Message == "updateparameters ") {
                foreach (ProcUnit pu in _table.Units.Values) {
                    foreach (Parameter p in pu.Parameters.ParameterBySymbol.Values) {
                        if (_engine.Core.Variables.ContainsKey(p.SumoName)) {
                            p.View = null;
                            p.Value = _engine.Core.CSumo_Var_Get(p.SumoName);
                            if (p.Rule_Array.Count > 0) {
                                // The variable has already been shown on the gui so tell it to update
                                p.CreateArrayValues(true);
                            }
                        }
                    }
                }
            } else if (!e.Message.StartsWith("!")) {
                // Messages starting with "!" are not shown in a box. Any other text from the core
                // is.
                SumoMessageBox.Show(e.Message, "SUMOCORE MESSAGE", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Resize work is deferred until the message stream stops, so several resize codes in one
        /// burst cause a single OnArrayResized.
        /// </summary>
        private void _engine_CoreMessageStopped(object sender, EventArgs e) {
            if (_arrayResized) {
                OnArrayResized();
            }
            _arrayResized = false;
        }

        /// <summary>
        /// Dispatches on the message code: a leading "2" is an error, a leading "4" a warning, and
        /// any other code goes to the switch. Errors and warnings share one counter.
        /// </summary>
        private void _engine_CoreMessageArrived(object sender, CoreMessageEventArgs e) {
            if (e.Code.StartsWith("2")) { // 2 = Error, 4 = Warning
                _errors++;
                // On the 101st message the counter jumps to -999999, so the stop commands are sent
                // once and not again for about a million more messages.
                if (_errors > 100) {
                    _errors = -999999;
                    _engine.SendCommand("stop");
                    // The text starts with "!", so if the core returns it as a message,
                    // OnEngineMessage does not pop it up in a box.
                    _engine.SendCommand("message \"! simulation stopped due to the number of errors received\"");
                }
                // Only the first error of a run is broadcast, followed by a note that further ones
                // are hidden; OnEngineContinue re-arms the flag.
                if (!surpresserrors) {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, LanguageSupport.Instance().Translate("@ERROR_CORE", e.Code, e.Message), LanguageSupport.Instance().Translate("@ERROR_CORE_SUGGESTION"), BasicErrorTypes.Error));
                    surpresserrors = true;
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSERRORS"), LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSERRORS_SUGGESTION"), BasicErrorTypes.Info));
                }
            } else if (e.Code.StartsWith("4")) {
                _errors++;
                if (_errors > 100) {
                    _errors = -999999;
                    _engine.SendCommand("stop");
                    _engine.SendCommand("message \"! simulation stopped due to the number of warnings received\"");
                }
                if (!surpresswarnings) {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, LanguageSupport.Instance().Translate("@WARNING_CORE", e.Code, e.Message), LanguageSupport.Instance().Translate("@WARNING_CORE_SUGGESTION"), BasicErrorTypes.Warning));
                    surpresswarnings = true;
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSWARNINGS"), LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSWARNINGS_SUGGESTION"), BasicErrorTypes.Info));
                }
            } else {
                // Exact-code dispatch to the lifecycle handlers above; unlisted codes are ignored.
                switch (e.Code) {
                    case "530001": OnEngineMessage(e); break;
                    case "530003": OnEnginePaused(); break;
                    case "530008": OnEngineContinue(); break;
                    case "530002": OnEngineStarted(); break;
                    case "530022":
                    case "530040":
                        _arrayResized = true; break;
                    case "530051":
                        Sumo.Support.Logging.TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE1"));
                        Sumo.Support.Logging.SumoMessageBox.Show(Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE1"), Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "530052":
                        Sumo.Support.Logging.TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE2"));
                        Sumo.Support.Logging.SumoMessageBox.Show(Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE2"), Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }

            }
        }

        /// <summary>
        /// Stops the status timer and stopwatch and saves the system state unless this was a cold
        /// start run. It then either chains a hot start or restores the idle button state and
        /// reports the elapsed time.
        /// </summary>
        private void _engine_SimulationFinished(object sender, EventArgs e) {
            if (this.InvokeRequired) {
                Invoke(new MethodInvoker(() => tm_simulationTimer.Stop()));
            } else {
                tm_simulationTimer.Stop();
            }
            _simTimer.Stop();
            TimeSpan ts = _simTimer.Elapsed;
            if (_engine.Initialized && !_resetRun) {
                _engine.SaveSystemState(Project.GetSystemStatesPathInvariant(_engine.RunningMode), false);
            }
            _resetRun = false;
            // Steady-then-dynamic: if the steady run had no errors, hot start begins and this
            // method returns before the buttons are re-enabled. If it had errors, the chain is
            // dropped and the idle state is restored.
            if (_triggerDynamicRun) {
                _triggerDynamicRun = false;
                if (!_engine.ErrorousRun) {
                    if (this.InvokeRequired) {
                        Invoke(new MethodInvoker(new Action(() => bt_hotstart_Click(sender, e))));
                        return;
                    } else {
                        bt_hotstart_Click(sender, e);
                        return;
                    }
                }
            } else
                _simTimer.Reset();
            enableButton(bt_coldstart);
            enableButton(bt_hotstart);
            enableButton(bt_jacobianMode);
            enableButton(bt_steadyReset);
            enableButton(bt_startalgebraic);
            enableButton(bt_steadystart);
            enableButton(bt_steadystatestart);
            enableButton(bt_savestates);
            enableButton(bt_steadysavestates);
            enableButton(bt_loadstates);
            enableButton(bt_steadyloadstates);
            disableButton(bt_pause);
            disableButton(bt_interruptsteady);

            // The pause button is relabelled "continue" and the taskbar progress indicator is
            // cleared.
            Invoke(new MethodInvoker(() => {
                LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_CONTINUE_BUTTON");
                TaskbarProgress.SetState(this.ParentForm.Handle, TaskbarProgress.TaskbarStates.NoProgress);

            }
            ));

            _isRunning = false;
            setSTDCEnabled(true);

            if (_engine.Initialized) {
                // Runs under 100 ms report whole milliseconds. Longer runs report hours, minutes,
                // seconds and tenths: 1 h 2 min 3.456 s is passed as "1", "2", "3", "4".
                if (ts.TotalMilliseconds < 100) {
                    TextBroadcaster.Broadcast(this, _table, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMFINISHED_QUICK", ((int)ts.TotalMilliseconds).ToString()));
                } else {
                    TextBroadcaster.Broadcast(this, _table, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMFINISHED", ((int)ts.TotalHours).ToString(), ts.Minutes.ToString(), ts.Seconds.ToString(), (ts.Milliseconds / 100).ToString()));
                }
            }

            // On a worker thread the output setup is also refreshed together with the scenario
            // tabs.
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => {
                    setScenariosEnabled(true);
                    Project.Environment.OutputSetup.Refresh();
                    Refresh();
                }));
                return;
            } else {
                setScenariosEnabled(true);
                Refresh();
            }

        }

        #region event handlers

        /// <summary>
        /// When the tab is shown with a board and a loaded model, popups and output listeners are
        /// re-enabled. All layouts are rebuilt because sizes may have changed while hidden.
        /// </summary>
        protected override void OnTabPanelEntered() {
            if (pn != null && _engine.IsModelLoaded) {
                pn.AllowPopupPanels = true;
                activateOutputs();
            }
            UpdateScenariosLayout();
            pn_dynamic.UpdateLayout();
            pn_algebraic.UpdateLayout();
            pn_steady.UpdateLayout();
        }

        protected override void OnTabPanelLeft() {
        }

        /// <summary>
        /// Clears _isRunning for a moment so inactivateOutputs really unregisters, which avoids
        /// double registrations. It then registers the chart tabs, every liquid pipe style, this
        /// panel on the first liquid pipe's XTSS and the time variable.
        /// </summary>
        private void activateOutputs() {
            bool restore = _isRunning;
            _isRunning = false;
            inactivateOutputs();
            _isRunning = restore;

            foreach (ITCPage p in tc.TabPages) {
                (p as IVariablesListenersContainer).RegisterListeners();
            }
            bool first = true;
            foreach (Pipe p in _table.Pipes.Values) {
                if (p.PipeStyle is LiquidPipeStyle) {
                    RunTimeVariablesPool.Instance.ListenToVariable(p.GetParameterSumoName("XTSS"), (p.PipeStyle as LiquidPipeStyle));
                    if (first) {
                        RunTimeVariablesPool.Instance.ListenToVariable(p.GetParameterSumoName("XTSS"), this);
                        first = false;
                    }
                }
            }
            RunTimeVariablesPool.Instance.ListenToVariable("Sumo__Time", this);

        }


        /// <summary>
        /// Does nothing during a run, so charts keep receiving values; otherwise it undoes every
        /// registration made by activateOutputs.
        /// </summary>
        private void inactivateOutputs() {
            if (_isRunning)
                return;
            foreach (ITCPage p in tc.TabPages) {
                (p as IVariablesListenersContainer).UnregisterListeners();
            }
            foreach (Pipe p in _table.Pipes.Values) {
                if (p.PipeStyle is LiquidPipeStyle) {
                    RunTimeVariablesPool.Instance.UnlistenToVariable(p.GetParameterSumoName("XTSS"), (p.PipeStyle as LiquidPipeStyle));
                    RunTimeVariablesPool.Instance.UnlistenToVariable(p.GetParameterSumoName("XTSS"), this);
                }
            }
            RunTimeVariablesPool.Instance.UnlistenToVariable("Sumo__Time", this);
        }

        public DyPanelTC GetChartTabs() {
            return tc;
        }

        /// <summary>
        /// Copies the pages and the selected index from another tab control into tc, replacing the
        /// current chart tabs.
        /// </summary>
        public void SetCharts(DyPanelTC chartTabs) {
            tc.TabPages.Clear();
            tc.TabPages.AddRange(chartTabs.TabPages);
            tc.SelectTab(chartTabs.SelectedIndex, true);
        }

        public void OnCallbackStarted(object sender, EventArgs e) {
            SuspendDrawing();
        }

        /// <summary>
        /// Progress is Time / StopTime: Time 2 with StopTime 8 gives 0.25. A StopTime of 0 gives 1.
        /// </summary>
        public void OnCallbackEnded(object sender, CallbackEndedEventArgs e) {
            _simprog = e.StopTime > 0 ? e.Time / e.StopTime : 1;
            ResumeDrawing();
            CallbackProcessed.Invoke(this, e);
        }

        private void SuspendDrawing() {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => doSuspendDrawing()));
                return;
            }
            doSuspendDrawing();
        }

        /// <summary>
        /// Freezes both the drawing board and the visible output tab while the engine writes a
        /// frame of values.
        /// </summary>
        private void doSuspendDrawing() {
            if (pn != null)
                pn.StartUpdate();
            if (tc.SelectedTab != null)
                (tc.SelectedTab as OutputTab).StartUpdate();
        }

        private int _lastprog = 0;

        /// <summary>
        /// Waits for the previous asynchronous repaint first. If new values need drawing and this
        /// is a worker thread, the repaint is queued with BeginInvoke so the engine thread is not
        /// blocked. With nothing to redraw, only the board's update mode ends; the selected output
        /// tab is resumed only in doResumeDrawing.
        /// </summary>
        private void ResumeDrawing() {

            if (_endinvoke != null) {
                EndInvoke(_endinvoke);
                _endinvoke = null;
            }
            if (_refreshneeded) {
                if (InvokeRequired) {
                    _endinvoke = BeginInvoke(new MethodInvoker(() => doResumeDrawing()));
                    return;
                }
                doResumeDrawing();
                return;
            } else if (pn != null)
                pn.StopUpdate(_refreshneeded);
        }

        /// <summary>
        /// Ends update mode on the board and the selected output tab. It pushes taskbar progress
        /// only when the integer percent changes: 0.254 and 0.258 both give 25, so the second call
        /// skips it. Exceptions are logged, not rethrown.
        /// </summary>
        private void doResumeDrawing() {
            try {
                if (pn != null)
                    pn.StopUpdate(_refreshneeded);
                if (_refreshneeded) {
                    int prog = (int)(_simprog * 100);
                    if (prog != _lastprog) {
                        TaskbarProgress.SetValue(this.ParentForm.Handle, Convert.ToInt32(prog), 100.0);
                        TaskbarProgress.SetState(this.ParentForm.Handle, TaskbarProgress.TaskbarStates.Normal);
                        _lastprog = prog;
                    }
                }
                if (tc.SelectedTab != null) {
                    (tc.SelectedTab as OutputTab).StopUpdate();
                }
                _refreshneeded = false;
            }
            catch (Exception ex) {
                SumoLogger.LogException(ex);
            }

        }

        #endregion event handlers

        /// <summary>
        /// Drops all chart and scenario tabs and the parameter selection, for example before
        /// another project is loaded.
        /// </summary>
        public void ClearControl() {

            tc.TabPages.Clear();
            tc.SelectTab(-1, false);
            tc_scenarios.TabPages.Clear();
            tc_scenarios.SelectTab(-1, false);
            ParameterSelection.Clear();

            HasRun = false;
        }

        /// <summary>
        /// On failure, disables every run button. On success, switches to the UI thread, enables
        /// the buttons, refreshes outputs from the engine and enables only the mode panels the
        /// model supports.
        /// </summary>
        public void OnModelInitialized(object sender, ModelLoadedArgs e) {
            if (!e.Success) {
                setButtonsEnabled(false);
                return;
            }
            if (this.InvokeRequired) {
                Invoke(new MethodInvoker(() => {
                    this.OnModelInitialized(sender, e);
                }));
                return;
            } else {
                setButtonsEnabled(true);
                if (pn != null)
                    pn.AllowPopupPanels = true;
                foreach (ITCPage tab in tc.TabPages) {
                    (tab as OutputTab).UpdateFromEngine(_table.Project.Engine);
                }
                activateOutputs();

                if (_table.Project.Engine.AlgebraicModel) {
                    enableButton(pn_algebraic);
                } else {
                    disableButton(pn_algebraic);
                    // A model without algebraic support moves an algebraic-tab selection (index 0)
                    // to the dynamic tab (index 2).
                    if (pn_left.SelectedIndex == 0) {
                        Invoke(new MethodInvoker(() => {
                            pn_left.SelectTab(2, false);
                        }));
                    }
                }

                if (_table.Project.Engine.DynamicModel) {
                    enableButton(pn_dynamic);
                    enableButton(pn_steady);
                } else {
                    disableButton(pn_dynamic);
                    disableButton(pn_steady);
                    // A model without dynamic support disables the steady and dynamic panels and
                    // selects the algebraic tab.
                    Invoke(new MethodInvoker(() => {
                        pn_left.SelectTab(0, false);
                    }));
                }
                pn_left.RefreshButtons();
            }
        }

        /// <summary>
        /// Stops the status timer, disables the run buttons and removes listeners that refer to the
        /// unloaded model.
        /// </summary>
        public void OnModelUnloaded(object sender, EventArgs e) {
            tm_simulationTimer.Stop();
            setButtonsEnabled(false);
            inactivateOutputs();
        }

        /// <summary>
        /// When disabling, the selected scenario stays enabled so its values remain readable during
        /// the run. With three tabs and the second selected, disabling leaves only the second
        /// enabled; enabling turns all three on.
        /// </summary>
        private void setScenariosEnabled(bool enabled) {
            if (tc_scenarios.InvokeRequired) {
                tc_scenarios.Invoke(new MethodInvoker(() => setScenariosEnabled(enabled)));
                return;
            }

            foreach (ITCPage page in tc_scenarios.TabPages) {
                if (enabled || page.ITCPage_Control != tc_scenarios.SelectedTab)
                    page.ITCPage_Control.Enabled = enabled;
            }
            tc_scenarios.RefreshButtons();
        }

        /// <summary>
        /// Marshals to the control's UI thread when needed, then enables it.
        /// </summary>
        private void enableButton(Control btn) {
            if (btn.InvokeRequired) {
                btn.Invoke(new MethodInvoker(() => {
                    btn.Enabled = true;
                }));
            } else {
                btn.Enabled = true;
            }
        }

        /// <summary>
        /// Locks or unlocks the stop time and data comm fields and their unit lists together.
        /// </summary>
        private void setSTDCEnabled(bool enabled) {
            if (this.InvokeRequired) {
                Invoke(new MethodInvoker(() => {
                    setSTDCEnabled(enabled);
                }));
                return;
            }
            this.tb_dataComm.Enabled = this.tb_stopTime.Enabled = this.cb_stunit.Enabled = this.cb_dcunit.Enabled = enabled;
        }

        /// <summary>
        /// Disables the control and greys its background, marshalling to its UI thread if needed.
        /// </summary>
        private void disableButton(Control btn) {
            if (btn.InvokeRequired) {
                btn.Invoke(new MethodInvoker(() => {
                    btn.Enabled = false;
                    btn.BackColor = System.Drawing.Color.LightGray;
                }));
            } else {
                btn.Enabled = false;
                btn.BackColor = System.Drawing.Color.LightGray;
            }

        }

        /// <summary>
        /// The enabled state still leaves pause and both interrupt buttons off, since nothing is
        /// running yet.
        /// </summary>
        private void setButtonsEnabled(bool enable) {
            if (enable) {
                enableButton(bt_coldstart);
                enableButton(bt_jacobianMode);
                enableButton(bt_steadyReset);
                enableButton(bt_hotstart);
                disableButton(bt_pause);
                enableButton(bt_steadystatestart);
                enableButton(bt_startalgebraic);
                enableButton(bt_steadystart);
                disableButton(bt_interruptalgebraic);
                disableButton(bt_interruptsteady);
                enableButton(bt_savestates);
                enableButton(bt_steadysavestates);
                enableButton(bt_loadstates);
                enableButton(bt_steadyloadstates);
            } else {
                disableButton(bt_coldstart);
                disableButton(bt_jacobianMode);
                disableButton(bt_steadyReset);
                disableButton(bt_hotstart);
                disableButton(bt_pause);
                disableButton(bt_steadystatestart);
                disableButton(bt_startalgebraic);
                disableButton(bt_steadystart);
                disableButton(bt_interruptalgebraic);
                disableButton(bt_interruptsteady);
                disableButton(bt_savestates);
                disableButton(bt_steadysavestates);
                disableButton(bt_loadstates);
                disableButton(bt_steadyloadstates);
            }
        }

        /// <summary>
        /// Validates both times, refuses if the core is busy, records the settings, then sends
        /// "maptoic" and "mode dynamic". It clears and re-registers the runtime listeners and
        /// starts with the converted millisecond values.
        /// </summary>
        internal void bt_hotstart_Click(object sender, EventArgs e) {
            if (double.IsNaN(StopTime) || double.IsNaN(DataComm)) {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SIMULATE_INVALIDTIMES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (CheckIfIsCoreBusy())
                return;
            tm_simulationTimer.Start();
            _coreIsBusy = true;
            LastSimulation.StartType = "Hot start";
            LastSimulation.DataComm = this.tb_dataComm.Text;
            LastSimulation.DataUnit = this.cb_dcunit.Text;
            LastSimulation.StopTime = this.tb_stopTime.Text;
            LastSimulation.StopUnit = this.cb_stunit.Text;
            _engine.SendCommand("maptoic");
            _engine.SendCommand("mode dynamic");
            setButtonsEnabled(false);
            Sumo.Engine.RunTimeVariablesPool.Instance.Clear();
            activateOutputs();
            bt_hotstart.BackColor = System.Drawing.Color.Blue;
            StartContinueCore(true, StopTime, DataComm);
        }

        /// <summary>
        /// The status timer is stopped because its tick reports only dynamic and steady progress.
        /// The algebraic run uses a fixed horizon of 3600 × 1000 × 24 = 86,400,000 ms, one day.
        /// </summary>
        private void bt_startalgebraic_Click(object sender, EventArgs e) {
            if (CheckIfIsCoreBusy())
                return;
            tm_simulationTimer.Stop();
            _coreIsBusy = true;
            LastSimulation.Reset();
            LastSimulation.StartType = "Algebraic";
            setButtonsEnabled(false);
            _engine.SendCommand("store pre-algebraic");
            _engine.SendCommand("mode algebraic");
            Sumo.Engine.RunTimeVariablesPool.Instance.Clear();
            activateOutputs();
            bt_startalgebraic.BackColor = System.Drawing.Color.Blue;
            HasRun = _engine.Initialized;
            this._simTimer.Reset();
            this._simTimer.Start();
            sendScripts(); // sendscripts must be called before start, or else they do not execute at all
            _triggerDynamicRun = false;
            _engine.Start(0, 3600.0 * 1000.0 * 24.0);
        }

        /// <summary>
        /// Stop time and data comm are recorded as "0". The core is reset, initialization commands
        /// are sent, then the cold-start commands. The engine starts with stop time 0 and a data
        /// comm of 3,600,000 ms.
        /// </summary>
        internal void bt_coldstart_Click(object sender, EventArgs e) {
            if (double.IsNaN(StopTime) || double.IsNaN(DataComm)) {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SIMULATE_INVALIDTIMES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (CheckIfIsCoreBusy())
                return;
            tm_simulationTimer.Start();
            _coreIsBusy = true;
            LastSimulation.StartType = "Cold start";
            LastSimulation.DataComm = "0";
            LastSimulation.DataUnit = this.cb_dcunit.Text;
            LastSimulation.StopTime = "0";
            LastSimulation.StopUnit = this.cb_stunit.Text;
            setButtonsEnabled(false);
            // Prevents _engine_SimulationFinished from saving a system state for this reset run.
            _resetRun = true;
            _engine.SendCommand("reset;");
            _engine.SendCommand("mode dynamic;");
            foreach (string cmd in _table.GetInputCommandsForCore(_engine.Core, SCSType.Initialize, true)) {
                _engine.Core.CSumo_Command_Send(cmd);
            }
            foreach (string cmd in _table.GetInputCommandsForCore(_engine.Core, SCSType.ColdStart, false)) {
                _engine.Core.CSumo_Command_Send(cmd);
            }
            Sumo.Engine.RunTimeVariablesPool.Instance.Clear();
            activateOutputs();
            bt_coldstart.BackColor = System.Drawing.Color.Blue;
            this._simTimer.Reset();
            StartContinueCore(true, 0, 3600 * 1000);

        }

        /// <summary>
        /// Sends the per-run scripts in a fixed order: the selected scenario's values, then the
        /// solver settings, then the user script. User commands therefore run last and can override
        /// the others.
        /// </summary>
        private void sendScripts() {
            bool restorelast = false;
            if (_lastScenarioPage != null) {
                _lastScenarioPage.ITCPage_Color = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Back;
                restorelast = true;
            }
            if (tc_scenarios.SelectedTab != null) {
                // Writes the selected scenario's values, keyed by its tab Tag, to scenario.scs in
                // the project data folder and tells the core to execute that file.
                ParameterSelection.WriteScriptForCore(Path.Combine(Project.ProjectDataPath, "scenario.scs"), (int)tc_scenarios.SelectedTab.Tag);
                _engine.Core.CSumo_Command_Send(string.Format("execute \"{0}\"", Path.Combine(Project.ProjectDataPath, "scenario.scs")));
                setScenariosEnabled(false);
                LastSimulation.Scenario = tc_scenarios.SelectedTab.Text;
                _lastScenarioPage = tc_scenarios.SelectedTab as ITCPage;
                if (_lastScenarioPage != null) {
                    _lastScenarioPage.ITCPage_Color = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Hover;
                    restorelast = true;
                }
            } else {
                LastSimulation.Scenario = "default";
            }

            // The toggle picks between two solver settings: Jacobian approximation mode 3 with the
            // longer steady-state sequence, or mode 1 with the shorter one.
            if (bt_jacobianMode.LeftPressed) {
                _engine.Core.CSumo_Command_Send("set Sumo__JacobianApproxMode 3;");
                _engine.Core.CSumo_Command_Send("set Sumo__CompositeSolverSequence_SteadyState \"1d3c2d\";");
            } else {
                _engine.Core.CSumo_Command_Send("set Sumo__JacobianApproxMode 1;");
                _engine.Core.CSumo_Command_Send("set Sumo__CompositeSolverSequence_SteadyState \"3c2d\";");
            }

            // Saves the script note to userscript.txt first so the core executes the current text.
            Project.Environment.ScriptForm.SaveNote(Project, "userscript.txt", false);

            _engine.Core.CSumo_Command_Send(string.Format("execute \"{0}\"", Path.Combine(Project.ProjectDataPath, "userscript.txt")));
            // Tab buttons are redrawn only when a scenario highlight changed.
            if (restorelast) tc_scenarios.RefreshButtons();
        }

        /// <summary>
        /// Shared start/continue path. Starting clears the dynamic-run trigger, so the chained hot
        /// start does not loop. The error counter is reset and the scripts are sent before the
        /// engine runs. Exceptions are shown in a box.
        /// </summary>
        private void StartContinueCore(bool start, double stopTime, double dataComm) {
            try {
                if (start)
                    _triggerDynamicRun = false;
                _errors = 0;
                sendScripts();
                _simTimer.Start();
                if (start) {
                    _engine.Start(stopTime, dataComm);
                } else {
                    _engine.Continue(stopTime, dataComm);
                }
                HasRun = _engine.Initialized;
            }
            catch (Exception ex) {
                SumoMessageBox.Show("Core error:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Toggles on _isRunning. While running it pauses the engine, and the paused message clears
        /// the busy flag. Otherwise it validates the times and continues to the new stop time.
        /// </summary>
        private void bt_pause_Click(object sender, EventArgs e) {
            if (CheckIfIsCoreBusy()) return;
            _coreIsBusy = true;
            if (_isRunning) {
                try {
                    _engine.Pause();
                    tm_simulationTimer.Stop();
                }
                catch (Exception f) {
                    SumoMessageBox.Show("Core error:\n\n" + f.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } else {
                if (double.IsNaN(StopTime) || double.IsNaN(DataComm)) {
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SIMULATE_INVALIDTIMES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // No core command is sent on this path, so the busy flag is cleared here.
                    _coreIsBusy = false;
                    return;
                }
                TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMCONTINUE"));
                LastSimulation.StartType = "Continue";
                LastSimulation.DataComm = this.tb_dataComm.Text;
                LastSimulation.DataUnit = this.cb_dcunit.Text;
                LastSimulation.StopTime = this.tb_stopTime.Text;
                LastSimulation.StopUnit = this.cb_stunit.Text;
                setButtonsEnabled(false);
                Sumo.Engine.RunTimeVariablesPool.Instance.Clear();
                activateOutputs();
                bt_pause.BackColor = System.Drawing.Color.Blue;
                StartContinueCore(false, StopTime, DataComm);
                tm_simulationTimer.Start();
            }
        }

        /// <summary>
        /// Writes the stop and data comm text and unit indexes, the selected scenario index and the
        /// Jacobian toggle as attributes. Each scenario tab except "+" becomes an element listing
        /// every selected parameter with its value for that scenario id.
        /// </summary>
        public void ObjectXML(IStringBuilder sbuilder, string tab) {
            sbuilder.Append(tab + "<Simulate");
            sbuilder.AddXmlParam("StopTime", _lastStopTime);
            sbuilder.AddXmlParam("StopTimeUnit", _lastStopUnit.ToString());
            sbuilder.AddXmlParam("DataComm", _lastDataComm);
            sbuilder.AddXmlParam("DataCommUnit", _lastDataUnit.ToString());
            sbuilder.AddXmlParam("ScenarioIndex", tc_scenarios.SelectedIndex.ToString());
            sbuilder.AddXmlParam("DynamicJacobianMode", bt_jacobianMode.LeftPressed.ToString());
            sbuilder.Append(">\n");
            foreach (ITCPage paramset in tc_scenarios.TabPages) {
                if (paramset.ITCPage_Control.Text != "+") {
                    sbuilder.Append(tab + "  <scenario");
                    int id = (int)paramset.ITCPage_Control.Tag;
                    sbuilder.AddXmlParam("id", id.ToString());
                    sbuilder.AddXmlParam("name", paramset.ITCPage_Control.Text);
                    sbuilder.AddXmlParam("active", (paramset == _lastScenarioPage).ToString());
                    sbuilder.Append(">\n");
                    foreach (KeyValuePair<Parameter, ParameterSelection.ParameterValues> pair in ParameterSelection.Parameters) {
                        sbuilder.Append(tab + "    <parameter");
                        sbuilder.AddXmlParam("sumosymbol", pair.Key.Symbol);
                        sbuilder.AddXmlParam("value", pair.Value.GetValue(id));
                        sbuilder.AddXmlParam("ownerunit", pair.Value.OwnerSelection.ProcUnit.ToString());
                        if (pair.Value.OwnerSelection.Model != null)
                            sbuilder.AddXmlParam("ownermodel", pair.Value.OwnerSelection.Model.Name);
                        else
                            sbuilder.AddXmlParam("ownermodel", "");
                        sbuilder.Append("/>\n");
                    }
                    sbuilder.CloseXmlTag("scenario");
                }
            }
            sbuilder.CloseXmlTag("Simulate");
        }

        /// <summary>
        /// Runs on the UI thread. Setting the texts and indexes raises the change handlers, which
        /// record the values as the last ones. Missing attributes fall back to the same defaults
        /// Init uses.
        /// </summary>
        public void FromXML(XmlNode node) {
            if (this.InvokeRequired) {
                Invoke(new MethodInvoker(() => FromXML(node)));
                return;
            }
            tb_stopTime.Text = ProjectXmlHelper.ReadParamString(node, "StopTime", "1");
            tb_dataComm.Text = ProjectXmlHelper.ReadParamString(node, "DataComm", "1");
            cb_stunit.SelectedIndex = ProjectXmlHelper.ReadParamInt(node, "StopTimeUnit", 1);
            cb_dcunit.SelectedIndex = ProjectXmlHelper.ReadParamInt(node, "DataCommUnit", 2);
            bt_jacobianMode.LeftPressed = ProjectXmlHelper.ReadParamBool(node, "DynamicJacobianMode", true);

            // Scenario tabs are rebuilt from the scenario elements; maxid tracks the highest id so
            // new scenarios do not reuse one.
            tc_scenarios.TabPages.Clear();
            int maxid = 0;
            foreach (XmlNode paramnode in node.ChildNodes) {
                if (paramnode.Name == "scenario") {
                    DyVerticalLayout page = new DyVerticalLayout();
                    if (ProjectXmlHelper.ReadParamBool(paramnode, "active", false)) {
                        _lastScenarioPage = page;
                        page.ITCPage_Color = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Hover;
                    }
                    int id = ProjectXmlHelper.ReadParamInt(paramnode, "id", 0);
                    page.Tag = id;
                    page.Text = ProjectXmlHelper.ReadParamString(paramnode, "name", "unnamed scenario");
                    if (id > maxid) maxid = id;
                    tc_scenarios.TabPages.Add(page);
                    foreach (XmlNode varnode in paramnode.ChildNodes) {
                        if (varnode.Name == "parameter") {
                            string sym = ProjectXmlHelper.ReadParamString(varnode, "sumosymbol", "");
                            string val = ProjectXmlHelper.ReadParamString(varnode, "value", "");
                            // -1 marks a parameter without an owning unit. A missing attribute
                            // gives -999, which is not -1 and not a unit key, so the parameter is
                            // dropped.
                            int ownunit = ProjectXmlHelper.ReadParamInt(varnode, "ownerunit", -999);
                            string ownmodel = ProjectXmlHelper.ReadParamString(varnode, "ownermodel", "");
                            Model m = ModelPalette.Instance().GetModel(ownmodel);
                            // An empty model name means not a model parameter; a named model that
                            // is not in the palette drops the parameter.
                            if (m == null && ownmodel != "") {
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ProjectIssues, string.Format("Scenario '{2}': Bad model for {0}. Parameter dropped (value: {1})", sym, val, page.Text)
                                    , "-", BasicErrorTypes.Error));
                                continue;
                            }
                            if (ownunit != -1 && !_table.Units.ContainsKey(ownunit)) {
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ProjectIssues, string.Format("Scenario '{2}': Bad unit for {0}. Parameter dropped (value: {1})", sym, val, page.Text)
                                    , "-", BasicErrorTypes.Error));
                                continue;
                            }
                            // Get the parameter
                            Parameter param = null;
                            SymbolCompatibilty compat = null;
                            ProcUnit owner = _table.Units.ContainsKey(ownunit) ? _table.Units[ownunit] : null;
                            string ownername = "";
                            try {
                                // Model parameter: the symbol is mapped through the converter. If
                                // a unit owns it, the unit's custom copy for that model is used.
                                if (m != null) { // model parameter
                                    ownername = m.Name;
                                    Project.Environment.UnitExpander.UpdateModelParameters(m);
                                    compat = PluginList.PUConverter.GetSymbol(sym, m.Parameters.ParameterBySymbol);
                                    param = m.Parameters.ParameterBySymbol[compat.ToSymbol];
                                    if (owner != null) {
                                        param = owner.CustomModelParameters[ownmodel][param];
                                    }
                                } else if (owner != null) {
                                    ownername = owner.VisibleName;
                                    Project.Environment.UnitExpander.UpdateUnitParameters(_table, owner);
                                    compat = PluginList.PUConverter.GetSymbol(sym, owner.Parameters.ParameterBySymbol);
                                    if(compat != null)
                                        param = owner.Parameters.ParameterBySymbol[compat.ToSymbol];
                                    else
                                        param = null;
                                } else {
                                    // Plant-level parameter: looked up in the plant-wide
                                    // parameters, then the SRT unit, then the flow-dependent unit.
                                    ownername = "Plant";
                                    Project.Environment.UnitExpander.UpdatePlantwideParameters(_table);
                                    if (_table.Plantwide.Parameters.ParameterBySymbol.ContainsKey(sym)) {
                                        param = _table.Plantwide.Parameters.ParameterBySymbol[sym];
                                    } else if (_table.SRTUnit.Parameters.ParameterBySymbol.ContainsKey(sym)) {
                                        param = _table.SRTUnit.Parameters.ParameterBySymbol[sym];
                                    } else if (_table.FlowDepUnit.Parameters.ParameterBySymbol.ContainsKey(sym)) {
                                        param = _table.FlowDepUnit.Parameters.ParameterBySymbol[sym];
                                    }
                                }
                                if (compat != null && !string.IsNullOrEmpty(compat.Message)) {
                                    Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().TranslateEntryWithDefault(compat.Message, compat.Message, sym, ownername, val), "-", 5);
                                }
                                // A null or unresolved param throws here or above. The catch turns
                                // that into a "symbol not found" warning and skips the parameter.
                                param.AvailableOnSimulateTab = true;
                                if (!ParameterSelection.Parameters.ContainsKey(param))
                                    ParameterSelection.Add(owner, m, param);
                                // When the symbol was converted, the stored value goes through the
                                // converter's value mapping before it is saved for this scenario
                                // id.
                                if (compat != null)
                                    ParameterSelection.Parameters[param].SetValue(id, SumoConverter.ToString(compat.GetNewValue(val.ToDouble())));
                                else
                                    ParameterSelection.Parameters[param].SetValue(id, val);
                            }
                            catch (Exception ex) {
                                SumoLogger.LogException(ex);
                                Project.ErrorManager.AddError(BasicErrorTypes.Warning, string.Format("Scenario '{2}': Sumo symbol {0} not found. Parameter dropped (value: {1})", sym, val, page.Text)
                                    , "-", 5);
                            }
                        }
                    }
                }
            }
            // The next id is one past the highest loaded: ids 0 and 3 give 4, so the "+" tab and
            // new scenarios get ids above 3.
            ParameterSelection.NextID = maxid + 1;
            if (tc_scenarios.TabPages.Count > 0) {
                DyVerticalLayout page = new DyVerticalLayout();
                page.Text = "+";
                page.Tag = ParameterSelection.GetId();
                tc_scenarios.TabPages.Add(page);
                // With the tabs already present, this only rebuilds the scenario layouts.
                ParameterSelection_CollectionModified(this, null);
            }
            // Without a stored index, the last tab is selected.
            tc_scenarios.SelectTab(ProjectXmlHelper.ReadParamInt(node, "ScenarioIndex", tc_scenarios.TabPages.Count - 1), false);
        }

        /// <summary>
        /// This panel is registered as a listener in activateOutputs, but incoming values are
        /// ignored.
        /// </summary>
        public void SetVariable(double time, double value) {
        }

        public void SetVariable(double time, string value) {

        }


        private bool HasEnabledTable(List<InputDataTable> tables) {
            foreach (InputDataTable t in tables) {
                if (t.Enabled) return true;
            }
            return false;
        }

        public bool GetAlways() {
            return false;
        }

        /// <summary>
        /// Any value loaded from a system state marks the display for a full repaint on the next
        /// ResumeDrawing.
        /// </summary>
        public void LoadSystemStateValue(double value) {
            _refreshneeded = true;
        }

        /// <summary>
        /// After a state file is loaded, a hot start from that state is allowed.
        /// </summary>
        public void OnEngineSystemStateLoaded(object sender, StringEventArgs e) {

            this.HasRun = true;
            enableButton(bt_hotstart);
        }

        public void Empty() {
            if (this.InvokeRequired) {
                this.Invoke(new MethodInvoker(() => Empty()));
            } else {
                if (pn != null)
                    pn.Refresh();
            }
        }

        /// <summary>
        /// Re-applies the project's splitter positions whenever the panel becomes visible.
        /// </summary>
        private void Simulate_VisibleChanged(object sender, EventArgs e) {
            if (Visible && _table != null && _table.Project != null) {
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
            }
        }
        /// <summary>
        /// Marks the display for a full repaint on the next ResumeDrawing.
        /// </summary>
        public void DrawAllowedNow() {
            _refreshneeded = true;
        }
        private bool surpresserrors, surpresswarnings;
        #endregion functions

        #region events
        /// <summary>
        /// Asks for an .xlsx path, fills the report template from the process code folder with the
        /// project, announces the file and offers to open it with Process.Start.
        /// </summary>
        private void bt_report_Click(object sender, EventArgs e) {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Choose report location";
            sfd.FileName = Project.Name + ".xlsx";
            sfd.Filter = "Excel files (*.xlsx)|*.xlsx";
            if (sfd.ShowDialog() != DialogResult.OK) {
                return;
            }
            ReportProject project = new ReportProject(Path.Combine(GlobalSumo.Settings.ProgramSettings.GetProcessCodeFolderPath(), "Templates/reporttemplate.xlsx"));
            project.Begin(sfd.FileName);
            project.Write(_table.Project);
            string fn = project.ReportMaker.FileName;
            TextBroadcaster.Broadcast(this, this, BroadCastType.StatusTemp, LanguageSupport.Instance().Translate("@TR_STATUS_REPORTSUCCEED", fn));
            project.Close();
            if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_MSGBOX_REPORTSUCCEED", fn), LanguageSupport.Instance().Translate("@TR_MSGBOX_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                System.Diagnostics.Process.Start(fn);
            }
        }

        #endregion events

        /// <summary>
        /// A right click on a tab header selects that tab and opens the rename/delete menu; clicks
        /// outside the headers are ignored.
        /// </summary>
        private void tc_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                _context = sender as DyPanelTC;
                for (int i = 0; i < _context.TabCount; i++) {
                    if (_context.GetTabRect(i).Contains(e.Location)) {
                        _context.SelectTab(i, false);
                        cm_tabs.Show(_context, e.Location);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only double clicks inside the header strip's button range open the rename editor for the
        /// tab under the cursor.
        /// </summary>
        private void tc_MouseDoubleClick(object sender, MouseEventArgs e) {
            _context = sender as DyPanelTC;
            if (e.Button == MouseButtons.Left && e.Location.X >= _context.UIButtonStartX && e.Location.X <= _context.UIButtonEndX) {
                for (int i = 0; i < _context.TabCount; i++) {
                    if (_context.GetTabRect(i).Contains(e.Location)) {
                        _context.SelectTab(i, false);
                        RenameOutputTab(sender, e);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the editor closes it without applying the text.
        /// </summary>
        private void tb_renametab_Leave(object sender, EventArgs e) {
            tb_renametab.Visible = false;
            _context.RefreshButtons();
        }

        /// <summary>
        /// Places the hidden text box exactly over the selected tab header: it converts the header
        /// rectangle to screen and then to panel coordinates, copies the name and selects it all.
        /// </summary>
        private void RenameOutputTab(object sender, EventArgs e) {
            if (_context.SelectedIndex >= 0) {
                int index = _context.SelectedIndex;
                Rectangle tabrect = _context.GetTabRect(index);
                Point p = _context.PointToScreen(new Point(tabrect.Left, tabrect.Top));
                p = this.PointToClient(p);
                tb_renametab.Left = p.X;
                tb_renametab.Top = p.Y;
                tb_renametab.Width = tabrect.Width;
                tb_renametab.Height = tabrect.Height;
                tb_renametab.Text = _context.SelectedTab.Text;
                tb_renametab.Visible = true;
                tb_renametab.Focus();
                tb_renametab.SelectionStart = 0;
                tb_renametab.SelectionLength = tb_renametab.Text.Length;
            }
        }

        /// <summary>
        /// Enter applies a non-blank name through an undo command for whichever tab control is
        /// being edited, then closes the editor. Blank names close it unchanged. Escape closes it
        /// without renaming.
        /// </summary>
        private void tb_renametab_KeyPress(object sender, KeyPressEventArgs e) {
            if (e.KeyChar == '\r') {
                if (_context.SelectedIndex >= 0 && !string.IsNullOrWhiteSpace(tb_renametab.Text)) {
                    if (_context == tc) {
                        UndoManager.Instance.Execute(new CommandRenameOutputTab(Project, tc.SelectedTab as OutputTab, tc, tb_renametab.Text));
                    } else if (_context == tc_scenarios) {
                        UndoManager.Instance.Execute(new CommandRenameScenario(Project, tc_scenarios, tc_scenarios.SelectedTab as DyVerticalLayout, tb_renametab.Text));
                    }
                }
                e.Handled = true;
                tb_renametab.Visible = false;
                _context.RefreshButtons();
            } else if (e.KeyChar == Constants.Keys.Esc) {
                // escape
                tb_renametab.Visible = false;
                e.Handled = true;
                tc.RefreshButtons();
            }
        }

        private void mi_rename_Click(object sender, EventArgs e) {
            RenameOutputTab(sender, e);
        }

        /// <summary>
        /// Deletes the selected chart or scenario tab through the undo manager, depending on which
        /// control opened the menu.
        /// </summary>
        private void mi_delete_Click(object sender, EventArgs e) {
            if (_context.SelectedIndex >= 0) {
                if (_context == tc) {
                    UndoManager.Instance.Execute(new CommandDeleteOutputTab(Project, tc.SelectedTab as OutputTab, tc));
                } else if (_context == tc_scenarios) {
                    UndoManager.Instance.Execute(new CommandDeleteScenario(Project, tc_scenarios, tc_scenarios.SelectedTab as DyVerticalLayout));
                }
            }
        }

        #region sreport callbacks
        /// <summary>
        /// Stores the splitter ratios in the project so Init and Simulate_VisibleChanged can
        /// restore them.
        /// </summary>
        private void fp_SplitterMoved(object sender, EventArgs e) {
            _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
            _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
        }

        /// <summary>
        /// Switches to steady mode and then maps to initial conditions, the reverse of the hot
        /// start order. It sends scripts before the start and runs to a fixed one-day horizon of
        /// 86,400,000 ms.
        /// </summary>
        private void bt_startsteady_Click(object sender, EventArgs e) {
            if (CheckIfIsCoreBusy())
                return;
            _coreIsBusy = true;
            LastSimulation.Reset();
            LastSimulation.StartType = "Steady";
            setButtonsEnabled(false);
            _engine.SendCommand("mode steady");
            _engine.SendCommand("maptoic");
            Sumo.Engine.RunTimeVariablesPool.Instance.Clear();
            activateOutputs();
            bt_steadystart.BackColor = System.Drawing.Color.Blue;
            HasRun = _engine.Initialized;
            this._simTimer.Reset();
            this._simTimer.Start();
            sendScripts(); // sendscripts must be called before start, or else they do not execute at all
            _triggerDynamicRun = false;
            _engine.Start(0, 3600.0 * 1000.0 * 24.0);
            tm_simulationTimer.Start();
        }

        /// <summary>
        /// Validates the dynamic times first because the chained hot start needs them. The trigger
        /// is set after bt_startsteady_Click, which clears it, so the order matters: set before,
        /// the chain would never fire.
        /// </summary>
        internal void bt_steadystatestart_Click(object sender, EventArgs e) {
            if (double.IsNaN(StopTime) || double.IsNaN(DataComm)) {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SIMULATE_INVALIDTIMES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (CheckIfIsCoreBusy())
                return;
            tm_simulationTimer.Start();
            // The busy flag is not set yet, so the steady start's own busy check passes.
            bt_startsteady_Click(sender, e);
            _triggerDynamicRun = true;

            LastSimulation.StartType = "Steadystate start";
            LastSimulation.DataComm = this.tb_dataComm.Text;
            LastSimulation.DataUnit = this.cb_dcunit.Text;
            LastSimulation.StopTime = this.tb_stopTime.Text;
            LastSimulation.StopUnit = this.cb_stunit.Text;

            bt_steadystatestart.BackColor = System.Drawing.Color.Blue;
        }
        public void DPIChanged(object sender, DPIChangedEventArgs e) {
            // Header height scales from 20 px: a scale of 1.5 gives 30.
            pn_left.ButtonHeight = tc_scenarios.ButtonHeight = tc.ButtonHeight = (int)(20 * Constants.DPI.DPIScale);
            ResizeTopLeft();
        }
        private void ResizeTopLeft() {
            pn_dynamic.UpdateLayout();

            pn_steady.UpdateLayout();

            pn_algebraic.UpdateLayout();
        }
        /// <summary>
        /// Pauses the steady solve; the engine's paused message clears the busy flag and re-enables
        /// the buttons.
        /// </summary>
        private void bt_interrputsteady_Click(object sender, EventArgs e) {
            if (CheckIfIsCoreBusy())
                return;
            _coreIsBusy = true;
            bt_interruptsteady.BackColor = System.Drawing.Color.Blue;
            try {
                _engine.Pause();
            }
            catch (Exception ex) {
                SumoMessageBox.Show("Core error:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion sreport callbacks

        /// <summary>
        /// Fires every 500 ms during runs. In dynamic mode it splits the simulated days into days,
        /// hours, minutes and seconds: 0.5625 days gives 13.5 hours, hence "0d 13h 30m 0.000s". In
        /// steady mode it shows the solver progress variable when the core has it.
        /// </summary>
        private void tm_simulationTimer_Tick(object sender, EventArgs e) {
            if (_engine.RunningMode == "dynamic") {
                double time = _engine.GetCurrentSimTimeInDays();
                int d = (int)time;
                time -= d;
                time *= 24;
                int h = (int)time;
                time -= h;
                time *= 60;
                int m = (int)time;
                time -= m;
                time *= 60;
                string str = d.ToString() + "d " + h.ToString() + "h " + m.ToString() + "m " + time.ToString("0.000", CultureInfo.InvariantCulture) + "s";
                TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMINPROGRESS", str));

            } else if (_engine.RunningMode == "steady") {
                if (_engine.Variables.ContainsKey("Sumo__AlgebraicSolver_Progress")) {
                    TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_STEADYSTATESTATUS", Sumo.Support.Conversion.DConv.Reformat(_engine.Core.CSumo_Var_Get("Sumo__AlgebraicSolver_Progress"), 1)));
                }
            }
        }

        /// <summary>
        /// Shows a warning and returns true while a previous command is still waiting for the
        /// core's answer.
        /// </summary>
        private bool CheckIfIsCoreBusy() {
            if (_coreIsBusy) {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_SIMULATE_COREISBUSY"), LanguageSupport.Instance().Translate("@WARNING_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any resize of one run panel re-lays out all three.
        /// </summary>
        private void pn_dynamic_SizeChanged(object sender, EventArgs e) {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: simulate pn_dynamic");
            ResizeTopLeft();
        }

        private void pn_steady_Resize(object sender, EventArgs e) {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: simulate pn_steady");
            ResizeTopLeft();
        }

        private void pn_algebraic_Resize(object sender, EventArgs e) {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: simulate pn_algebraic");
            ResizeTopLeft();
        }

        /// <summary>
        /// Only the visible scenario is re-laid out; the others are updated when they are selected.
        /// </summary>
        private void tc_scenarios_Resize(object sender, EventArgs e) {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: simulate tc_scenarios");
            DyVerticalLayout layout = tc_scenarios.SelectedTab as DyVerticalLayout;
            if (layout != null) {
                layout.UpdateLayout();
            }
        }

        /// <summary>
        /// Selecting the "+" tab runs the add-scenario command, which creates a scenario from that
        /// tab through the undo manager.
        /// </summary>
        private void tc_scenarios_TabSelected(object sender, EventArgs e) {
            tb_renametab.Visible = false;
            DyVerticalLayout layout = tc_scenarios.SelectedTab as DyVerticalLayout;
            if (layout != null) {
                layout.UpdateLayout();
                if (layout.Text == "+") {
                    // Add new scenario
                    UndoManager.Instance.Execute(new CommandAddScenario(Project, tc_scenarios, layout, ParameterSelection));
                }
            }
        }

        private void tc_TabSelected(object sender, EventArgs e) {
            tb_renametab.Visible = false;
        }

        private void bt_savestates_Click(object sender, EventArgs e) {
            using (SaveFileDialog dlg = new SaveFileDialog()) {
                dlg.Filter = "Sumo System States *.ss|*.ss";
                dlg.Title = "save states dialog";
                dlg.InitialDirectory = _table.Project.ProjectDataPath;
                if (dlg.ShowDialog() == DialogResult.OK) {
                    // The dialog returns a full path, and Path.Combine returns a rooted second
                    // argument unchanged, so the chosen location is used as is.
                    _engine.SaveSystemState(Path.Combine(_table.Project.ProjectDataPath, dlg.FileName), true);
                }
            }
        }

        private void bt_loadstates_Click(object sender, EventArgs e) {
            using (OpenFileDialog dlg = new OpenFileDialog()) {
                dlg.Filter = "Sumo System States *.ss|*.ss";
                dlg.Title = "open state dialog";
                dlg.InitialDirectory = _table.Project.ProjectDataPath;
                if (dlg.ShowDialog() == DialogResult.OK) {
                    LoadState(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// After the user confirms, sends the initialization commands, loads the chosen state file,
        /// then starts dynamic mode with stop time 0 so the loaded values are applied without
        /// advancing time.
        /// </summary>
        private void LoadState(string state) {
            if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_SIMULATE_MESSAGE_LOADSTATE"), LanguageSupport.Instance().TranslateEntryWithDefault("Sumo", "Sumo"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;
            foreach (string cmd in _table.GetInputCommandsForCore(_engine.Core, SCSType.Initialize, false)) {
                _engine.Core.CSumo_Command_Send(cmd);
            }
            _engine.LoadSystemState(Path.Combine(_table.Project.ProjectDataPath, state), false);
            _engine.Core.CSumo_Command_Send("mode dynamic; set Sumo__StopTime 0; start");
        }
    }
}
