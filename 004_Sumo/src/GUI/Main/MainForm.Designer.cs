using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.WelcomeToSumo;
using Sumo.GUI.Panels.PlantWide;
using Sumo.GUI.Panels.Simulation;
using Sumo.TheSumoGame;

namespace Sumo.GUI.Main
{
	
	#region MainForm
	
	/// <summary>
	/// Hauptformular
	/// </summary>
	
	internal partial class MainForm : Form
	{

		/// <summary>
		/// Designer-generated layout: items are created, layout is suspended, properties are set,
		/// then layout resumes, so controls never lay out half-configured.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			ofd_loadxml = new OpenFileDialog();
			mi_file = new ToolStripMenuItem();
			mi_newProject = new ToolStripMenuItem();
			mi_openProject = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			mi_save = new ToolStripMenuItem();
			mi_saveasemail = new ToolStripMenuItem();
			mi_saveAs = new ToolStripMenuItem();
			toolStripSeparator2 = new ToolStripSeparator();
			mi_closeProject = new ToolStripMenuItem();
			toolStripSeparator3 = new ToolStripSeparator();
			mi_quit = new ToolStripMenuItem();
			mi_edit = new ToolStripMenuItem();
			mi_undo = new ToolStripMenuItem();
			mi_redo = new ToolStripMenuItem();
			toolStripMenuItem2 = new ToolStripSeparator();
			mi_copy = new ToolStripMenuItem();
			mi_paste = new ToolStripMenuItem();
			toolStripMenuItem3 = new ToolStripSeparator();
			mi_selectAll = new ToolStripMenuItem();
			mi_clearSelection = new ToolStripMenuItem();
			mi_delete = new ToolStripMenuItem();
			mi_findUnitOrPipe = new ToolStripMenuItem();
			mi_view = new ToolStripMenuItem();
			mi_pipenames = new ToolStripMenuItem();
			mi_showProcUnitnames = new ToolStripMenuItem();
			mi_directories = new ToolStripMenuItem();
			mi_projectdir = new ToolStripMenuItem();
			mi_installdir = new ToolStripMenuItem();
			mi_tools = new ToolStripMenuItem();
			mi_modellib = new ToolStripMenuItem();
			mi_logdir = new ToolStripMenuItem();
			mi_zoomToPlant = new ToolStripMenuItem();
			toolStripMenuItem4 = new ToolStripSeparator();
			mi_welcomepage = new ToolStripMenuItem();
			mi_notes = new ToolStripMenuItem();
			mi_viewnametypes = new ToolStripMenuItem();
			mi_switchtoGUInames = new ToolStripMenuItem();
			mi_switchtoSUMOnames = new ToolStripMenuItem();
			mi_corewindow = new ToolStripMenuItem();
			mi_userscript = new ToolStripMenuItem();
			menu = new MenuStrip();
			mi_options = new ToolStripMenuItem();
			mi_unitsystem = new ToolStripMenuItem();
			mi_zoomtype = new ToolStripMenuItem();
			mi_zoomtopleft = new ToolStripMenuItem();
			mi_zoommouse = new ToolStripMenuItem();
			mi_language = new ToolStripMenuItem();
			mi_usersettings = new ToolStripMenuItem();
			mi_advanced = new ToolStripMenuItem();
			mi_variableIdentifier = new ToolStripMenuItem();
			mi_variablename = new ToolStripMenuItem();
			mi_variablesymbol = new ToolStripMenuItem();
			mi_updateinitialconditions = new ToolStripMenuItem();
			mi_help = new ToolStripMenuItem();
			mi_examples = new ToolStripMenuItem();
			toolStripMenuItem1 = new ToolStripSeparator();
			mi_about = new ToolStripMenuItem();
			mi_debug = new ToolStripMenuItem();
			mi_anallang = new ToolStripMenuItem();
			mi_resetbuild = new ToolStripMenuItem();
			mi_debugtooltip = new ToolStripMenuItem();
			mi_procunitinfo = new ToolStripMenuItem();
			gCCollectToolStripMenuItem = new ToolStripMenuItem();
			mi_connectionCircles = new ToolStripMenuItem();
			showDPIToolStripMenuItem = new ToolStripMenuItem();
			mi_updateParameters = new ToolStripMenuItem();
			ss = new StatusStrip();
			ts_log = new ToolStripStatusLabel();
			lb_status = new ToolStripStatusLabel();
			lb_model = new ToolStripStatusLabel();
			bt_messagepane = new ToolStripSplitButton();
			lb_graphicsStatus = new ToolStripStatusLabel();
			sfd_savetsv = new SaveFileDialog();
			pn_popupundo = new Panel();
			lb_undo = new Label();
			lb_undopopuptext = new Label();
			tm_autosave = new Timer(components);
			lb_statusCopy = new Label();
			tm_saveTimer = new Timer(components);
			_errorpanel = new ProjectInfoPanel();
			tp_game = new DyTabPage();
			theSumoPanel1 = new TheSumoPanel();
			tp_base = new DyTabPage();
			_welcome = new WelcomeScreen();
			lb_machinecode = new Label();
			tb_machinecode = new TextBox();
			tc = new DyTabControl();
			tp_drawingboard = new DyTabPage();
			dboard = new DrawingBoard();
			tp_modelsetup = new DyTabPage();
			msetup = new ModelSetup();
			tp_input = new DyTabPage();
			inputsetup = new InputDynamicSetup();
			tp_inputconstants = new DyTabPage();
			inputconstants = new InputConstantsSetup();
			tp_monitor = new DyTabPage();
			monitor = new Monitor();
			tp_plantwide = new DyTabPage();
			plantwide = new PlantWideCode();
			tp_simulate = new DyTabPage();
			sim = new Simulate();
			mi_customlib = new ToolStripMenuItem();
			menu.SuspendLayout();
			ss.SuspendLayout();
			pn_popupundo.SuspendLayout();
			tp_game.SuspendLayout();
			tp_base.SuspendLayout();
			tp_drawingboard.SuspendLayout();
			tp_modelsetup.SuspendLayout();
			tp_input.SuspendLayout();
			tp_inputconstants.SuspendLayout();
			tp_monitor.SuspendLayout();
			tp_plantwide.SuspendLayout();
			tp_simulate.SuspendLayout();
			this.SuspendLayout();
			// 
			// ofd_loadxml
			// 
			ofd_loadxml.Filter = "SumoGUI project *.sumo|*.sumo";
			// 
			// mi_file
			// 
			mi_file.DropDownItems.AddRange(new ToolStripItem[] {
				mi_newProject,
				mi_openProject,
				toolStripSeparator1,
				mi_save,
				mi_saveasemail,
				mi_saveAs,
				toolStripSeparator2,
				mi_closeProject,
				toolStripSeparator3,
				mi_quit});
			mi_file.Name = "mi_file";
			mi_file.ShortcutKeys = Keys.Alt | Keys.F;
			mi_file.Size = new Size(44, 24);
			mi_file.Text = "file";
			// 
			// mi_newProject
			// 
			mi_newProject.Name = "mi_newProject";
			mi_newProject.ShortcutKeys = Keys.Control | Keys.N;
			mi_newProject.Size = new Size(229, 26);
			mi_newProject.Text = "newProject";
			mi_newProject.Click += new EventHandler(mi_newProject_Click);
			// 
			// mi_openProject
			// 
			mi_openProject.Name = "mi_openProject";
			mi_openProject.ShortcutKeys = Keys.Control | Keys.O;
			mi_openProject.Size = new Size(229, 26);
			mi_openProject.Text = "openProject";
			mi_openProject.Click += new EventHandler(mi_openProject_Click);
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new Size(226, 6);
			// 
			// mi_save
			// 
			mi_save.Name = "mi_save";
			mi_save.ShortcutKeys = Keys.Control | Keys.S;
			mi_save.Size = new Size(229, 26);
			mi_save.Text = "save";
			// 
			// mi_saveasemail
			// 
			mi_saveasemail.Name = "mi_saveasemail";
			mi_saveasemail.Size = new Size(229, 26);
			mi_saveasemail.Text = "save as email";
			// 
			// mi_saveAs
			// 
			mi_saveAs.Name = "mi_saveAs";
			mi_saveAs.ShortcutKeys = Keys.Control | Keys.Shift | Keys.S;
			mi_saveAs.Size = new Size(229, 26);
			mi_saveAs.Text = "save as";
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new Size(226, 6);
			// 
			// mi_closeProject
			// 
			mi_closeProject.Name = "mi_closeProject";
			mi_closeProject.ShortcutKeys = Keys.Control | Keys.F4;
			mi_closeProject.Size = new Size(229, 26);
			mi_closeProject.Text = "closeProject";
			mi_closeProject.Click += new EventHandler(mi_closeProject_Click);
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new Size(226, 6);
			// 
			// mi_quit
			// 
			mi_quit.Name = "mi_quit";
			mi_quit.ShortcutKeyDisplayString = "Alt+F4";
			mi_quit.Size = new Size(229, 26);
			mi_quit.Text = "quit";
			mi_quit.Click += new EventHandler(mi_quit_Click);
			// 
			// mi_edit
			// 
			mi_edit.DropDownItems.AddRange(new ToolStripItem[] {
				mi_undo,
				mi_redo,
				toolStripMenuItem2,
				mi_copy,
				mi_paste,
				toolStripMenuItem3,
				mi_selectAll,
				mi_clearSelection,
				mi_delete,
				mi_findUnitOrPipe});
			mi_edit.Name = "mi_edit";
			mi_edit.ShortcutKeys = Keys.Alt | Keys.E;
			mi_edit.Size = new Size(49, 24);
			mi_edit.Text = "edit";
			mi_edit.DropDownOpening += new EventHandler(mi_edit_DropDownOpening);
			// 
			// mi_undo
			// 
			mi_undo.Name = "mi_undo";
			mi_undo.ShortcutKeys = Keys.Control | Keys.Z;
			mi_undo.Size = new Size(248, 26);
			mi_undo.Text = "undo";
			mi_undo.Click += new EventHandler(mi_undo_Click);
			// 
			// mi_redo
			// 
			mi_redo.Name = "mi_redo";
			mi_redo.ShortcutKeys = Keys.Control | Keys.Y;
			mi_redo.Size = new Size(248, 26);
			mi_redo.Text = "redo";
			mi_redo.Click += new EventHandler(mi_redo_Click);
			// 
			// toolStripMenuItem2
			// 
			toolStripMenuItem2.Name = "toolStripMenuItem2";
			toolStripMenuItem2.Size = new Size(245, 6);
			// 
			// mi_copy
			// 
			mi_copy.Name = "mi_copy";
			mi_copy.ShortcutKeyDisplayString = "Ctrl+C";
			mi_copy.Size = new Size(248, 26);
			mi_copy.Text = "copy";
			mi_copy.Click += new EventHandler(mi_copy_Click);
			// 
			// mi_paste
			// 
			mi_paste.Name = "mi_paste";
			mi_paste.ShortcutKeyDisplayString = "Ctrl+V";
			mi_paste.Size = new Size(248, 26);
			mi_paste.Text = "paste";
			mi_paste.Click += new EventHandler(mi_paste_Click);
			// 
			// toolStripMenuItem3
			// 
			toolStripMenuItem3.Name = "toolStripMenuItem3";
			toolStripMenuItem3.Size = new Size(245, 6);
			// 
			// mi_selectAll
			// 
			mi_selectAll.Name = "mi_selectAll";
			mi_selectAll.ShortcutKeys = Keys.Control | Keys.A;
			mi_selectAll.Size = new Size(248, 26);
			mi_selectAll.Text = "select all";
			mi_selectAll.Click += new EventHandler(mi_selectAll_Click);
			// 
			// mi_clearSelection
			// 
			mi_clearSelection.Name = "mi_clearSelection";
			mi_clearSelection.ShortcutKeyDisplayString = "ESC";
			mi_clearSelection.Size = new Size(248, 26);
			mi_clearSelection.Text = "clear selection";
			mi_clearSelection.Click += new EventHandler(mi_clearSelection_Click);
			// 
			// mi_delete
			// 
			mi_delete.Name = "mi_delete";
			mi_delete.ShortcutKeyDisplayString = "Del";
			mi_delete.Size = new Size(248, 26);
			mi_delete.Text = "delete selected";
			mi_delete.Click += new EventHandler(mi_delete_Click);
			// 
			// mi_findUnitOrPipe
			// 
			mi_findUnitOrPipe.Name = "mi_findUnitOrPipe";
			mi_findUnitOrPipe.ShortcutKeys = Keys.Control | Keys.F;
			mi_findUnitOrPipe.Size = new Size(248, 26);
			mi_findUnitOrPipe.Text = "find unit or pipe";
			mi_findUnitOrPipe.Click += new EventHandler(mi_findUnitOrPipe_Click);
			// 
			// mi_view
			// 
			mi_view.DropDownItems.AddRange(new ToolStripItem[] {
				mi_pipenames,
				mi_showProcUnitnames,
				mi_directories,
				mi_zoomToPlant,
				toolStripMenuItem4,
				mi_welcomepage,
				mi_notes});
			mi_view.Name = "mi_view";
			mi_view.Size = new Size(53, 24);
			mi_view.Text = "view";
			// 
			// mi_pipenames
			// 
			mi_pipenames.Name = "mi_pipenames";
			mi_pipenames.Size = new Size(303, 26);
			mi_pipenames.Text = "show pipenames";
			mi_pipenames.Click += new EventHandler(mi_showPipenames_Click);
			// 
			// mi_showProcUnitnames
			// 
			mi_showProcUnitnames.Name = "mi_showProcUnitnames";
			mi_showProcUnitnames.Size = new Size(303, 26);
			mi_showProcUnitnames.Text = "show procunitnames";
			mi_showProcUnitnames.Click += new EventHandler(mi_showProcUnitnames_Click);
			// 
			// mi_directories
			// 
			mi_directories.DropDownItems.AddRange(new ToolStripItem[] {
				mi_projectdir,
				mi_installdir,
				mi_tools,
				mi_modellib,
				mi_logdir,
				mi_customlib});
			mi_directories.Name = "mi_directories";
			mi_directories.Size = new Size(303, 26);
			mi_directories.Text = "directories";
			// 
			// mi_projectdir
			// 
			mi_projectdir.Name = "mi_projectdir";
			mi_projectdir.Size = new Size(231, 26);
			mi_projectdir.Text = "project directory";
			mi_projectdir.Click += new EventHandler(mi_projectdir_Click);
			// 
			// mi_installdir
			// 
			mi_installdir.Name = "mi_installdir";
			mi_installdir.Size = new Size(231, 26);
			mi_installdir.Text = "install";
			mi_installdir.Click += new EventHandler(mi_installdir_Click);
			// 
			// mi_tools
			// 
			mi_tools.Name = "mi_tools";
			mi_tools.Size = new Size(231, 26);
			mi_tools.Text = "tools";
			mi_tools.Click += new EventHandler(mi_tools_Click);
			// 
			// mi_modellib
			// 
			mi_modellib.Name = "mi_modellib";
			mi_modellib.Size = new Size(231, 26);
			mi_modellib.Text = "model library";
			mi_modellib.Click += new EventHandler(mi_modellib_Click);
			// 
			// mi_logdir
			// 
			mi_logdir.Name = "mi_logdir";
			mi_logdir.Size = new Size(231, 26);
			mi_logdir.Text = "logs";
			mi_logdir.Click += new EventHandler(mi_logdir_Click);
			// 
			// mi_zoomToPlant
			// 
			mi_zoomToPlant.Name = "mi_zoomToPlant";
			mi_zoomToPlant.ShortcutKeyDisplayString = "Ctrl+Home";
			mi_zoomToPlant.Size = new Size(303, 26);
			mi_zoomToPlant.Text = "zoom to plant view";
			mi_zoomToPlant.Click += new EventHandler(mi_zoomToPlant_Click);
			// 
			// toolStripMenuItem4
			// 
			toolStripMenuItem4.Name = "toolStripMenuItem4";
			toolStripMenuItem4.Size = new Size(300, 6);
			// 
			// mi_welcomepage
			// 
			mi_welcomepage.Name = "mi_welcomepage";
			mi_welcomepage.Size = new Size(303, 26);
			mi_welcomepage.Text = "opening page";
			mi_welcomepage.Click += new EventHandler(mi_welcomepage_Click);
			// 
			// mi_notes
			// 
			mi_notes.Name = "mi_notes";
			mi_notes.Size = new Size(303, 26);
			mi_notes.Text = "notes";
			mi_notes.Click += new EventHandler(mi_notes_Click);
			// 
			// mi_viewnametypes
			// 
			mi_viewnametypes.DropDownItems.AddRange(new ToolStripItem[] {
				mi_switchtoGUInames,
				mi_switchtoSUMOnames});
			mi_viewnametypes.Name = "mi_viewnametypes";
			mi_viewnametypes.Size = new Size(245, 26);
			mi_viewnametypes.Text = "name types";
			// 
			// mi_switchtoGUInames
			// 
			mi_switchtoGUInames.Name = "mi_switchtoGUInames";
			mi_switchtoGUInames.Size = new Size(244, 26);
			mi_switchtoGUInames.Text = "switch to GUI names";
			mi_switchtoGUInames.Click += new EventHandler(mi_switchtoGUInames_Click);
			// 
			// mi_switchtoSUMOnames
			// 
			mi_switchtoSUMOnames.Name = "mi_switchtoSUMOnames";
			mi_switchtoSUMOnames.Size = new Size(244, 26);
			mi_switchtoSUMOnames.Text = "switch to SUMO names";
			mi_switchtoSUMOnames.Click += new EventHandler(mi_switchtoSUMOnames_Click);
			// 
			// mi_corewindow
			// 
			mi_corewindow.Name = "mi_corewindow";
			mi_corewindow.ShortcutKeys = Keys.Alt | Keys.C;
			mi_corewindow.Size = new Size(245, 26);
			mi_corewindow.Text = "core window";
			mi_corewindow.Click += new EventHandler(mi_corewindow_Click);
			// 
			// mi_userscript
			// 
			mi_userscript.Name = "mi_userscript";
			mi_userscript.ShortcutKeys = Keys.Alt | Keys.S;
			mi_userscript.Size = new Size(245, 26);
			mi_userscript.Text = "user script";
			mi_userscript.Click += new EventHandler(mi_userscript_Click);
			// 
			// menu
			// 
			menu.ImageScalingSize = new Size(20, 20);
			menu.Items.AddRange(new ToolStripItem[] {
				mi_file,
				mi_edit,
				mi_view,
				mi_options,
				mi_advanced,
				mi_help,
				mi_debug});
			menu.Location = new Point(0, 0);
			menu.Name = "menu";
			menu.Size = new Size(1360, 28);
			menu.TabIndex = 1;
			menu.Text = "menuStrip1";
			// 
			// mi_options
			// 
			mi_options.DropDownItems.AddRange(new ToolStripItem[] {
				mi_unitsystem,
				mi_zoomtype,
				mi_language,
				mi_usersettings});
			mi_options.Name = "mi_options";
			mi_options.ShortcutKeys = Keys.Alt | Keys.O;
			mi_options.Size = new Size(73, 24);
			mi_options.Text = "options";
			// 
			// mi_unitsystem
			// 
			mi_unitsystem.Name = "mi_unitsystem";
			mi_unitsystem.Size = new Size(174, 26);
			mi_unitsystem.Text = "unitsystem";
			// 
			// mi_zoomtype
			// 
			mi_zoomtype.DropDownItems.AddRange(new ToolStripItem[] {
				mi_zoomtopleft,
				mi_zoommouse});
			mi_zoomtype.Name = "mi_zoomtype";
			mi_zoomtype.Size = new Size(174, 26);
			mi_zoomtype.Text = "zoomtype";
			mi_zoomtype.Visible = false;
			// 
			// mi_zoomtopleft
			// 
			mi_zoomtopleft.Checked = true;
			mi_zoomtopleft.CheckState = CheckState.Checked;
			mi_zoomtopleft.Name = "mi_zoomtopleft";
			mi_zoomtopleft.Size = new Size(194, 26);
			mi_zoomtopleft.Text = "top left corner";
			mi_zoomtopleft.Click += new EventHandler(mi_zoomtopleft_Click);
			// 
			// mi_zoommouse
			// 
			mi_zoommouse.Name = "mi_zoommouse";
			mi_zoommouse.Size = new Size(194, 26);
			mi_zoommouse.Text = "mouse position";
			mi_zoommouse.Click += new EventHandler(mi_zoommouse_Click);
			// 
			// mi_language
			// 
			mi_language.Name = "mi_language";
			mi_language.Size = new Size(174, 26);
			mi_language.Text = "language";
			mi_language.Visible = false;
			// 
			// mi_usersettings
			// 
			mi_usersettings.Name = "mi_usersettings";
			mi_usersettings.Size = new Size(174, 26);
			mi_usersettings.Text = "user settings";
			mi_usersettings.Click += new EventHandler(mi_usersettings_Click);
			// 
			// mi_advanced
			// 
			mi_advanced.DropDownItems.AddRange(new ToolStripItem[] {
				mi_variableIdentifier,
				mi_viewnametypes,
				mi_corewindow,
				mi_userscript,
				mi_updateinitialconditions});
			mi_advanced.Name = "mi_advanced";
			mi_advanced.Size = new Size(87, 24);
			mi_advanced.Text = "advanced";
			mi_advanced.DropDownOpening += new EventHandler(mi_advanced_DropDownOpening);
			// 
			// mi_variableIdentifier
			// 
			mi_variableIdentifier.DropDownItems.AddRange(new ToolStripItem[] {
				mi_variablename,
				mi_variablesymbol});
			mi_variableIdentifier.Name = "mi_variableIdentifier";
			mi_variableIdentifier.Size = new Size(245, 26);
			mi_variableIdentifier.Text = "variable identifier";
			// 
			// mi_variablename
			// 
			mi_variablename.Name = "mi_variablename";
			mi_variablename.Size = new Size(205, 26);
			mi_variablename.Text = "mi_variablename";
			mi_variablename.Click += new EventHandler(mi_variablename_Click);
			// 
			// mi_variablesymbol
			// 
			mi_variablesymbol.Name = "mi_variablesymbol";
			mi_variablesymbol.Size = new Size(205, 26);
			mi_variablesymbol.Text = "symbol";
			mi_variablesymbol.Click += new EventHandler(mi_variablesymbol_Click);
			// 
			// mi_updateinitialconditions
			// 
			mi_updateinitialconditions.Name = "mi_updateinitialconditions";
			mi_updateinitialconditions.Size = new Size(245, 26);
			mi_updateinitialconditions.Text = "updateinitialconditions";
			mi_updateinitialconditions.Click += new EventHandler(mi_updateinitialconditions_Click);
			// 
			// mi_help
			// 
			mi_help.DropDownItems.AddRange(new ToolStripItem[] {
				mi_examples,
				toolStripMenuItem1,
				mi_about});
			mi_help.Name = "mi_help";
			mi_help.ShortcutKeys = Keys.Alt | Keys.H;
			mi_help.Size = new Size(52, 24);
			mi_help.Text = "help";
			// 
			// mi_examples
			// 
			mi_examples.Name = "mi_examples";
			mi_examples.Size = new Size(179, 26);
			mi_examples.Text = "examples";
			// 
			// toolStripMenuItem1
			// 
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new Size(176, 6);
			// 
			// mi_about
			// 
			mi_about.Name = "mi_about";
			mi_about.Size = new Size(179, 26);
			mi_about.Text = "About SUMO";
			mi_about.Click += new EventHandler(mi_about_Click);
			// 
			// mi_debug
			// 
			mi_debug.DropDownItems.AddRange(new ToolStripItem[] {
				mi_anallang,
				mi_resetbuild,
				mi_debugtooltip,
				mi_procunitinfo,
				gCCollectToolStripMenuItem,
				mi_connectionCircles,
				showDPIToolStripMenuItem,
				mi_updateParameters});
			mi_debug.Name = "mi_debug";
			mi_debug.Size = new Size(68, 24);
			mi_debug.Text = "Debug";
			// 
			// mi_anallang
			// 
			mi_anallang.Name = "mi_anallang";
			mi_anallang.Size = new Size(254, 26);
			mi_anallang.Text = "Analyze Language";
			mi_anallang.Click += new EventHandler(mi_anallang_Click);
			// 
			// mi_resetbuild
			// 
			mi_resetbuild.Name = "mi_resetbuild";
			mi_resetbuild.Size = new Size(254, 26);
			mi_resetbuild.Text = "Reset Build";
			mi_resetbuild.Click += new EventHandler(mi_resetbuild_Click);
			// 
			// mi_debugtooltip
			// 
			mi_debugtooltip.Name = "mi_debugtooltip";
			mi_debugtooltip.Size = new Size(254, 26);
			mi_debugtooltip.Text = "Debug Tooltip Area";
			mi_debugtooltip.Click += new EventHandler(mi_debugtooltip_Click);
			// 
			// mi_procunitinfo
			// 
			mi_procunitinfo.Name = "mi_procunitinfo";
			mi_procunitinfo.Size = new Size(254, 26);
			mi_procunitinfo.Text = "Process Unit Info";
			mi_procunitinfo.Click += new EventHandler(mi_procunitinfo_Click);
			// 
			// gCCollectToolStripMenuItem
			// 
			gCCollectToolStripMenuItem.Name = "gCCollectToolStripMenuItem";
			gCCollectToolStripMenuItem.Size = new Size(254, 26);
			gCCollectToolStripMenuItem.Text = "GC.Collect";
			gCCollectToolStripMenuItem.Click += new EventHandler(gCCollectToolStripMenuItem_Click);
			// 
			// mi_connectionCircles
			// 
			mi_connectionCircles.Name = "mi_connectionCircles";
			mi_connectionCircles.Size = new Size(254, 26);
			mi_connectionCircles.Text = "Show Connection Circles";
			mi_connectionCircles.Click += new EventHandler(mi_connectionCircles_Click);
			// 
			// showDPIToolStripMenuItem
			// 
			showDPIToolStripMenuItem.Name = "showDPIToolStripMenuItem";
			showDPIToolStripMenuItem.Size = new Size(254, 26);
			showDPIToolStripMenuItem.Text = "Show DPI";
			showDPIToolStripMenuItem.Click += new EventHandler(showDPIToolStripMenuItem_Click);
			// 
			// mi_updateParameters
			// 
			mi_updateParameters.Name = "mi_updateParameters";
			mi_updateParameters.Size = new Size(254, 26);
			mi_updateParameters.Text = "Update parameters";
			mi_updateParameters.Click += new EventHandler(mi_updateParameters_Click);
			// 
			// ss
			// 
			ss.ImageScalingSize = new Size(20, 20);
			ss.Items.AddRange(new ToolStripItem[] {
				ts_log,
				lb_status,
				lb_model,
				bt_messagepane,
				lb_graphicsStatus});
			ss.Location = new Point(0, 661);
			ss.Name = "ss";
			ss.Padding = new Padding(1, 0, 19, 0);
			ss.Size = new Size(1360, 26);
			ss.TabIndex = 2;
			ss.Text = "statusStrip1";
			// 
			// ts_log
			// 
			ts_log.Name = "ts_log";
			ts_log.Size = new Size(0, 20);
			// 
			// lb_status
			// 
			lb_status.Name = "lb_status";
			lb_status.Size = new Size(1140, 20);
			lb_status.Spring = true;
			lb_status.Text = "Ready for model setup";
			lb_status.TextAlign = ContentAlignment.MiddleLeft;
			lb_status.TextChanged += new EventHandler(lb_status_TextChanged);
			// 
			// lb_model
			// 
			lb_model.Margin = new Padding(10, 3, 0, 2);
			lb_model.Name = "lb_model";
			lb_model.Size = new Size(71, 21);
			lb_model.Text = "lb_model";
			// 
			// bt_messagepane
			// 
			bt_messagepane.AutoSize = false;
			bt_messagepane.DisplayStyle = ToolStripItemDisplayStyle.None;
			bt_messagepane.DropDownButtonWidth = 0;
			bt_messagepane.Image = (Image)resources.GetObject("bt_messagepane.Image");
			bt_messagepane.ImageTransparentColor = Color.Magenta;
			bt_messagepane.Name = "bt_messagepane";
			bt_messagepane.Size = new Size(30, 24);
			bt_messagepane.Text = " ";
			bt_messagepane.Click += new EventHandler(bt_messagepane_Click);
			bt_messagepane.Paint += new PaintEventHandler(bt_messagepane_Paint);
			// 
			// lb_graphicsStatus
			// 
			lb_graphicsStatus.Name = "lb_graphicsStatus";
			lb_graphicsStatus.Size = new Size(89, 20);
			lb_graphicsStatus.Text = "Zoom 100%";
			// 
			// sfd_savetsv
			// 
			sfd_savetsv.Filter = "*.tsv|*.tsv";
			// 
			// pn_popupundo
			// 
			pn_popupundo.BackColor = Color.Yellow;
			pn_popupundo.BorderStyle = BorderStyle.FixedSingle;
			pn_popupundo.Controls.Add(lb_undo);
			pn_popupundo.Controls.Add(lb_undopopuptext);
			pn_popupundo.Location = new Point(209, 86);
			pn_popupundo.Margin = new Padding(4);
			pn_popupundo.Name = "pn_popupundo";
			pn_popupundo.Size = new Size(270, 32);
			pn_popupundo.TabIndex = 1;
			pn_popupundo.Visible = false;
			// 
			// lb_undo
			// 
			lb_undo.AutoSize = true;
			lb_undo.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline, GraphicsUnit.Point, ((byte)(238)));
			lb_undo.ForeColor = Color.Navy;
			lb_undo.Location = new Point(211, 7);
			lb_undo.Margin = new Padding(4, 0, 4, 0);
			lb_undo.Name = "lb_undo";
			lb_undo.Size = new Size(40, 17);
			lb_undo.TabIndex = 1;
			lb_undo.Text = "undo";
			lb_undo.Click += new EventHandler(lb_undo_Click);
			// 
			// lb_undopopuptext
			// 
			lb_undopopuptext.AutoSize = true;
			lb_undopopuptext.Location = new Point(4, 7);
			lb_undopopuptext.Margin = new Padding(4, 0, 4, 0);
			lb_undopopuptext.Name = "lb_undopopuptext";
			lb_undopopuptext.Size = new Size(158, 17);
			lb_undopopuptext.TabIndex = 0;
			lb_undopopuptext.Text = "Some text pops up here";
			// 
			// lb_statusCopy
			// 
			lb_statusCopy.AutoSize = true;
			lb_statusCopy.Location = new Point(81, 90);
			lb_statusCopy.Name = "lb_statusCopy";
			lb_statusCopy.Size = new Size(97, 17);
			lb_statusCopy.TabIndex = 4;
			lb_statusCopy.Text = "lb_statusCopy";
			lb_statusCopy.Visible = false;
			// 
			// tm_saveTimer
			// 
			tm_saveTimer.Interval = 1000;
			tm_saveTimer.Tick += new EventHandler(tm_saveTimer_Tick);
			// 
			// _errorpanel
			// 
			_errorpanel.BackColor = Color.LightBlue;
			_errorpanel.Dock = DockStyle.Bottom;
			_errorpanel.Location = new Point(0, 474);
			_errorpanel.Margin = new Padding(5);
			_errorpanel.Name = "_errorpanel";
			_errorpanel.Size = new Size(1360, 187);
			_errorpanel.TabIndex = 3;
			_errorpanel.Visible = false;
			// 
			// tp_game
			// 
			tp_game.BlinkTime = 0;
			tp_game.ButtonVisible = true;
			tp_game.Controls.Add(theSumoPanel1);
			tp_game.Location = new Point(563, 350);
			tp_game.Name = "tp_game";
			tp_game.Owner = null;
			tp_game.Padding = new Padding(10);
			tp_game.Size = new Size(265, 97);
			tp_game.TabIndex = 6;
			tp_game.Title = "dyTabPage";
			// 
			// theSumoPanel1
			// 
			theSumoPanel1.BackColor = Color.White;
			theSumoPanel1.Dock = DockStyle.Fill;
			theSumoPanel1.Location = new Point(10, 10);
			theSumoPanel1.Margin = new Padding(0);
			theSumoPanel1.Name = "theSumoPanel1";
			theSumoPanel1.Size = new Size(245, 77);
			theSumoPanel1.TabIndex = 0;
			// 
			// tp_base
			// 
			tp_base.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_base.BlinkTime = 0;
			tp_base.ButtonVisible = true;
			tp_base.Controls.Add(_welcome);
			tp_base.Controls.Add(lb_machinecode);
			tp_base.Controls.Add(tb_machinecode);
			tp_base.Location = new Point(233, 28);
			tp_base.Margin = new Padding(4);
			tp_base.Name = "tp_base";
			tp_base.Owner = null;
			tp_base.Size = new Size(741, 319);
			tp_base.TabIndex = 1;
			tp_base.Title = "dyTabPage";
			tp_base.Resize += new EventHandler(tp_base_Resize);
			// 
			// _welcome
			// 
			_welcome.Dock = DockStyle.Fill;
			_welcome.Location = new Point(0, 0);
			_welcome.Margin = new Padding(5);
			_welcome.Name = "_welcome";
			_welcome.Size = new Size(741, 319);
			_welcome.TabIndex = 3;
			// 
			// lb_machinecode
			// 
			lb_machinecode.AutoSize = true;
			lb_machinecode.Location = new Point(5, 262);
			lb_machinecode.Margin = new Padding(4, 0, 4, 0);
			lb_machinecode.Name = "lb_machinecode";
			lb_machinecode.Size = new Size(92, 17);
			lb_machinecode.TabIndex = 2;
			lb_machinecode.Text = "machinecode";
			lb_machinecode.Visible = false;
			// 
			// tb_machinecode
			// 
			tb_machinecode.BackColor = Color.White;
			tb_machinecode.BorderStyle = BorderStyle.None;
			tb_machinecode.Location = new Point(108, 255);
			tb_machinecode.Margin = new Padding(4);
			tb_machinecode.Name = "tb_machinecode";
			tb_machinecode.ReadOnly = true;
			tb_machinecode.Size = new Size(133, 15);
			tb_machinecode.TabIndex = 1;
			tb_machinecode.Text = "MachineCode";
			tb_machinecode.Visible = false;
			// 
			// tc
			// 
			tc.ButtonHeight = 42;
			tc.ButtonMargin = 10;
			tc.ButtonWidth = 180;
			tc.Dock = DockStyle.Fill;
			tc.FirstButtonX = 0;
			tc.Location = new Point(0, 28);
			tc.Logo = null;
			tc.Margin = new Padding(4);
			tc.Name = "tc";
			tc.SelectedTabIndex = 0;
			tc.Size = new Size(1360, 633);
			tc.TabIndex = 0;
			// 
			// tp_drawingboard
			// 
			tp_drawingboard.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_drawingboard.BlinkTime = 0;
			tp_drawingboard.ButtonVisible = true;
			tp_drawingboard.Controls.Add(dboard);
			tp_drawingboard.Dock = DockStyle.Fill;
			tp_drawingboard.Location = new Point(0, 0);
			tp_drawingboard.Name = "tp_drawingboard";
			tp_drawingboard.Owner = tc;
			tp_drawingboard.Size = new Size(1360, 590);
			tp_drawingboard.TabIndex = 0;
			tp_drawingboard.Title = "drawingboard";
			// 
			// dboard
			// 
			dboard.BackColor = Color.FromArgb(0, 0, 0, 0);
			dboard.Dock = DockStyle.Fill;
			dboard.Location = new Point(0, 0);
			dboard.Margin = new Padding(4);
			dboard.MyTabIndex = 0;
			dboard.Name = "dboard";
			dboard.NotesChanged = false;
			dboard.PanelSelected = false;
			dboard.Size = new Size(1360, 590);
			dboard.TabIndex = 0;
			// 
			// tp_modelsetup
			// 
			tp_modelsetup.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_modelsetup.BlinkTime = 0;
			tp_modelsetup.ButtonVisible = true;
			tp_modelsetup.Controls.Add(msetup);
			tp_modelsetup.Dock = DockStyle.Fill;
			tp_modelsetup.Location = new Point(0, 0);
			tp_modelsetup.Name = "tp_modelsetup";
			tp_modelsetup.Owner = tc;
			tp_modelsetup.Size = new Size(763, 373);
			tp_modelsetup.TabIndex = 1;
			tp_modelsetup.Title = "modelsetup";
			// 
			// msetup
			// 
			msetup.Dock = DockStyle.Fill;
			msetup.Location = new Point(0, 0);
			msetup.Margin = new Padding(4);
			msetup.MyTabIndex = 0;
			msetup.Name = "msetup";
			msetup.PanelSelected = false;
			msetup.Project = null;
			msetup.ShowAdvancedParameters = false;
			msetup.Size = new Size(763, 373);
			msetup.TabIndex = 1;
			// 
			// tp_input
			// 
			tp_input.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_input.BlinkTime = 0;
			tp_input.ButtonVisible = true;
			tp_input.Controls.Add(inputsetup);
			tp_input.Dock = DockStyle.Fill;
			tp_input.Location = new Point(0, 0);
			tp_input.Name = "tp_input";
			tp_input.Owner = tc;
			tp_input.Size = new Size(769, 490);
			tp_input.TabIndex = 3;
			tp_input.Title = "inputsetup";
			// 
			// inputsetup
			// 
			inputsetup.Dock = DockStyle.Fill;
			inputsetup.Dynamics = false;
			inputsetup.Location = new Point(0, 0);
			inputsetup.Margin = new Padding(4);
			inputsetup.MyTabIndex = 0;
			inputsetup.Name = "inputsetup";
			inputsetup.PanelSelected = false;
			inputsetup.Size = new Size(769, 490);
			inputsetup.TabIndex = 3;
			// 
			// tp_inputconstants
			// 
			tp_inputconstants.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_inputconstants.BlinkTime = 0;
			tp_inputconstants.ButtonVisible = true;
			tp_inputconstants.Controls.Add(inputconstants);
			tp_inputconstants.Dock = DockStyle.Fill;
			tp_inputconstants.Location = new Point(0, 0);
			tp_inputconstants.Name = "tp_inputconstants";
			tp_inputconstants.Owner = tc;
			tp_inputconstants.Size = new Size(769, 490);
			tp_inputconstants.TabIndex = 3;
			tp_inputconstants.Title = "inputconstantssetup";
			// 
			// inputconstants
			// 
			inputconstants.Dock = DockStyle.Fill;
			inputconstants.ExpandedArray = null;
			inputconstants.Location = new Point(0, 0);
			inputconstants.Margin = new Padding(4);
			inputconstants.MyTabIndex = 0;
			inputconstants.Name = "inputconstants";
			inputconstants.PanelSelected = false;
			inputconstants.Project = null;
			inputconstants.ShowAdvancedParameters = false;
			inputconstants.Size = new Size(769, 490);
			inputconstants.TabIndex = 3;
			// 
			// tp_monitor
			// 
			tp_monitor.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_monitor.BlinkTime = 0;
			tp_monitor.ButtonVisible = true;
			tp_monitor.Controls.Add(monitor);
			tp_monitor.Dock = DockStyle.Fill;
			tp_monitor.Location = new Point(0, 0);
			tp_monitor.Name = "tp_monitor";
			tp_monitor.Owner = tc;
			tp_monitor.Size = new Size(769, 468);
			tp_monitor.TabIndex = 4;
			tp_monitor.Title = "not-monitor";
			// 
			// monitor
			// 
			monitor.BackColor = Color.White;
			monitor.Dock = DockStyle.Fill;
			monitor.Location = new Point(0, 0);
			monitor.Margin = new Padding(4);
			monitor.MyTabIndex = 0;
			monitor.Name = "monitor";
			monitor.PanelSelected = false;
			monitor.Project = null;
			monitor.Size = new Size(769, 468);
			monitor.TabIndex = 4;
			// 
			// tp_plantwide
			// 
			tp_plantwide.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_plantwide.BlinkTime = 0;
			tp_plantwide.ButtonVisible = true;
			tp_plantwide.Controls.Add(plantwide);
			tp_plantwide.Dock = DockStyle.Fill;
			tp_plantwide.Location = new Point(0, 0);
			tp_plantwide.Name = "tp_plantwide";
			tp_plantwide.Owner = tc;
			tp_plantwide.Size = new Size(769, 468);
			tp_plantwide.TabIndex = 2;
			tp_plantwide.Title = "plantwide";
			// 
			// plantwide
			// 
			plantwide.Dock = DockStyle.Fill;
			plantwide.Location = new Point(0, 0);
			plantwide.Margin = new Padding(4);
			plantwide.MyTabIndex = 0;
			plantwide.Name = "plantwide";
			plantwide.PanelSelected = false;
			plantwide.Project = null;
			plantwide.Size = new Size(769, 468);
			plantwide.TabIndex = 3;
			// 
			// tp_simulate
			// 
			tp_simulate.BackColor = Color.FromArgb(0, 0, 0, 0);
			tp_simulate.BlinkTime = 0;
			tp_simulate.ButtonVisible = true;
			tp_simulate.Controls.Add(sim);
			tp_simulate.Dock = DockStyle.Fill;
			tp_simulate.Location = new Point(0, 0);
			tp_simulate.Name = "tp_simulate";
			tp_simulate.Owner = tc;
			tp_simulate.Size = new Size(769, 468);
			tp_simulate.TabIndex = 5;
			tp_simulate.Title = "simulate";
			// 
			// sim
			// 
			sim.Dock = DockStyle.Fill;
			sim.HasRun = false;
			sim.Location = new Point(0, 0);
			sim.Margin = new Padding(4);
			sim.MyTabIndex = 0;
			sim.Name = "sim";
			sim.PanelSelected = false;
			sim.Project = null;
			sim.Size = new Size(769, 468);
			sim.TabIndex = 5;
			// 
			// mi_customlib
			// 
			mi_customlib.Name = "mi_customlib";
			mi_customlib.Size = new Size(231, 26);
			mi_customlib.Text = "custom process code";
			mi_customlib.Click += new EventHandler(mi_customlib_Click);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1360, 687);
			this.Controls.Add(_errorpanel);
			this.Controls.Add(tp_game);
			this.Controls.Add(lb_statusCopy);
			this.Controls.Add(tp_base);
			this.Controls.Add(tc);
			this.Controls.Add(pn_popupundo);
			this.Controls.Add(menu);
			this.Controls.Add(ss);
			KeyPreview = true;
			MainMenuStrip = menu;
			this.Margin = new Padding(4);
			this.Name = "MainForm";
			StartPosition = FormStartPosition.CenterScreen;
			this.Text = "sumo gui";
			Activated += new EventHandler(MainForm_Activated);
			Shown += new EventHandler(MainForm_Shown);
			this.KeyUp += new KeyEventHandler(MainForm_KeyUp);
			this.Resize += new EventHandler(MainForm_Resize);
			menu.ResumeLayout(false);
			menu.PerformLayout();
			ss.ResumeLayout(false);
			ss.PerformLayout();
			pn_popupundo.ResumeLayout(false);
			pn_popupundo.PerformLayout();
			tp_game.ResumeLayout(false);
			tp_base.ResumeLayout(false);
			tp_base.PerformLayout();
			tp_drawingboard.ResumeLayout(false);
			tp_modelsetup.ResumeLayout(false);
			tp_input.ResumeLayout(false);
			tp_inputconstants.ResumeLayout(false);
			tp_monitor.ResumeLayout(false);
			tp_plantwide.ResumeLayout(false);
			tp_simulate.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}

	#endregion
	
	
}
