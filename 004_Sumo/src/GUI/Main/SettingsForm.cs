/*
 * Settings dialog that loads application preferences from the INI store into its controls, lets
 * the user edit them, and writes them all back and saves the file only when OK is pressed. The
 * caller must run PrepareWidthData before showing the form; its first call hooks the form into
 * LanguageSupport, and each call reloads every control from INIManager, SumoSettings, ModelPalette
 * and UnitConverter. Picking a language applies it at once, so the form and the rest of the UI
 * retranslate live. Cancel only restores the language captured at load time, and OK maps each
 * control's index or text back to an INI key.
 */
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
	/// <summary>
	/// Many INI booleans are shown as two-item combo boxes, so the item order is part of the
	/// format: for pipe names, unit names, new project and autosave, index 0 means true, while for
	/// cb_names and cb_modelsetup index 1 means true.
	/// </summary>
	internal class SettingsForm : Form
	{
		/// <summary>
		/// Written to "ZoomStyle" by position, so the order must match cb_zoom's items: 0 is
		/// top-left, 1 is mouse.
		/// </summary>
		private static string[] _zoomstyles = new string[] { "TopLeft", "Mouse" };
		/// <summary>
		/// Indexed by cb_astype.SelectedIndex on OK; PrepareWidthData maps the same three strings
		/// back to indices 0, 1 and 2.
		/// </summary>
		private static string[] _astypes = new string[] { "normal", "email", "debug" };

		/// <summary>
		/// Set once LanguageSetup has run, so the translation hooks are registered only on the
		/// first PrepareWidthData call.
		/// </summary>
		private bool _langdone;

		private IContainer components;
		private TabControl tc;
		private TabPage tp_general;
		private TabPage tp_layout;
		private Panel pn_buttons;
		private Label lb_currentvertical;
		private Label lb_lverticalperc;
		private TextBox tb_lvertical;
		private TrackBar sl_lvertical;
		private Label lb_lvertical;
		private Label lb_currenthorizontal;
		private Label lb_lhorizontalperc;
		private TextBox tb_lhorizontal;
		private TrackBar sl_lhorizontal;
		private Label lb_lhorizontal;
		private ComboBox cb_zoom;
		private Label lb_zoom;
		private ComboBox cb_pipenames;
		private Label lb_pipenames;
		private ComboBox cb_procunitnames;
		private Label lb_procunitnames;
		private ComboBox cb_language;
		private Label lb_language;
		private ComboBox cb_unitsystem;
		private Label lb_unitsystem;
		private TabPage tp_processcode;
		private ComboBox cb_model;
		private Label lb_model;
		private ComboBox cb_newproject;
		private Label lb_newproject;
		private TabPage tp_logs;
		private CheckBox cb_logfatal;
		private CheckBox cb_logerror;
		private CheckBox cb_loginfo;
		private CheckBox cb_logtrace;
		private CheckBox cb_logdebug;
		private Button bt_cancel;
		private Button bt_ok;
		private TabPage tp_autosave;
		private ComboBox cb_autosave;
		private Label lb_autosave;
		private NumericUpDown nud_asinterval;
		private Label lb_asinterval;
		private Label lb_assaves;
		private NumericUpDown nud_assaves;
		private Label lb_asfolder;
		private TextBox tb_asfolder;
		private Label lb_astype;
		private ComboBox cb_astype;
		private TabPage tp_advanced;
		private ComboBox cb_names;
		private Label lb_names;
		private NumericUpDown nud_recentprojectnum;
		private Label lb_recentprojectnum;
		private ComboBox cb_modelsetup;
		private Label lb_modelsetup;
		private ComboBox cb_variableId;
		private Label lb_variableId;
		private Label lb_customdll;
		private TextBox tb_dllfolder;

		public SettingsForm()
		{
			InitializeComponent();

			Icon = ImageCache.Icon;

			// NumericUpDown defaults to a Maximum of 100. Raising it lets a long stored interval
			// load without the Value setter throwing, for example 600000 ms shown as 600 seconds.
			nud_asinterval.Maximum = decimal.MaxValue;
		}

		private void LanguageSetup()
		{
			// Registered permanently, so every later language change rebuilds the translated combo
			// items through lang_LanguageChanged.
			LanguageSupport.Instance().LanguageChanged.RegisterPermanent(lang_LanguageChanged);

			LanguageSupport.Instance().AddControl(this, LanguageSupport.ControlText, "@TR_SETTINGS_TITLE");
			LanguageSupport.Instance().AddControl(tp_general, LanguageSupport.ControlText, "@TR_SETTINGS_GENERAL");
			LanguageSupport.Instance().AddControl(tp_layout, LanguageSupport.ControlText, "@TR_SETTINGS_LAYOUT");
			LanguageSupport.Instance().AddControl(tp_logs, LanguageSupport.ControlText, "@TR_SETTINGS_LOGS");
			LanguageSupport.Instance().AddControl(tp_processcode, LanguageSupport.ControlText, "@TR_SETTINGS_PROCESSCODE");
			LanguageSupport.Instance().AddControl(tp_autosave, LanguageSupport.ControlText, "@TR_SETTINGS_AUTOSAVE");
			LanguageSupport.Instance().AddControl(tp_advanced, LanguageSupport.ControlText, "@TR_SETTINGS_ADVANCED");

			LanguageSupport.Instance().AddControl(lb_language, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_LANGUAGE");
			LanguageSupport.Instance().AddControl(lb_unitsystem, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_DEFAULT_UNITSYSTEM");
			LanguageSupport.Instance().AddControl(lb_newproject, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_NEWPROJECT");
			LanguageSupport.Instance().AddControl(lb_recentprojectnum, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_RECENTPROJECTS");
			LanguageSupport.Instance().AddControl(lb_variableId, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_VARIABLEID");

			LanguageSupport.Instance().AddControl(lb_lvertical, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_VERTICALSPLITTER");
			LanguageSupport.Instance().AddControl(lb_lhorizontal, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_HORIZONTALSPLITTER");
			LanguageSupport.Instance().AddControl(lb_zoom, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ZOOMSTYLE");
			LanguageSupport.Instance().AddControl(lb_procunitnames, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PROCUNITNAMES");
			LanguageSupport.Instance().AddControl(lb_pipenames, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PIPENAMES");

			LanguageSupport.Instance().AddControl(lb_model, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_DEFAULT_MODEL");

			LanguageSupport.Instance().AddControl(cb_logtrace, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_LOGTRACE");
			LanguageSupport.Instance().AddControl(cb_logdebug, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_LOGDEBUG");
			LanguageSupport.Instance().AddControl(cb_loginfo, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_LOGINFO");
			LanguageSupport.Instance().AddControl(cb_logerror, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_LOGERROR");
			LanguageSupport.Instance().AddControl(cb_logfatal, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_LOGFATAL");

			LanguageSupport.Instance().AddControl(lb_autosave, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE");
			LanguageSupport.Instance().AddControl(lb_asfolder, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_FOLDER");
			LanguageSupport.Instance().AddControl(lb_asinterval, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_INTERVAL");
			LanguageSupport.Instance().AddControl(lb_assaves, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_COUNT");
			LanguageSupport.Instance().AddControl(lb_astype, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_TYPE");

			LanguageSupport.Instance().AddControl(lb_modelsetup, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ADVANCED_MODELSETUP");
			LanguageSupport.Instance().AddControl(lb_names, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ADVANCED_NAMES");
			LanguageSupport.Instance().AddControl(lb_customdll, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ADVANCED_CUSTOMDLL");

			LanguageSupport.Instance().AddControl(bt_ok, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_OK");
			LanguageSupport.Instance().AddControl(bt_cancel, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_CANCEL");

			// Filling the translated items now gives the combo boxes their item lists before
			// PrepareWidthData assigns indices to them.
			lang_LanguageChanged(this, EventArgs.Empty);

			_langdone = true;
		}

		/// <summary>
		/// Rebuilds the fixed-choice combo boxes in the new language. Clearing Items resets
		/// SelectedIndex to -1, so each box saves its index first and restores it afterwards. A box
		/// with no selection stays at -1. Each list must keep its item count and order, because OK
		/// and PrepareWidthData read the positions, not the texts. cb_names is not rebuilt here and
		/// keeps its designer items.
		/// </summary>
		private void lang_LanguageChanged(object sender, EventArgs e)
		{
			int cbindex = cb_newproject.SelectedIndex;

			cb_newproject.Items.Clear();
			cb_newproject.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_NEWPROJECT_NEW"));
			cb_newproject.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_NEWPROJECT_OLD"));

			cb_newproject.SelectedIndex = cbindex;

			cbindex = cb_zoom.SelectedIndex;

			cb_zoom.Items.Clear();
			cb_zoom.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_ZOOMSTYLE_TOPLEFT"));
			cb_zoom.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_ZOOMSTYLE_MOUSE"));

			cb_zoom.SelectedIndex = cbindex;

			cbindex = cb_procunitnames.SelectedIndex;

			cb_procunitnames.Items.Clear();
			cb_procunitnames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PROCUNITNAMES_SHOWNAME"));
			cb_procunitnames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PROCUNITNAMES_HIDENAME"));

			cb_procunitnames.SelectedIndex = cbindex;

			cbindex = cb_pipenames.SelectedIndex;

			cb_pipenames.Items.Clear();
			cb_pipenames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PIPENAMES_SHOWNAME"));
			cb_pipenames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PIPENAMES_HIDENAME"));

			cb_pipenames.SelectedIndex = cbindex;

			cbindex = cb_autosave.SelectedIndex;

			cb_autosave.Items.Clear();
			cb_autosave.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_ON"));
			cb_autosave.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_OFF"));

			// Restoring the index raises cb_autosave_SelectedIndexChanged again; the clear just
			// before it briefly disabled the autosave controls.
			cb_autosave.SelectedIndex = cbindex;

			cbindex = cb_astype.SelectedIndex;

			cb_astype.Items.Clear();
			cb_astype.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_TYPE_NORMAL"));
			cb_astype.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_TYPE_EMAIL"));
			cb_astype.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_TYPE_DEBUG"));

			cb_astype.SelectedIndex = cbindex;

			cbindex = cb_modelsetup.SelectedIndex;

			cb_modelsetup.Items.Clear();
			cb_modelsetup.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_MODELSETUP_HIDDEN"));
			cb_modelsetup.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_MODELSETUP_SHOWN"));

			cb_modelsetup.SelectedIndex = cbindex;

			cbindex = cb_variableId.SelectedIndex;

			cb_variableId.Items.Clear();
			cb_variableId.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_VARIABLEID_NAME"));
			cb_variableId.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_VARIABLEID_SYMBOL"));

			cb_variableId.SelectedIndex = cbindex;
		}

		/// <summary>
		/// Loads every control from current settings and must run before the dialog is shown.
		/// Splitter defaults are stored as fractions and shown as percents, for example 0.35
		/// becomes 35, and the project's current split is shown beside them as a rounded percent.
		/// </summary>
		public void PrepareWidthData(WorkingTable table)
		{
			if (!_langdone)
			{
				LanguageSetup();
			}

			// Moves the form down to the screen's top edge if it would start above it.
			if (Top < 0)
			{
				Top = 0;
			}

			lb_currenthorizontal.Text = (table.Project.HorizontalSplitterPercentagle * 100).ToString("0.") + "%";
			lb_currentvertical.Text = (table.Project.VerticalSplitterPercentagle * 100).ToString("0.") + "%";

			// The TrackBar accepts only 0 to 100, so a stored fraction above 1.0 or below 0 would
			// make this assignment throw. Setting the text box afterwards raises TextChanged,
			// which writes the same value back to the slider.
			sl_lhorizontal.Value = (int)(INIManager.Instance.GetFloat("Default_HSplitter") * 100);
			tb_lhorizontal.Text = sl_lhorizontal.Value.ToString();

			sl_lvertical.Value = (int)(INIManager.Instance.GetFloat("Default_VSplitter") * 100);
			tb_lvertical.Text = sl_lvertical.Value.ToString();

			cb_zoom.SelectedIndex = (int)SumoSettings.GUISettings.ZoomType;
			cb_pipenames.SelectedIndex = INIManager.Instance.GetBoolean("Default_ShowPipeNames") ? 0 : 1;
			cb_procunitnames.SelectedIndex = INIManager.Instance.GetBoolean("Default_ShowUnitNames") ? 0 : 1;
			cb_newproject.SelectedIndex = INIManager.Instance.GetBoolean("OpenProjectInNewWindow") ? 0 : 1;
			// Inverted mapping compared with the lines above: true selects index 1.
			cb_names.SelectedIndex = INIManager.Instance.GetBoolean("Default_Advanced_ShowCoreNames") ? 1 : 0;
			cb_modelsetup.SelectedIndex = INIManager.Instance.GetBoolean("ModelSetup_Visible") ? 1 : 0;
			cb_variableId.SelectedIndex = (int)SumoSettings.GUISettings.VariableIdentifier;

			cb_logtrace.Checked = INIManager.Instance.GetBoolean("LogTrace");
			cb_logdebug.Checked = INIManager.Instance.GetBoolean("LogDebug");
			cb_loginfo.Checked = INIManager.Instance.GetBoolean("LogInfo");
			cb_logerror.Checked = INIManager.Instance.GetBoolean("LogError");
			cb_logfatal.Checked = INIManager.Instance.GetBoolean("LogFatal");
			// Trace logging is hidden from the user, but its value is still loaded here and
			// written back on OK.
			cb_logtrace.Visible = false;

			int index = 0;
			cb_language.Items.Clear();
			int count = 0;
			// Selects the current language, falling back to the first entry when the current name
			// is not in the list.
			foreach (string langname in LanguageSupport.Instance().GetLanguages())
			{
				if (langname == LanguageSupport.Instance().CurrentLanguage)
				{
					index = count;
				}

				cb_language.Items.Add(langname);
				++count;
			}

			// Captured before SelectedIndex is set. That assignment raises
			// cb_language_SelectedIndexChanged, which re-applies the current language.
			_originallang = LanguageSupport.Instance().CurrentLanguage;
			cb_language.SelectedIndex = index;

			cb_model.Items.Clear();
			List<string> models = ModelPalette.Instance().GetModelNames();
			models.Sort();

			index = 0;
			// The INI value is lowercased and compared with the palette keys, while the list shows
			// each model's Name. OK then stores cb_model.Text, which is that display name.
			string defaultmodel = INIManager.Instance.Value("Default_Model").ToLowerInvariant();
			for (int i = 0; i < models.Count; ++i)
			{
				cb_model.Items.Add(ModelPalette.Instance().GetModel(models[i]).Name);
				if (defaultmodel == models[i])
				{
					index = i;
				}
			}

			cb_model.SelectedIndex = index;

			cb_unitsystem.Items.Clear();
			string unittype = UnitConverter.MasterInstance.CurrentUnitSystem;
			// j stays -1 when the active unit system is not listed, which leaves the box empty; OK
			// would then store empty text as the default unit system.
			int id = 0, j = -1;
			foreach (string unitname in UnitConverter.MasterInstance.UnitSystems)
			{
				cb_unitsystem.Items.Add(unitname);
				if (unitname == unittype)
				{
					j = id;
				}

				id++;
			}

			cb_unitsystem.SelectedIndex = j;

			cb_autosave.SelectedIndex = INIManager.Instance.GetBoolean("AutoSave_On") ? 0 : 1;
			// The interval is stored in milliseconds and edited in seconds, so 30000 loads as 30.
			nud_asinterval.Value = INIManager.Instance.GetInteger("AutoSave_Interval") / 1000M;
			// nud_assaves and nud_recentprojectnum keep the default 0 to 100 range, so stored
			// values must fall inside it.
			nud_assaves.Value = INIManager.Instance.GetInteger("AutoSave_Count");
			tb_asfolder.Text = INIManager.Instance.Value("AutoSave_Directory");

			// Any value other than "email" or "debug", including a missing one, falls back to
			// index 0, normal.
			switch (INIManager.Instance.Value("AutoSave_Type"))
			{
				case "email":
					cb_astype.SelectedIndex = 1;
					break;

				case "debug":
					cb_astype.SelectedIndex = 2;
					break;

				default:
					cb_astype.SelectedIndex = 0;
					break;
			}

			nud_recentprojectnum.Value = INIManager.Instance.GetInteger("RecentProjects_Max");

			tb_dllfolder.Text = INIManager.Instance["CustomDLL_Folder"];
		}

		/// <summary>
		/// Accepts only whole numbers from 0 to 100, the splitter slider range, and colours the box
		/// red otherwise. Examples: "42" gives true and a white box; "150" gives false with num
		/// 150; "abc" or an empty box throws inside Convert and gives false with num 0.
		/// </summary>
		public bool CheckForValidInteger(TextBox tb, out int num)
		{
			try
			{
				num = Convert.ToInt32(tb.Text);
				if (num < 0 || num > 100)
				{
					tb.BackColor = Color.Red;
					return false;
				}

				tb.BackColor = Color.White;
				return true;
			}
			catch (Exception)
			{
				tb.BackColor = Color.Red;
				num = 0;
				return false;
			}
		}

		/// <summary>
		/// Slider values are always in range, so any red error colour left by earlier typing is
		/// cleared. Setting Text raises TextChanged, but assigning the slider's Value from code
		/// does not raise Scroll, so the two handlers do not loop.
		/// </summary>
		private void sl_lvertical_Scroll(object sender, EventArgs e)
		{
			tb_lvertical.Text = sl_lvertical.Value.ToString();
			tb_lvertical.BackColor = Color.White;
		}

		private void sl_lhorizontal_Scroll(object sender, EventArgs e)
		{
			tb_lhorizontal.Text = sl_lhorizontal.Value.ToString();
			tb_lhorizontal.BackColor = Color.White;
		}

		/// <summary>
		/// Invalid text leaves the slider where it was. OK saves the slider value, so rejected
		/// input is never stored.
		/// </summary>
		private void tb_lvertical_TextChanged(object sender, EventArgs e)
		{
			if (CheckForValidInteger(tb_lvertical, out int num))
			{
				sl_lvertical.Value = num;
			}
		}

		private void tb_lhorizontal_TextChanged(object sender, EventArgs e)
		{
			if (CheckForValidInteger(tb_lhorizontal, out int num))
			{
				sl_lhorizontal.Value = num;
			}
		}

		/// <summary>
		/// The guard skips the -1 index that occurs while the list is cleared in PrepareWidthData.
		/// </summary>
		private void cb_language_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cb_language.SelectedIndex >= 0)
			{
				LanguageSupport.Instance().ChangeLanguage(cb_language.Items[cb_language.SelectedIndex].ToString());
			}
		}

		/// <summary>
		/// Language is the only setting applied before OK, so it is the only one Cancel undoes. No
		/// INI values are written.
		/// </summary>
		private void bt_cancel_Click(object sender, EventArgs e)
		{
			if (_originallang != LanguageSupport.Instance().CurrentLanguage)
			{
				LanguageSupport.Instance().ChangeLanguage(_originallang);
			}

			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Copies every control into the INI store and then saves to the file it was last loaded
		/// from. Splitters are saved as fractions (35 becomes 0.35), the autosave interval goes
		/// back to milliseconds (2.5 s becomes 2500), and the variable identifier index is stored
		/// as the enum member name at that position.
		/// </summary>
		private void bt_ok_Click(object sender, EventArgs e)
		{
			INIManager.Instance["Default_Model"] = cb_model.Text;
			INIManager.Instance["Default_Language"] = LanguageSupport.Instance().CurrentLanguage;
			INIManager.Instance["Default_ShowUnitNames"] = (cb_procunitnames.SelectedIndex == 0).ToString();
			INIManager.Instance["Default_ShowPipeNames"] = (cb_pipenames.SelectedIndex == 0).ToString();

			INIManager.Instance["Default_VSplitter"] = SumoConverter.ToString((double)sl_lvertical.Value / 100);
			INIManager.Instance["Default_HSplitter"] = SumoConverter.ToString((double)sl_lhorizontal.Value / 100);
			INIManager.Instance["Default_UnitSystem"] = cb_unitsystem.Text;

			INIManager.Instance["OpenProjectInNewWindow"] = (cb_newproject.SelectedIndex == 0).ToString();

			INIManager.Instance["LogTrace"] = cb_logtrace.Checked.ToString();
			INIManager.Instance["LogDebug"] = cb_logdebug.Checked.ToString();
			INIManager.Instance["LogInfo"] = cb_loginfo.Checked.ToString();
			INIManager.Instance["LogError"] = cb_logerror.Checked.ToString();
			INIManager.Instance["LogFatal"] = cb_logfatal.Checked.ToString();
			INIManager.Instance["ZoomStyle"] = _zoomstyles[cb_zoom.SelectedIndex];

			INIManager.Instance["AutoSave_On"] = (cb_autosave.SelectedIndex == 0).ToString();
			INIManager.Instance["AutoSave_Type"] = _astypes[cb_astype.SelectedIndex];
			INIManager.Instance["AutoSave_Interval"] = ((int)(nud_asinterval.Value * 1000)).ToString();
			INIManager.Instance["AutoSave_Directory"] = tb_asfolder.Text;
			INIManager.Instance["AutoSave_Count"] = ((int)nud_assaves.Value).ToString();

			INIManager.Instance["Default_Advanced_ShowCoreNames"] = (cb_names.SelectedIndex == 1).ToString();
			INIManager.Instance["RecentProjects_Max"] = ((int)nud_recentprojectnum.Value).ToString();
			INIManager.Instance["ModelSetup_Visible"] = (cb_modelsetup.SelectedIndex == 1).ToString();

			INIManager.Instance["VariableIdentifier"] = ((SumoSettings.VarIdentifier_e)cb_variableId.SelectedIndex).ToString();

			INIManager.Instance["CustomDLL_Folder"] = tb_dllfolder.Text;

			// Saving happens only after all keys are assigned, so the file receives the whole set
			// at once.
			INIManager.Instance.SaveINI(INIManager.Instance.LastLoadedFile);

			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Only index 0, "on", enables the autosave detail controls; "off" and the -1 seen during a
		/// rebuild disable them.
		/// </summary>
		private void cb_autosave_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool enabled = cb_autosave.SelectedIndex == 0;
			nud_asinterval.Enabled = enabled;
			nud_assaves.Enabled = enabled;
			tb_asfolder.Enabled = enabled;
			cb_astype.Enabled = enabled;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout. The combo item texts and captions set here are English placeholders;
		/// LanguageSetup and lang_LanguageChanged replace them on the first PrepareWidthData,
		/// except for cb_names, which keeps "GUI" and "Core".
		/// </summary>
		private void InitializeComponent()
		{
			tc = new TabControl();
			tp_general = new TabPage();
			cb_variableId = new ComboBox();
			lb_variableId = new Label();
			nud_recentprojectnum = new NumericUpDown();
			lb_recentprojectnum = new Label();
			cb_newproject = new ComboBox();
			lb_newproject = new Label();
			cb_unitsystem = new ComboBox();
			lb_unitsystem = new Label();
			cb_language = new ComboBox();
			lb_language = new Label();
			tp_layout = new TabPage();
			cb_pipenames = new ComboBox();
			lb_pipenames = new Label();
			cb_procunitnames = new ComboBox();
			lb_procunitnames = new Label();
			cb_zoom = new ComboBox();
			lb_zoom = new Label();
			lb_currenthorizontal = new Label();
			lb_lhorizontalperc = new Label();
			tb_lhorizontal = new TextBox();
			sl_lhorizontal = new TrackBar();
			lb_lhorizontal = new Label();
			lb_currentvertical = new Label();
			lb_lverticalperc = new Label();
			tb_lvertical = new TextBox();
			sl_lvertical = new TrackBar();
			lb_lvertical = new Label();
			tp_processcode = new TabPage();
			cb_model = new ComboBox();
			lb_model = new Label();
			tp_logs = new TabPage();
			cb_logtrace = new CheckBox();
			cb_logdebug = new CheckBox();
			cb_loginfo = new CheckBox();
			cb_logerror = new CheckBox();
			cb_logfatal = new CheckBox();
			tp_autosave = new TabPage();
			lb_astype = new Label();
			cb_astype = new ComboBox();
			lb_asfolder = new Label();
			tb_asfolder = new TextBox();
			lb_assaves = new Label();
			nud_assaves = new NumericUpDown();
			nud_asinterval = new NumericUpDown();
			lb_asinterval = new Label();
			cb_autosave = new ComboBox();
			lb_autosave = new Label();
			tp_advanced = new TabPage();
			lb_modelsetup = new Label();
			cb_modelsetup = new ComboBox();
			cb_names = new ComboBox();
			lb_names = new Label();
			pn_buttons = new Panel();
			bt_cancel = new Button();
			bt_ok = new Button();
			lb_customdll = new Label();
			tb_dllfolder = new TextBox();
			tc.SuspendLayout();
			tp_general.SuspendLayout();
			((ISupportInitialize)nud_recentprojectnum).BeginInit();
			tp_layout.SuspendLayout();
			((ISupportInitialize)sl_lhorizontal).BeginInit();
			((ISupportInitialize)sl_lvertical).BeginInit();
			tp_processcode.SuspendLayout();
			tp_logs.SuspendLayout();
			tp_autosave.SuspendLayout();
			((ISupportInitialize)nud_assaves).BeginInit();
			((ISupportInitialize)nud_asinterval).BeginInit();
			tp_advanced.SuspendLayout();
			pn_buttons.SuspendLayout();
			SuspendLayout();
			//
			// tc
			//
			tc.Controls.Add(tp_general);
			tc.Controls.Add(tp_layout);
			tc.Controls.Add(tp_processcode);
			tc.Controls.Add(tp_logs);
			tc.Controls.Add(tp_autosave);
			tc.Controls.Add(tp_advanced);
			tc.Dock = DockStyle.Fill;
			tc.Location = new Point(0, 0);
			tc.Margin = new Padding(4);
			tc.Name = "tc";
			tc.SelectedIndex = 0;
			tc.Size = new Size(599, 281);
			tc.TabIndex = 0;
			//
			// tp_general
			//
			tp_general.Controls.Add(cb_variableId);
			tp_general.Controls.Add(lb_variableId);
			tp_general.Controls.Add(nud_recentprojectnum);
			tp_general.Controls.Add(lb_recentprojectnum);
			tp_general.Controls.Add(cb_newproject);
			tp_general.Controls.Add(lb_newproject);
			tp_general.Controls.Add(cb_unitsystem);
			tp_general.Controls.Add(lb_unitsystem);
			tp_general.Controls.Add(cb_language);
			tp_general.Controls.Add(lb_language);
			tp_general.Location = new Point(4, 25);
			tp_general.Margin = new Padding(4);
			tp_general.Name = "tp_general";
			tp_general.Size = new Size(591, 252);
			tp_general.TabIndex = 0;
			tp_general.Text = "general";
			tp_general.UseVisualStyleBackColor = true;
			//
			// cb_variableId
			//
			cb_variableId.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_variableId.FormattingEnabled = true;
			cb_variableId.Location = new Point(166, 71);
			cb_variableId.Margin = new Padding(4);
			cb_variableId.Name = "cb_variableId";
			cb_variableId.Size = new Size(345, 24);
			cb_variableId.TabIndex = 25;
			//
			// lb_variableId
			//
			lb_variableId.AutoSize = true;
			lb_variableId.Location = new Point(13, 74);
			lb_variableId.Margin = new Padding(4, 0, 4, 0);
			lb_variableId.Name = "lb_variableId";
			lb_variableId.Size = new Size(145, 17);
			lb_variableId.TabIndex = 24;
			lb_variableId.Text = "variable identification:";
			//
			// nud_recentprojectnum
			//
			nud_recentprojectnum.Location = new Point(167, 134);
			nud_recentprojectnum.Name = "nud_recentprojectnum";
			nud_recentprojectnum.Size = new Size(345, 22);
			nud_recentprojectnum.TabIndex = 23;
			//
			// lb_recentprojectnum
			//
			lb_recentprojectnum.AutoSize = true;
			lb_recentprojectnum.Location = new Point(13, 136);
			lb_recentprojectnum.Margin = new Padding(4, 0, 4, 0);
			lb_recentprojectnum.Name = "lb_recentprojectnum";
			lb_recentprojectnum.Size = new Size(106, 17);
			lb_recentprojectnum.TabIndex = 22;
			lb_recentprojectnum.Text = "recent projects:";
			//
			// cb_newproject
			//
			cb_newproject.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_newproject.FormattingEnabled = true;
			cb_newproject.Items.AddRange(new object[] { "opens in new window", "uses the old window" });
			cb_newproject.Location = new Point(167, 103);
			cb_newproject.Margin = new Padding(4);
			cb_newproject.Name = "cb_newproject";
			cb_newproject.Size = new Size(345, 24);
			cb_newproject.TabIndex = 21;
			//
			// lb_newproject
			//
			lb_newproject.AutoSize = true;
			lb_newproject.Location = new Point(13, 106);
			lb_newproject.Margin = new Padding(4, 0, 4, 0);
			lb_newproject.Name = "lb_newproject";
			lb_newproject.Size = new Size(84, 17);
			lb_newproject.TabIndex = 20;
			lb_newproject.Text = "new project:";
			//
			// cb_unitsystem
			//
			cb_unitsystem.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_unitsystem.FormattingEnabled = true;
			cb_unitsystem.Location = new Point(167, 39);
			cb_unitsystem.Margin = new Padding(4);
			cb_unitsystem.Name = "cb_unitsystem";
			cb_unitsystem.Size = new Size(345, 24);
			cb_unitsystem.TabIndex = 19;
			//
			// lb_unitsystem
			//
			lb_unitsystem.AutoSize = true;
			lb_unitsystem.Location = new Point(13, 43);
			lb_unitsystem.Margin = new Padding(4, 0, 4, 0);
			lb_unitsystem.Name = "lb_unitsystem";
			lb_unitsystem.Size = new Size(126, 17);
			lb_unitsystem.TabIndex = 18;
			lb_unitsystem.Text = "default unitsystem:";
			//
			// cb_language
			//
			cb_language.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_language.FormattingEnabled = true;
			cb_language.Location = new Point(167, 6);
			cb_language.Margin = new Padding(4);
			cb_language.Name = "cb_language";
			cb_language.Size = new Size(345, 24);
			cb_language.TabIndex = 17;
			cb_language.SelectedIndexChanged += cb_language_SelectedIndexChanged;
			//
			// lb_language
			//
			lb_language.AutoSize = true;
			lb_language.Location = new Point(13, 10);
			lb_language.Margin = new Padding(4, 0, 4, 0);
			lb_language.Name = "lb_language";
			lb_language.Size = new Size(71, 17);
			lb_language.TabIndex = 16;
			lb_language.Text = "language:";
			//
			// tp_layout
			//
			tp_layout.Controls.Add(cb_pipenames);
			tp_layout.Controls.Add(lb_pipenames);
			tp_layout.Controls.Add(cb_procunitnames);
			tp_layout.Controls.Add(lb_procunitnames);
			tp_layout.Controls.Add(cb_zoom);
			tp_layout.Controls.Add(lb_zoom);
			tp_layout.Controls.Add(lb_currenthorizontal);
			tp_layout.Controls.Add(lb_lhorizontalperc);
			tp_layout.Controls.Add(tb_lhorizontal);
			tp_layout.Controls.Add(sl_lhorizontal);
			tp_layout.Controls.Add(lb_lhorizontal);
			tp_layout.Controls.Add(lb_currentvertical);
			tp_layout.Controls.Add(lb_lverticalperc);
			tp_layout.Controls.Add(tb_lvertical);
			tp_layout.Controls.Add(sl_lvertical);
			tp_layout.Controls.Add(lb_lvertical);
			tp_layout.Location = new Point(4, 25);
			tp_layout.Margin = new Padding(4);
			tp_layout.Name = "tp_layout";
			tp_layout.Size = new Size(591, 252);
			tp_layout.TabIndex = 1;
			tp_layout.Text = "layout";
			tp_layout.UseVisualStyleBackColor = true;
			//
			// cb_pipenames
			//
			cb_pipenames.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_pipenames.FormattingEnabled = true;
			cb_pipenames.Items.AddRange(new object[] { "show pipe names by default", "hide pipe names by default" });
			cb_pipenames.Location = new Point(139, 197);
			cb_pipenames.Margin = new Padding(4);
			cb_pipenames.Name = "cb_pipenames";
			cb_pipenames.Size = new Size(345, 24);
			cb_pipenames.TabIndex = 15;
			//
			// lb_pipenames
			//
			lb_pipenames.AutoSize = true;
			lb_pipenames.Location = new Point(13, 201);
			lb_pipenames.Margin = new Padding(4, 0, 4, 0);
			lb_pipenames.Name = "lb_pipenames";
			lb_pipenames.Size = new Size(46, 17);
			lb_pipenames.TabIndex = 14;
			lb_pipenames.Text = "pipes:";
			//
			// cb_procunitnames
			//
			cb_procunitnames.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_procunitnames.FormattingEnabled = true;
			cb_procunitnames.Items.AddRange(new object[] { "show process unit names by default", "hide process unit names by default" });
			cb_procunitnames.Location = new Point(139, 164);
			cb_procunitnames.Margin = new Padding(4);
			cb_procunitnames.Name = "cb_procunitnames";
			cb_procunitnames.Size = new Size(345, 24);
			cb_procunitnames.TabIndex = 13;
			//
			// lb_procunitnames
			//
			lb_procunitnames.AutoSize = true;
			lb_procunitnames.Location = new Point(13, 167);
			lb_procunitnames.Margin = new Padding(4, 0, 4, 0);
			lb_procunitnames.Name = "lb_procunitnames";
			lb_procunitnames.Size = new Size(96, 17);
			lb_procunitnames.TabIndex = 12;
			lb_procunitnames.Text = "process units:";
			//
			// cb_zoom
			//
			cb_zoom.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_zoom.FormattingEnabled = true;
			cb_zoom.Items.AddRange(new object[] { "Zoom to the top-left corner", "Zoom to mouse" });
			cb_zoom.Location = new Point(139, 130);
			cb_zoom.Margin = new Padding(4);
			cb_zoom.Name = "cb_zoom";
			cb_zoom.Size = new Size(345, 24);
			cb_zoom.TabIndex = 11;
			//
			// lb_zoom
			//
			lb_zoom.AutoSize = true;
			lb_zoom.Location = new Point(13, 134);
			lb_zoom.Margin = new Padding(4, 0, 4, 0);
			lb_zoom.Name = "lb_zoom";
			lb_zoom.Size = new Size(46, 17);
			lb_zoom.TabIndex = 10;
			lb_zoom.Text = "zoom:";
			//
			// lb_currenthorizontal
			//
			lb_currenthorizontal.AutoSize = true;
			lb_currenthorizontal.Location = new Point(537, 97);
			lb_currenthorizontal.Margin = new Padding(4, 0, 4, 0);
			lb_currenthorizontal.Name = "lb_currenthorizontal";
			lb_currenthorizontal.Size = new Size(40, 17);
			lb_currenthorizontal.TabIndex = 9;
			lb_currenthorizontal.Text = "20 %";
			//
			// lb_lhorizontalperc
			//
			lb_lhorizontalperc.AutoSize = true;
			lb_lhorizontalperc.Location = new Point(559, 73);
			lb_lhorizontalperc.Margin = new Padding(4, 0, 4, 0);
			lb_lhorizontalperc.Name = "lb_lhorizontalperc";
			lb_lhorizontalperc.Size = new Size(20, 17);
			lb_lhorizontalperc.TabIndex = 8;
			lb_lhorizontalperc.Text = "%";
			//
			// tb_lhorizontal
			//
			tb_lhorizontal.Location = new Point(493, 69);
			tb_lhorizontal.Margin = new Padding(4);
			tb_lhorizontal.Name = "tb_lhorizontal";
			tb_lhorizontal.Size = new Size(56, 22);
			tb_lhorizontal.TabIndex = 7;
			tb_lhorizontal.TextChanged += tb_lhorizontal_TextChanged;
			//
			// sl_lhorizontal
			//
			sl_lhorizontal.BackColor = Color.White;
			sl_lhorizontal.LargeChange = 10;
			sl_lhorizontal.Location = new Point(139, 68);
			sl_lhorizontal.Margin = new Padding(4);
			sl_lhorizontal.Maximum = 100;
			sl_lhorizontal.Name = "sl_lhorizontal";
			sl_lhorizontal.Size = new Size(347, 56);
			sl_lhorizontal.TabIndex = 6;
			sl_lhorizontal.TickFrequency = 10;
			sl_lhorizontal.Scroll += sl_lhorizontal_Scroll;
			//
			// lb_lhorizontal
			//
			lb_lhorizontal.AutoSize = true;
			lb_lhorizontal.Location = new Point(13, 73);
			lb_lhorizontal.Margin = new Padding(4, 0, 4, 0);
			lb_lhorizontal.Name = "lb_lhorizontal";
			lb_lhorizontal.Size = new Size(120, 17);
			lb_lhorizontal.TabIndex = 5;
			lb_lhorizontal.Text = "horizontal splitter:";
			//
			// lb_currentvertical
			//
			lb_currentvertical.AutoSize = true;
			lb_currentvertical.Location = new Point(537, 34);
			lb_currentvertical.Margin = new Padding(4, 0, 4, 0);
			lb_currentvertical.Name = "lb_currentvertical";
			lb_currentvertical.Size = new Size(40, 17);
			lb_currentvertical.TabIndex = 4;
			lb_currentvertical.Text = "20 %";
			//
			// lb_lverticalperc
			//
			lb_lverticalperc.AutoSize = true;
			lb_lverticalperc.Location = new Point(559, 10);
			lb_lverticalperc.Margin = new Padding(4, 0, 4, 0);
			lb_lverticalperc.Name = "lb_lverticalperc";
			lb_lverticalperc.Size = new Size(20, 17);
			lb_lverticalperc.TabIndex = 3;
			lb_lverticalperc.Text = "%";
			//
			// tb_lvertical
			//
			tb_lvertical.Location = new Point(493, 6);
			tb_lvertical.Margin = new Padding(4);
			tb_lvertical.Name = "tb_lvertical";
			tb_lvertical.Size = new Size(56, 22);
			tb_lvertical.TabIndex = 2;
			tb_lvertical.TextChanged += tb_lvertical_TextChanged;
			//
			// sl_lvertical
			//
			sl_lvertical.BackColor = Color.White;
			sl_lvertical.LargeChange = 10;
			sl_lvertical.Location = new Point(139, 5);
			sl_lvertical.Margin = new Padding(4);
			sl_lvertical.Maximum = 100;
			sl_lvertical.Name = "sl_lvertical";
			sl_lvertical.Size = new Size(347, 56);
			sl_lvertical.TabIndex = 1;
			sl_lvertical.TickFrequency = 10;
			sl_lvertical.Scroll += sl_lvertical_Scroll;
			//
			// lb_lvertical
			//
			lb_lvertical.AutoSize = true;
			lb_lvertical.Location = new Point(13, 10);
			lb_lvertical.Margin = new Padding(4, 0, 4, 0);
			lb_lvertical.Name = "lb_lvertical";
			lb_lvertical.Size = new Size(103, 17);
			lb_lvertical.TabIndex = 0;
			lb_lvertical.Text = "vertical splitter:";
			//
			// tp_processcode
			//
			tp_processcode.Controls.Add(cb_model);
			tp_processcode.Controls.Add(lb_model);
			tp_processcode.Location = new Point(4, 25);
			tp_processcode.Margin = new Padding(4);
			tp_processcode.Name = "tp_processcode";
			tp_processcode.Size = new Size(591, 252);
			tp_processcode.TabIndex = 2;
			tp_processcode.Text = "process code";
			tp_processcode.UseVisualStyleBackColor = true;
			//
			// cb_model
			//
			cb_model.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_model.FormattingEnabled = true;
			cb_model.Location = new Point(231, 6);
			cb_model.Margin = new Padding(4);
			cb_model.Name = "cb_model";
			cb_model.Size = new Size(345, 24);
			cb_model.TabIndex = 19;
			//
			// lb_model
			//
			lb_model.AutoSize = true;
			lb_model.Location = new Point(13, 10);
			lb_model.Margin = new Padding(4, 0, 4, 0);
			lb_model.Name = "lb_model";
			lb_model.Size = new Size(97, 17);
			lb_model.TabIndex = 18;
			lb_model.Text = "default model:";
			//
			// tp_logs
			//
			tp_logs.Controls.Add(cb_logtrace);
			tp_logs.Controls.Add(cb_logdebug);
			tp_logs.Controls.Add(cb_loginfo);
			tp_logs.Controls.Add(cb_logerror);
			tp_logs.Controls.Add(cb_logfatal);
			tp_logs.Location = new Point(4, 25);
			tp_logs.Margin = new Padding(4);
			tp_logs.Name = "tp_logs";
			tp_logs.Size = new Size(591, 252);
			tp_logs.TabIndex = 3;
			tp_logs.Text = "logs";
			tp_logs.UseVisualStyleBackColor = true;
			//
			// cb_logtrace
			//
			cb_logtrace.AutoSize = true;
			cb_logtrace.Location = new Point(13, 123);
			cb_logtrace.Margin = new Padding(4);
			cb_logtrace.Name = "cb_logtrace";
			cb_logtrace.Size = new Size(85, 21);
			cb_logtrace.TabIndex = 4;
			cb_logtrace.Text = "log trace";
			cb_logtrace.UseVisualStyleBackColor = true;
			//
			// cb_logdebug
			//
			cb_logdebug.AutoSize = true;
			cb_logdebug.Location = new Point(13, 95);
			cb_logdebug.Margin = new Padding(4);
			cb_logdebug.Name = "cb_logdebug";
			cb_logdebug.Size = new Size(93, 21);
			cb_logdebug.TabIndex = 3;
			cb_logdebug.Text = "log debug";
			cb_logdebug.UseVisualStyleBackColor = true;
			//
			// cb_loginfo
			//
			cb_loginfo.AutoSize = true;
			cb_loginfo.Location = new Point(13, 66);
			cb_loginfo.Margin = new Padding(4);
			cb_loginfo.Name = "cb_loginfo";
			cb_loginfo.Size = new Size(76, 21);
			cb_loginfo.TabIndex = 2;
			cb_loginfo.Text = "log info";
			cb_loginfo.UseVisualStyleBackColor = true;
			//
			// cb_logerror
			//
			cb_logerror.AutoSize = true;
			cb_logerror.Location = new Point(13, 38);
			cb_logerror.Margin = new Padding(4);
			cb_logerror.Name = "cb_logerror";
			cb_logerror.Size = new Size(84, 21);
			cb_logerror.TabIndex = 1;
			cb_logerror.Text = "log error";
			cb_logerror.UseVisualStyleBackColor = true;
			//
			// cb_logfatal
			//
			cb_logfatal.AutoSize = true;
			cb_logfatal.Location = new Point(13, 10);
			cb_logfatal.Margin = new Padding(4);
			cb_logfatal.Name = "cb_logfatal";
			cb_logfatal.Size = new Size(80, 21);
			cb_logfatal.TabIndex = 0;
			cb_logfatal.Text = "log fatal";
			cb_logfatal.UseVisualStyleBackColor = true;
			//
			// tp_autosave
			//
			tp_autosave.Controls.Add(lb_astype);
			tp_autosave.Controls.Add(cb_astype);
			tp_autosave.Controls.Add(lb_asfolder);
			tp_autosave.Controls.Add(tb_asfolder);
			tp_autosave.Controls.Add(lb_assaves);
			tp_autosave.Controls.Add(nud_assaves);
			tp_autosave.Controls.Add(nud_asinterval);
			tp_autosave.Controls.Add(lb_asinterval);
			tp_autosave.Controls.Add(cb_autosave);
			tp_autosave.Controls.Add(lb_autosave);
			tp_autosave.Location = new Point(4, 25);
			tp_autosave.Name = "tp_autosave";
			tp_autosave.Size = new Size(591, 252);
			tp_autosave.TabIndex = 4;
			tp_autosave.Text = "autosave";
			tp_autosave.UseVisualStyleBackColor = true;
			//
			// lb_astype
			//
			lb_astype.AutoSize = true;
			lb_astype.Location = new Point(9, 124);
			lb_astype.Margin = new Padding(4, 0, 4, 0);
			lb_astype.Name = "lb_astype";
			lb_astype.Size = new Size(35, 17);
			lb_astype.TabIndex = 27;
			lb_astype.Text = "type";
			//
			// cb_astype
			//
			cb_astype.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_astype.FormattingEnabled = true;
			cb_astype.Items.AddRange(new object[] { "normal", "email", "debug" });
			cb_astype.Location = new Point(242, 121);
			cb_astype.Margin = new Padding(4);
			cb_astype.Name = "cb_astype";
			cb_astype.Size = new Size(345, 24);
			cb_astype.TabIndex = 26;
			//
			// lb_asfolder
			//
			lb_asfolder.AutoSize = true;
			lb_asfolder.Location = new Point(9, 95);
			lb_asfolder.Margin = new Padding(4, 0, 4, 0);
			lb_asfolder.Name = "lb_asfolder";
			lb_asfolder.Size = new Size(44, 17);
			lb_asfolder.TabIndex = 25;
			lb_asfolder.Text = "folder";
			//
			// tb_asfolder
			//
			tb_asfolder.Location = new Point(242, 92);
			tb_asfolder.Name = "tb_asfolder";
			tb_asfolder.Size = new Size(345, 22);
			tb_asfolder.TabIndex = 24;
			//
			// lb_assaves
			//
			lb_assaves.AutoSize = true;
			lb_assaves.Location = new Point(9, 66);
			lb_assaves.Margin = new Padding(4, 0, 4, 0);
			lb_assaves.Name = "lb_assaves";
			lb_assaves.Size = new Size(45, 17);
			lb_assaves.TabIndex = 23;
			lb_assaves.Text = "saves";
			//
			// nud_assaves
			//
			nud_assaves.Location = new Point(242, 64);
			nud_assaves.Name = "nud_assaves";
			nud_assaves.Size = new Size(345, 22);
			nud_assaves.TabIndex = 22;
			//
			// nud_asinterval
			//
			nud_asinterval.Location = new Point(242, 36);
			nud_asinterval.Name = "nud_asinterval";
			nud_asinterval.Size = new Size(345, 22);
			nud_asinterval.TabIndex = 21;
			//
			// lb_asinterval
			//
			lb_asinterval.AutoSize = true;
			lb_asinterval.Location = new Point(9, 38);
			lb_asinterval.Margin = new Padding(4, 0, 4, 0);
			lb_asinterval.Name = "lb_asinterval";
			lb_asinterval.Size = new Size(54, 17);
			lb_asinterval.TabIndex = 20;
			lb_asinterval.Text = "interval";
			//
			// cb_autosave
			//
			cb_autosave.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_autosave.FormattingEnabled = true;
			cb_autosave.Items.AddRange(new object[] { "on", "off" });
			cb_autosave.Location = new Point(242, 6);
			cb_autosave.Margin = new Padding(4);
			cb_autosave.Name = "cb_autosave";
			cb_autosave.Size = new Size(345, 24);
			cb_autosave.TabIndex = 19;
			cb_autosave.SelectedIndexChanged += cb_autosave_SelectedIndexChanged;
			//
			// lb_autosave
			//
			lb_autosave.AutoSize = true;
			lb_autosave.Location = new Point(9, 9);
			lb_autosave.Margin = new Padding(4, 0, 4, 0);
			lb_autosave.Name = "lb_autosave";
			lb_autosave.Size = new Size(66, 17);
			lb_autosave.TabIndex = 18;
			lb_autosave.Text = "autosave";
			//
			// tp_advanced
			//
			tp_advanced.Controls.Add(lb_customdll);
			tp_advanced.Controls.Add(tb_dllfolder);
			tp_advanced.Controls.Add(lb_modelsetup);
			tp_advanced.Controls.Add(cb_modelsetup);
			tp_advanced.Controls.Add(cb_names);
			tp_advanced.Controls.Add(lb_names);
			tp_advanced.Location = new Point(4, 25);
			tp_advanced.Name = "tp_advanced";
			tp_advanced.Size = new Size(591, 252);
			tp_advanced.TabIndex = 5;
			tp_advanced.Text = "advanced";
			tp_advanced.UseVisualStyleBackColor = true;
			//
			// lb_modelsetup
			//
			lb_modelsetup.AutoSize = true;
			lb_modelsetup.Location = new Point(11, 71);
			lb_modelsetup.Margin = new Padding(4, 0, 4, 0);
			lb_modelsetup.Name = "lb_modelsetup";
			lb_modelsetup.Size = new Size(85, 17);
			lb_modelsetup.TabIndex = 21;
			lb_modelsetup.Text = "modelsetup:";
			//
			// cb_modelsetup
			//
			cb_modelsetup.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_modelsetup.FormattingEnabled = true;
			cb_modelsetup.Items.AddRange(new object[] { "GUI", "Core" });
			cb_modelsetup.Location = new Point(165, 68);
			cb_modelsetup.Margin = new Padding(4);
			cb_modelsetup.Name = "cb_modelsetup";
			cb_modelsetup.Size = new Size(345, 24);
			cb_modelsetup.TabIndex = 20;
			//
			// cb_names
			//
			cb_names.DropDownStyle = ComboBoxStyle.DropDownList;
			cb_names.FormattingEnabled = true;
			cb_names.Items.AddRange(new object[] { "GUI", "Core" });
			cb_names.Location = new Point(165, 4);
			cb_names.Margin = new Padding(4);
			cb_names.Name = "cb_names";
			cb_names.Size = new Size(345, 24);
			cb_names.TabIndex = 19;
			//
			// lb_names
			//
			lb_names.AutoSize = true;
			lb_names.Location = new Point(11, 8);
			lb_names.Margin = new Padding(4, 0, 4, 0);
			lb_names.Name = "lb_names";
			lb_names.Size = new Size(54, 17);
			lb_names.TabIndex = 18;
			lb_names.Text = "names:";
			//
			// pn_buttons
			//
			pn_buttons.Controls.Add(bt_cancel);
			pn_buttons.Controls.Add(bt_ok);
			pn_buttons.Dock = DockStyle.Bottom;
			pn_buttons.Location = new Point(0, 281);
			pn_buttons.Margin = new Padding(4);
			pn_buttons.Name = "pn_buttons";
			pn_buttons.Size = new Size(599, 43);
			pn_buttons.TabIndex = 1;
			//
			// bt_cancel
			//
			bt_cancel.Location = new Point(493, 0);
			bt_cancel.Margin = new Padding(4);
			bt_cancel.Name = "bt_cancel";
			bt_cancel.Size = new Size(100, 39);
			bt_cancel.TabIndex = 1;
			bt_cancel.Text = "cancel";
			bt_cancel.UseVisualStyleBackColor = true;
			bt_cancel.Click += bt_cancel_Click;
			//
			// bt_ok
			//
			bt_ok.Location = new Point(385, 0);
			bt_ok.Margin = new Padding(4);
			bt_ok.Name = "bt_ok";
			bt_ok.Size = new Size(100, 39);
			bt_ok.TabIndex = 0;
			bt_ok.Text = "ok";
			bt_ok.UseVisualStyleBackColor = true;
			bt_ok.Click += bt_ok_Click;
			//
			// lb_customdll
			//
			lb_customdll.AutoSize = true;
			lb_customdll.Location = new Point(11, 39);
			lb_customdll.Margin = new Padding(4, 0, 4, 0);
			lb_customdll.Name = "lb_customdll";
			lb_customdll.Size = new Size(108, 17);
			lb_customdll.TabIndex = 27;
			lb_customdll.Text = "cutom dll folder:";
			//
			// tb_dllfolder
			//
			tb_dllfolder.Location = new Point(165, 36);
			tb_dllfolder.Name = "tb_dllfolder";
			tb_dllfolder.Size = new Size(345, 22);
			tb_dllfolder.TabIndex = 26;
			//
			// SettingsForm
			//
			AutoScaleDimensions = new SizeF(8F, 16F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(599, 324);
			Controls.Add(tc);
			Controls.Add(pn_buttons);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			Margin = new Padding(4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SettingsForm";
			Text = "SettingsForm";
			tc.ResumeLayout(false);
			tp_general.ResumeLayout(false);
			tp_general.PerformLayout();
			((ISupportInitialize)nud_recentprojectnum).EndInit();
			tp_layout.ResumeLayout(false);
			tp_layout.PerformLayout();
			((ISupportInitialize)sl_lhorizontal).EndInit();
			((ISupportInitialize)sl_lvertical).EndInit();
			tp_processcode.ResumeLayout(false);
			tp_processcode.PerformLayout();
			tp_logs.ResumeLayout(false);
			tp_logs.PerformLayout();
			tp_autosave.ResumeLayout(false);
			tp_autosave.PerformLayout();
			((ISupportInitialize)nud_assaves).EndInit();
			((ISupportInitialize)nud_asinterval).EndInit();
			tp_advanced.ResumeLayout(false);
			tp_advanced.PerformLayout();
			pn_buttons.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Language in effect when PrepareWidthData last ran, restored by Cancel.
		/// </summary>
		private string _originallang = "";
	}
}
