/*
 * Builds and runs the application's main window: it wires the editing panels, engine, model
 * builder and system code into one shared environment, then shows the form and starts background
 * work. The constructor only creates the components and keeps the window hidden and fully
 * transparent; SplashInit must be called afterwards to load languages, parse the system code,
 * create the default project, subscribe the panels to builder and engine events and finally make
 * the form visible. A background worker then keeps unit parameters and code in step with plant
 * edits by polling the undo history. The current project is held in a static field, so every
 * instance and the worker share it.
 */
using Ionic.Zip;
using Sumo.Engine;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.VariableTrees;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.PlantWide;
using Sumo.GUI.Panels.Simulation;
using Sumo.GUI.Panels.WelcomeToSumo;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Logic.SystemCodes.Commands;
using Sumo.Support.DataManipulation;
using Sumo.Support.Examples;
using Sumo.Support.Initialization;
using Sumo.Support.Undomanager;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Translation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using SumoOpc;
using Sumo.TheSumoGame;
using System.Windows.Input;
using System.Threading;
using System.Xml.Serialization;
using Ionic.Crc;
using System.ComponentModel;

namespace Sumo.GUI.Main
{
    /// <summary>
    /// Principal form of the Sumo interface.
    /// </summary>
    internal partial class MainForm : Form
    {
        private bool _firstSave = true;
        private TrackBar _zoombar = new TrackBar();
        private ExampleCollection _examples = new ExampleCollection();
        /// <summary>
        /// Reference DPI the layout was designed at; the DPI handler scales against it.
        /// </summary>
        private const int _designTimeDPI = 96;
        private WorkingTable _table;
        private bool _demo = true;
        /// <summary>
        /// Notes and script share NoteForm; the constructor flag chooses the role, and both are
        /// handed to the environment in SplashInit.
        /// </summary>
        private AdvancedCoreWindow form_acw = new AdvancedCoreWindow();
        private NoteForm form_notes = new NoteForm(true);
        private NoteForm form_script = new NoteForm(false);
        /// <summary>
        /// When false, charts are moved between the output setup and simulate panels around chart
        /// loading instead of staying on the output setup.
        /// </summary>
        private bool _chartsOnOutputSetup = true;
        internal MixedSettingsMgr _settings;
        private BackgroundModelBuilder _builder;
        private ProtoEngine _engine;
        private BasicProjectFactory _projectFactory;
        private DateTime _loadedProjectStamp = DateTime.Now;
        /// <summary>
        /// Runs _backgroundExpander_DoWork; it supports cancellation, which is checked between
        /// units and between polling rounds.
        /// </summary>
        private BackgroundWorker _backgroundExpander = new BackgroundWorker();
        private System.Windows.Forms.Timer _loadtimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer _plantwideChecker = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer _performanceTimer = new System.Windows.Forms.Timer();
        public bool Initialized;
        private bool _quiting;
        private bool _firstbuild = true;
        private bool needinit = true;
        /// <summary>
        /// Progress marker of the background expander: "!" until its first round, "WIP" while units
        /// are being re-expanded, "OK" when nothing changed since the last round.
        /// </summary>
        private string _expanding = "!";
        private LinkedList<AutoSaveInfo> _autosaves = new LinkedList<AutoSaveInfo>();
        private string _autosavedir = "";
        /// <summary>
        /// Static so that the public CurrentProject property and the worker thread see the same
        /// project instance.
        /// </summary>
        private static BasicProject _currentProject;
        private SettingsForm form_settings = new SettingsForm();
        private LoadingForm form_splash;
        private BasicDrawingBoard _basicDrawingBoard;
        private StatusBarMgr _statusMgr;
        private bool _nozoombackfeed;
        internal ISystemCode _systemcode;
        private DPIHandler _dpihandler;
        private bool _viewer = false;
        private WaitForFinish form_wff;
        private LoadingForm form_loading;
        private int _lcount;
        /// <summary>
        /// While true the background expander only sleeps, so units are not expanded while a file
        /// is being loaded.
        /// </summary>
        private bool _loadingFile = false;
        private bool _loaded = false;

        // State of global save
        private volatile SaveState _savestate;

        public static BasicProject CurrentProject
        {
            get { return _currentProject; }
        }

        private SaveState SaveState
        {
            get { return _savestate; }
            // Every change is logged with the writing thread's name, which is why threads are
            // named in the constructor and the worker.
            set
            {
                SumoLogger.LogDebug(LogCategory.SAVE, "Setting Save State to {0} from thread {1}", value, Thread.CurrentThread.Name);
                _savestate = value;
            }
        }

        public BackgroundModelBuilder Builder
        {
            get { return _builder; }
        }

        public ExampleCollection Examples
        {
            get { return _examples; }
        }

        private bool _forcedClear;
        private bool _initialized = false;
        private long _memory;
        private long _maxmemory;
        /// <summary>
        /// Bytes in one mebibyte (2^20), for turning byte counts into megabytes.
        /// </summary>
        private const long _mega = 1048576;
        private bool _nocompile_forced = false;
        private bool _autosavemissed = false;
        private int _st_time = 0;

        private IContainer components;
        internal DyTabControl tc;
        private DyTabPage tp_drawingboard;
        private DyTabPage tp_plantwide;
        private DrawingBoard dboard;
        private DyTabPage tp_modelsetup;
        private OpenFileDialog ofd_loadxml;
        private ModelSetup msetup;
        private ToolStripMenuItem mi_file;
        private ToolStripMenuItem mi_save;
        private ToolStripMenuItem mi_saveAs;
        private ToolStripMenuItem mi_edit;
        private ToolStripMenuItem mi_undo;
        private ToolStripMenuItem mi_redo;
        private ToolStripMenuItem mi_delete;
        private ToolStripMenuItem mi_selectAll;
        private ToolStripMenuItem mi_clearSelection;
        private ToolStripMenuItem mi_copy;
        private ToolStripMenuItem mi_paste;
        private ToolStripMenuItem mi_view;
        private ToolStripMenuItem mi_pipenames;
        internal MenuStrip menu;
        private StatusStrip ss;
        private ToolStripStatusLabel ts_log;
        private SaveFileDialog sfd_savetsv;
        private DyTabPage tp_input;
        private DyTabPage tp_inputconstants;
        private DyTabPage tp_monitor;
        private DyTabPage tp_simulate;
        private Simulate sim;
        private Sumo.GUI.Panels.OutputConfiguration.Monitor monitor;
        private PlantWideCode plantwide;
        private ToolStripStatusLabel lb_status;
        private Panel pn_popupundo;
        private System.Windows.Forms.Label lb_undo;
        private System.Windows.Forms.Label lb_undopopuptext;
        private InputDynamicSetup inputsetup;
        private InputConstantsSetup inputconstants;
        private ToolStripMenuItem mi_newProject;
        private ToolStripMenuItem mi_openProject;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mi_closeProject;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mi_quit;
        private ToolStripStatusLabel lb_graphicsStatus;
        private ToolStripMenuItem mi_help;
        private ToolStripMenuItem mi_about;
        private ToolStripMenuItem mi_showProcUnitnames;
        private ToolStripMenuItem mi_anallang;
        private ToolStripMenuItem mi_resetbuild;
        private ToolStripSeparator toolStripMenuItem1;
        private DyTabPage tp_base;
        private System.Windows.Forms.TextBox tb_machinecode;
        private System.Windows.Forms.Label lb_machinecode;
        private ToolStripMenuItem mi_debugtooltip;
        private ToolStripMenuItem mi_directories;
        private ToolStripMenuItem mi_installdir;
        private ToolStripMenuItem mi_logdir;
        private ToolStripStatusLabel lb_model;
        private ToolStripMenuItem mi_procunitinfo;
        public ToolStripMenuItem mi_advanced;
        private ToolStripMenuItem mi_viewnametypes;
        private ToolStripMenuItem mi_switchtoGUInames;
        private ToolStripMenuItem mi_switchtoSUMOnames;
        private System.Windows.Forms.Timer tm_autosave;
        private ProjectInfoPanel _errorpanel;
        private ToolStripSplitButton bt_messagepane;
        private WelcomeScreen _welcome;
        private ToolStripMenuItem gCCollectToolStripMenuItem;
        private ToolStripMenuItem mi_options;
        private ToolStripMenuItem mi_unitsystem;
        private ToolStripMenuItem mi_zoomtype;
        private ToolStripMenuItem mi_zoomtopleft;
        private ToolStripMenuItem mi_zoommouse;
        private ToolStripMenuItem mi_language;
        private ToolStripMenuItem mi_usersettings;
        private ToolStripMenuItem mi_examples;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem mi_zoomToPlant;
        private ToolStripMenuItem mi_findUnitOrPipe;
        private ToolStripMenuItem mi_corewindow;
        private ToolStripMenuItem mi_projectdir;
        private ToolStripMenuItem mi_modellib;
        private ToolStripMenuItem mi_connectionCircles;
        private ToolStripMenuItem mi_saveasemail;
        private System.Windows.Forms.Label lb_statusCopy;
        public ToolStripMenuItem mi_debug;
        private ToolStripMenuItem mi_userscript;
        private ToolStripMenuItem showDPIToolStripMenuItem;
        private ToolStripMenuItem mi_updateParameters;
        private ToolStripMenuItem mi_notes;
        private ToolStripMenuItem mi_variableIdentifier;
        private ToolStripMenuItem mi_variablename;
        private ToolStripMenuItem mi_variablesymbol;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem mi_welcomepage;
        private System.Windows.Forms.Timer tm_saveTimer;
        private DyTabPage tp_game;
        private TheSumoPanel theSumoPanel1;
        private ToolStripMenuItem mi_tools;
        private ToolStripMenuItem mi_updateinitialconditions;
        private ToolStripMenuItem mi_customlib;

        /// <summary>
        /// Creates the main form
        /// </summary>
        public MainForm(MixedSettingsMgr settings, BackgroundModelBuilder builder, ProtoEngine engine)
        {
            // The DPI handler is published to the global settings before InitializeComponent runs,
            // so that it is already there when the controls are built.
            SumoSettings.GUISettings.DPIHandler = _dpihandler = new DPIHandler(this);
            // The form stays invisible and fully transparent until SplashInit has finished setting
            // everything up.
            Visible = false;
            Opacity = 0;

            //Try to measure any errors during init:
            try
            {
                // Names the UI thread only if it has no name yet, since a thread's name can be set
                // only once; the name shows up in save-state logs.
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "Main Thread";
                }
                InitializeComponent();

                // Adds a debug-menu entry with Ctrl+Shift+L that loads extra charts from a file
                // into the current project.
                ToolStripMenuItem loadXML = new ToolStripMenuItem("Load Extra Charts");
                mi_debug.DropDownItems.Add(loadXML);
                loadXML.ShortcutKeys = Keys.Control | Keys.Shift | Keys.L;
                loadXML.Click += new EventHandler(mi_loadExtraChart_Click);
                
                // These subscriptions are permanent: the welcome screen's recent, new and open
                // actions go to the same handlers as the menu items.
                _errorpanel.ProjectInfoPanelClose.RegisterPermanent(_errorpanel_ProjectInfoPanelClose);
                _welcome.WE_RecentProject.RegisterPermanent(LoadNewProject);
                _welcome.WE_NewProject.RegisterPermanent(mi_newProject_Click);
                _welcome.WE_OpenProject.RegisterPermanent(mi_openProject_Click);
                _welcome.WE_ManualClicked.RegisterPermanent(_welcome_WE_ManualClicked);
                _welcome.WE_LicenseExtend.RegisterPermanent(_welcome_WE_LicenseExtend);

                Icon = ImageCache.Icon;
            }
            catch (Exception e)
            {
                // Every startup failure is logged, a message chosen from the exception text is
                // shown, and the exception is rethrown, so construction fails.
                SumoLogger.LogException(e);
                if (e.Message.Contains("b77a5c561934e089"))
                {
                    SumoMessageBox.Show("Sumo failed to start, because it couldn't find Microsoft .NET Framework 4.5!");
                    SumoLogger.LogFatal(LogCategory.SETUP, "Microsoft .NET Framework 4.5 is missing!");
                }
                else if (e.Message.Contains("b77a5c561934e089"))
                {
                    SumoMessageBox.Show("Windows Security Settings prevented Sumo from running. Please contact the IT Department of your company");
                    SumoLogger.LogFatal(LogCategory.SETUP, "Windows Security Settings prevented Sumo from running");
                }
                else
                    SumoMessageBox.Show("Sumo failed to start. Please contact support@vendor.example.");
                throw;
            }

            // Runs after InitializeComponent because it works on the tab pages that call creates.
            FixTabControl();

            _settings = settings;

            _builder = builder;
            _engine = engine;

            // ES_CONTINUOUS | ES_SYSTEM_REQUIRED
            if (NativeMethods.SetThreadExecutionState(0x80000001u) == 0)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "SetThreadExecutionState failed");
            }

            // Power mode changes are only logged.
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            form_notes.FocusChanged.RegisterPermanent(form_notes_FocusChanged);
        }

        /// <summary>
        /// Gives every tab page a null owner and then assigns tc, so each page goes through a real
        /// owner change to tc even if the designer had already set it. It then applies the
        /// visibility flags from the INI file and hides all pages.
        /// </summary>
        private void FixTabControl()
        {
            tp_drawingboard.Owner = null;
            tp_modelsetup.Owner = null;
            tp_plantwide.Owner = null;
            tp_inputconstants.Owner = null;
            tp_input.Owner = null;
            tp_monitor.Owner = null;
            tp_simulate.Owner = null;
            tp_game.Owner = null;

            tp_drawingboard.Owner = tc;
            tp_modelsetup.Owner = tc;
            tp_plantwide.Owner = tc;
            tp_inputconstants.Owner = tc;
            tp_input.Owner = tc;
            tp_monitor.Owner = tc;
            tp_simulate.Owner = tc;
            tp_game.Owner = tc;

            // Model setup shows only if the command line does not turn model options off, the INI
            // flag allows it and the page is enabled.
            tp_modelsetup.ButtonVisible = !GlobalSumo.CommandLineArguments.NoModelOptions
                && INIManager.Instance.GetBoolean("ModelSetup_Visible")
                && tp_modelsetup.Enabled;
            tp_drawingboard.ButtonVisible = INIManager.Instance.GetBoolean("Configure_Visible") && tp_drawingboard.Enabled;
            tp_plantwide.ButtonVisible = INIManager.Instance.GetBoolean("Plantwide_Visible") && tp_plantwide.Enabled;
            // Both input pages follow the single InputSetup_Visible flag; the game page is always
            // hidden here.
            tp_inputconstants.ButtonVisible = tp_input.ButtonVisible = INIManager.Instance.GetBoolean("InputSetup_Visible");
            tp_monitor.ButtonVisible = INIManager.Instance.GetBoolean("OutputSetup_Visible");
            tp_game.ButtonVisible = false;

            // All pages start hidden and the map is reset; which pages are shown later is left to
            // other code.
            tc.HideAllPages();
            tc.ResetMap();
        }

        private void mi_loadExtraChart_Click(object sender, EventArgs e)
        {
            // Reads the whole chosen file as text and passes it on as XML to LoadExtraCharts.
            OpenFileDialog o = new OpenFileDialog();
            o.Filter = "Sumo Chart (*.sumochart)|*.sumochart";
            if (o.ShowDialog() == DialogResult.OK)
            {
                using (StreamReader reader = new StreamReader(o.FileName)) 
                {
                    string data = reader.ReadToEnd();
                    LoadExtraCharts(data);

                }
            }
        }

        /// <summary>
        /// Appends the charts found in the XML to the current project and adds only the new ones to
        /// the monitor. Any failure, such as malformed XML, is logged and its message shown instead
        /// of being thrown.
        /// </summary>
        public void LoadExtraCharts(string xmlCode)
        {
            // The output count before loading marks where the new charts start. Example: 3 outputs
            // before and 2 loaded means indices 3 and 4 are added to the monitor.
            int index = _currentProject.Results.Outputs.Count;

            try
            {
                // The serializer is built with a null first argument and the project's
                // environment; only LoadCharts is used on it.
                BasicProjectSerializer s = new BasicProjectSerializer(null, _currentProject.Environment);

                XmlDocument d = new XmlDocument();
                d.LoadXml(xmlCode);


                s.LoadCharts(d, _currentProject);

                // When charts do not live on the output setup, the monitor first takes over the
                // simulate panel's chart tabs and gives them back after the new charts are added.
                if (!_chartsOnOutputSetup)
                {
                    monitor.SetCharts(sim.GetChartTabs());
                }

                while (index < _currentProject.Results.Outputs.Count)
                {
                    monitor.AddChart(_currentProject.Results.Outputs[index]);
                    index++;
                }

                if (!_chartsOnOutputSetup)
                {
                    sim.SetCharts(monitor.GetChartTabs());
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
                SumoMessageBox.Show(ex.Message);
            };

        }

        /// <summary>
        /// The notes window's text is saved into the plant setup only when the window loses focus
        /// (e is false).
        /// </summary>
        private void form_notes_FocusChanged(object sender, bool e)
        {
            if (!e)
                _currentProject.Environment.PlantSetup.SetNoteRtf(form_notes.GetRtf());
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            SumoLogger.LogInfo(LogCategory.GUI_OPERATION, "Powermode: " + e.Mode);
        }

        /// <summary>
        /// Shows the splash form and initializes every part of the application
        /// </summary>
        public void SplashInit()
        {

            // Cancellation must be allowed before the worker starts, because the DoWork loop polls
            // CancellationPending.
            _backgroundExpander.WorkerSupportsCancellation = true;

            //Load languages
            try
            {
                SplashInfo("Loading Languages");
                // In hit-and-run mode an empty English dictionary is installed and the language
                // files are not read; otherwise languages load from the process codes and the
                // default language is set.
                if (GlobalSumo.CommandLineArguments.HitNRun)
                {
                    LanguageSupport.Instance().Dict["English"] = new Dictionary<string, string>();
                    LanguageSupport.Instance().ChangeLanguage("English");
                }
                else
                {
                    LanguageSupport.Instance().Init(_settings.ProcessCodes);
                    LanguageSupport.Instance().ChangeLanguage(_settings.GetDefaultLanguage());
                }
            }
            catch (Exception e)
            {
                SumoLogger.LogException(e);
                // If loading languages fails, English is tried as a fallback; a second failure is
                // only logged, so startup goes on.
                try
                {
                    LanguageSupport.Instance().ChangeLanguage("English");

                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                }
            }

            
            
            //Load all the required Files
            SplashInfo("Loading Systemcode");
            SystemCodeParser scparser = new SystemCodeParser();

            // Languages are loaded before this parse so that its error message can be translated.
            // When parsing returns null, the form closes and SplashInit returns before any
            // environment or events are set up.
            _systemcode = scparser.Parse(_settings.GetSystemFilePath());
            if (_systemcode == null)
            {

                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SYSTEMCODEPARSING_" + scparser.LastError), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            // The converter and the symbol form both need the parsed system code before any
            // project exists.
            SumoConverter.SystemSettings = _systemcode.Settings;

            InsertSymbolForm.Init(_systemcode);

            SplashInfo("Setting up Environment");

            _basicDrawingBoard = new BasicDrawingBoard();
            _basicDrawingBoard.Dock = DockStyle.Fill;
            _basicDrawingBoard.AllowBasicUnitSelect = false;
            _basicDrawingBoard.AllowPopupPanels = false;
            _basicDrawingBoard.AllowRectangleUnitSelect = true;
            _basicDrawingBoard.ReceivedSumoFile.RegisterPermanent(LoadNewProject);
            HoverFocusHelper.RegisterControl(_basicDrawingBoard, null);
            _basicDrawingBoard.BackColor = Color.White;
            _basicDrawingBoard.Font = new Font(
                    "Calibri",
                    9.75F,
                    FontStyle.Bold);

            

            // One environment object connects every panel, the engine, the system code and this
            // form. SanityCheck runs only after all members are set, and the project factory
            // created from it builds every later project.
            BasicEnvironment environment = new BasicEnvironment();

            environment.PlantSetup = dboard;
            environment.ModelSetup = msetup;
            environment.PlantWide = plantwide;
            environment.InputConstants = inputconstants;
            environment.InputSetup = inputsetup;
            environment.OutputSetup = monitor;
            environment.Simulate = sim;
            environment.DrawingBoard = _basicDrawingBoard;
            environment.Engine = _engine;
            environment.WorkingTable = new WorkingTable(_engine);
            environment.SystemCode = _systemcode;
            environment.NoteForm = form_notes;
            environment.ScriptForm = form_script;
            environment.Settings = _settings;
            environment.MainForm = this;
            environment.DPIHandler = _dpihandler;
            environment.UnitExpander = new UnitExpander();
            environment.SanityCheck();

            _projectFactory = new BasicProjectFactory(environment);

            Init();


            // The status bar manager is created only after Init, and the builder and engine events
            // further down depend on it.
            _statusMgr = new StatusBarMgr(ss, lb_status, lb_graphicsStatus, bt_messagepane);
            
            //Loading new versions list
            SplashInfo("Checking for updates");
            try
            {
                // The version list is tab-separated. A row whose fourth field is "u" is skipped
                // unless its third field is "21.0.2". For each "Sumo" row the third field becomes
                // the version, so the last such row wins, and rows whose second field is "21" also
                // set the backup. Any exception, including a row with fewer than three fields,
                // ends in the catch and leaves the update info unset.
                WebClient c = new WebClient();
                string rdr = c.DownloadString("http://updates.vendor.example/public/versions.txt");
                string[] lines = rdr.Replace("\r", "").Split('\n');
                string version = "";
                string backup = "";
                foreach (string line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    string[] l = line.Split('\t');
                    if (l.Length>3 && l[3] == "u" && l[2]!="21.0.2") continue;
                    if (l[0] == "Sumo")
                    {
                        version = l[2];
                        if (l[1] == "21")
                            backup = l[2];
                    }
                }

                _welcome.SetUpdateInfo(version, backup);
                
            }
            catch (Exception e)
            {
                SumoLogger.LogException(e);
            }
            
            
            SplashInfo("Creating default project");
            // The default project is created before the event subscriptions below, so building it
            // raises none of the handlers that follow.
            createDefaultProject();

            SplashInfo("Loading Events");
            msetup.ModelChanged.RegisterPermanent(msetup_ModelChanged);
            TextBroadcaster.Broadcasting.RegisterPermanent(_statusMgr.BroadcastHandler);

            _builder.BuildStarted.RegisterPermanent(_statusMgr.OnBuildStarted);
            _builder.BuildFinished.RegisterPermanent(_statusMgr.OnBuildFinished);
            _builder.BuildError.RegisterPermanent(_statusMgr.OnBuildError);
            _builder.BuildAborted.RegisterPermanent(_statusMgr.OnBuildAborted);
            _builder.BuildFinished.RegisterPermanent(_engine.OnBuildFinished);
            _builder.BuildStarted.RegisterPermanent(_builder_BuildStarted);
            _builder.BuildStarted.RegisterPermanent(monitor.OnBuildStarted);
            _builder.BuildFinished.RegisterPermanent(_builder_BuildFinished);

            // The runtime variable pool is updated in BeforeModelLoaded, so it is current before
            // the monitor and plant-wide handlers run on ModelLoaded.
            _engine.BeforeModelLoaded.RegisterPermanent(RunTimeVariablesPool.Instance.OnModelLoaded);
            _engine.ModelLoaded.RegisterPermanent(monitor.OnModelLoaded);
            _engine.ModelLoaded.RegisterPermanent(plantwide.OnModelLoaded);
            _engine.ModelInitialized.RegisterPermanent(sim.OnModelInitialized);
            _engine.AfterModelInitialized.RegisterPermanent(_statusMgr.AfterModelInitialized);
            _engine.ModelUnloaded.RegisterPermanent(sim.OnModelUnloaded);
            _engine.ModelUnloaded.RegisterPermanent(monitor.OnModelUnloaded);
            _engine.ModelUnloaded.RegisterPermanent(RunTimeVariablesPool.Instance.OnModelUnloaded);
            _engine.ModelUnloaded.RegisterPermanent(_statusMgr.OnModelUnloaded);

            msetup.ModelChanged.RegisterPermanent(monitor.OnModelChanged);
            _engine.IsRunningChanged.RegisterPermanent(inputconstants.engine_IsRunningChanged);
            _engine.SystemStateLoaded.RegisterPermanent(sim.OnEngineSystemStateLoaded);
            _engine.CallbackStarted.RegisterPermanent(sim.OnCallbackStarted);
            _engine.CallbackEnded.RegisterPermanent(sim.OnCallbackEnded);
            _engine.SimulationFinished.RegisterPermanent(_engine_SimulationFinished);

            TextBroadcaster.BroadcastingMsg.RegisterPermanent(_statusMgr.OnMessageArrived);

            _basicDrawingBoard.ButtonClicked.RegisterPermanent(bdbButtonClicked);

            SumoFileHandler.Init(Path.Combine(GlobalSumo.Settings.ProgramSettings.GetBuildFolderPath(), "build", "mingw", "bin", "data"));

            // Initialized is set only after every subscription is in place; the plant-wide checker
            // then starts ticking once per second.
            Initialized = true;

            _plantwideChecker.Interval = 1000;
            _plantwideChecker.Tick += _plantwideChecker_Tick;
            _plantwideChecker.Start();

            MainForm_OldLoad();
            // The error panel is brought to the front, shown once and then hidden, so it is on top
            // but not visible when the form appears.
            _errorpanel.BringToFront();
            _errorpanel.Show();
            _errorpanel.Hide();


            // The form becomes visible only here, after the old load logic; the shown logic and a
            // refresh come before it is made opaque.
            Visible = true;

            MainForm_OldShown();
            Refresh();
            Opacity = 100;

            // The background expander starts last, once the project and table exist and the form
            // is shown.
            _backgroundExpander.DoWork += _backgroundExpander_DoWork;
            _backgroundExpander.RunWorkerAsync();
        }

        private void _backgroundExpander_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Background Expander";
            }
            // Holds the last plant-modifying undo command that was fully handled. A change in the
            // last executed command is how plant edits are found.
            SumoExport.ICommand lastud = null;
            while (!_backgroundExpander.CancellationPending)
            {
                if (_loadingFile)
                {
                    Thread.Sleep(500);
                    continue;
                }

                // The command is looked up only in the plant-modifying undo context, so
                // layout-only commands do not trigger re-expansion.
                SumoExport.ICommand newud = UndoManager.Instance.GetLastExecutedInContext(Constants.UndoManager.PlantModifyingCommand);
                if (newud != lastud)
                {
                    _expanding = "WIP";
                    try
                    {
                        // ToList copies the units into a separate list first. On cancellation the
                        // worker returns in the middle of the loop.
                        foreach (ProcUnit unit in _table.Units.Values.ToList())
                        {
                            if (_backgroundExpander.CancellationPending)
                            {
                                return;
                            }
                            _currentProject.Environment.UnitExpander.UpdateUnitParameters(_table, unit);
                            _currentProject.Environment.UnitExpander.UpdateUnitCode(_table, unit);
                        }
                        // Set only after every unit is done, so a pass cut short by an exception
                        // leaves lastud unchanged and the next round, 500 ms later, repeats the
                        // whole expansion.
                        lastud = newud;
                    }
                    catch (Exception)
                    {
                        // do nothing: just continue trying
                    }
                }
                else
                {
                    _expanding = "OK";
                }

                Thread.Sleep(500);
            }

        }

        /// <summary>
        /// Sends drawing-board button messages to their handlers: "Script", "Plantwide" and
        /// "EnergyMode"; any other message is ignored.
        /// </summary>
        private void bdbButtonClicked(object sender, StringEventArgs e)
        {
            if (e.Message == "Script")
            {
                mi_userscript_Click(sender, e);
                return;
            }
            if (e.Message == "Plantwide")
            {
                plantwide.bt_plantwide_Click(sender, e);
                return;
            }
            if (e.Message == "EnergyMode")
            {
                // The option change and the selection refresh are grouped into one layout-context
                // undo step, so a single undo reverts both.
                GroupCommand g = new GroupCommand();
                g.Context = Constants.UndoManager.LayoutModifyCommand;

                UndoManager.Instance.BeginGroupCommandExecution(g);

                ModelOptionTable t = msetup.ModelOptions.Tables["Energy"];
                // Picks the last row that is not selected, falling back to row 0. Rows [Off, On]
                // with Off selected give On, and with On selected give Off, so two rows toggle.
                // With rows [A, B, C] and B selected the result is C. A table with a single row
                // always gives that row.
                ModelOptionParameter newv = t.Rows[0];

                for (int i = 1; i < t.Rows.Count; i++)
                    if (t.Rows[i] != t.Selected)
                        newv = t.Rows[i];
                UndoManager.Instance.Execute(new ChangeModelOptionCommand(_currentProject, t, newv));

                // The drawing board's selection handler is called again so that it reflects the
                // new energy option.
                dboard.table_SelectionChanged(sender, e);

                UndoManager.Instance.FinishGroupCommandExecution();
            }
        }
    }
}
