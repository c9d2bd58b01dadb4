/*
 * Establishes where the application is installed and built, then loads the ini settings and
 * derives runtime folders from them. Either LoadFromRegistry or LoadFromCommonSense must run
 * first. Each one sets the installation and build paths and then calls LoadINI. LoadINI registers
 * defaults through IniDefaults, loads the ini file, and reads the working directory, the chart and
 * log settings and the list of process code folders. The remaining getters build file and folder
 * paths from the process code path or read single ini values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Sumo.Engine;
using System.Globalization;
using Sumo.Support.Conversion;
using System.Windows.Forms;
using Sumo.Support.Logging;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Initialization
{
	class MixedSettingsMgr
	{
		/// <summary>
		/// Returns the prefix for Sumo settings registry keys (registry access alternative).
		/// </summary>
		public String RegistryPrefix { get; private set; }
		/// <summary>
		/// Stays the current-user prefix even when LoadFromRegistry falls back to the machine-wide
		/// key, because that fallback only replaces RegistryPrefix. Both prefixes are empty after
		/// LoadFromCommonSense.
		/// </summary>
		public String RegistryPrefixHKCU { get; private set; }

		/// <summary>
		/// Set by either Load method. The build path is the base of the process code path, so it
		/// must be set before LoadINI runs.
		/// </summary>
		private String _installationPath;
		private String _buildPath;
		private String _processCodePath;

		/// <summary>
		/// Returns the installation path of Sumo.
		/// </summary>
		public String InstallPath { get { return _installationPath; } }
		/// <summary>
		/// Read from the WorkingDirectory ini value in LoadINI. Until then it is null, and the
		/// derived folder properties below throw because Path.Combine rejects null.
		/// </summary>
		public String WorkingDirectory { get; private set; }
		/// <summary>
		/// The first entry is always the build's Process code folder; LoadINI appends the
		/// ini-configured folders after it.
		/// </summary>
		public List<string> ProcessCodes { get; private set; }
        

		public String LogDirectory { get { return Path.Combine(WorkingDirectory, "Logs"); } }
		public String TempDirectory { get { return Path.Combine(WorkingDirectory, ".tmp"); } }
		public String CacheDirectory { get { return Path.Combine(WorkingDirectory, ".cache"); } }
		/// <summary>
		/// Unlike the other folders, this one is under the installation path, not the working
		/// directory.
		/// </summary>
		public String InstallCacheDirectory { get { return Path.Combine(_installationPath, ".installed-cache"); } }


		/// <summary>
		/// Reads the installation path from the current-user key first. If that is empty or
		/// missing, it reads the machine-wide key with the same subpath, and it throws if both
		/// fail. The build path is then read from whichever hive supplied the installation path,
		/// and it throws if that is absent, before LoadINI uses it.
		/// </summary>
		public void LoadFromRegistry()
		{
			RegistryPrefixHKCU = RegistryPrefix = string.Format(@"HKEY_CURRENT_USER\SOFTWARE\Zenlania\{0}\", "Sumo21");
			_installationPath = (String)Registry.GetValue(RegistryPrefix + "PATHS", "INST", null);

			if (string.IsNullOrEmpty(_installationPath))
			{
				RegistryPrefix = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Zenlania\{0}\", "Sumo21");
				_installationPath = (String)Registry.GetValue(RegistryPrefix + "PATHS", "INST", null);
				if (string.IsNullOrEmpty(_installationPath))
				{
					throw new Exception("Unable to load installation directory from registry.");
				}
			}

			_buildPath = (String)Registry.GetValue(RegistryPrefix + "Core", "buildPath", null);
			if (string.IsNullOrEmpty(_buildPath))
			{
				throw new Exception("Unable to load build directory from registry.");
			}

			LoadINI();
		}


		public MixedSettingsMgr()
		{
		}


		public void LoadFromCommonSense()
		{
			// Uses the executable's folder as both the installation path and the build path, so
			// the process code folder resolves next to the executable.
			_buildPath = _installationPath = Path.GetDirectoryName(Application.ExecutablePath);

			LoadINI();

			// The registry prefixes are cleared only after LoadINI has run.
			RegistryPrefixHKCU = RegistryPrefix = "";
		}

		private void LoadINI()
		{			
			// Order matters here: defaults are registered before the ini file is loaded, and
			// WorkingDirectory and the other values are read only after it. A command-line
			// IniOverride path replaces the per-user ini in the application-data folder.
			_processCodePath = Path.Combine(_buildPath, "Process code");			
			ProcessCodes = new List<string>();
			ProcessCodes.Add(_processCodePath);

			IniDefaults();

			if (string.IsNullOrEmpty(GlobalSumo.CommandLineArguments.IniOverride))
			{
			    INIManager.Instance.LoadINI(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21", "sumo.ini"));
			}
			else
			{
			    INIManager.Instance.LoadINI(GlobalSumo.CommandLineArguments.IniOverride);				 
			}

			WorkingDirectory = INIManager.Instance["WorkingDirectory"];

			// If either conversion throws, the exception is discarded and any assignment not yet
			// made keeps its earlier value. A non-numeric ChartRefreshTimeMs therefore also skips
			// the Sankey width.
			try
			{
				RunTimeVariablesPool.RefreshTime = Convert.ToInt32(INIManager.Instance["ChartRefreshTimeMs"]);
				SumoSettings.GUISettings.SankeyPipeMaxWidth = (float)SumoConverter.ToDouble(INIManager.Instance["Sankey_MaxPipeWidth"], 20d);
			}
			catch (Exception) { }

			int i;
			try
			{
				// Flags start empty and each enabled level is OR-ed in; for example, if only
				// LogError and LogFatal are true, the result is ERROR | FATAL. Any exception while
				// reading falls back to LogLevel.AUTO.
				LogLevel flags = (LogLevel)0;

				if (INIManager.Instance.GetBoolean("LogTrace")) flags |= LogLevel.TRACE;
				if (INIManager.Instance.GetBoolean("LogDebug")) flags |= LogLevel.DEBUG;
				if (INIManager.Instance.GetBoolean("LogInfo")) flags |= LogLevel.INFO;
				if (INIManager.Instance.GetBoolean("LogError")) flags |= LogLevel.ERROR;
				if (INIManager.Instance.GetBoolean("LogFatal")) flags |= LogLevel.FATAL;

				SumoLogger.SetLogFlags(flags);
			}
			catch (Exception)
			{
				SumoLogger.SetLogFlags(LogLevel.AUTO);
			}
			
			// Reads ProcessCode1, ProcessCode2 and so on in order and stops at the first missing
			// number. With ProcessCode1 and ProcessCode3 but no ProcessCode2, only the first is
			// read. Paths already in the list are not added again.
			for (i = 1; INIManager.Instance.ContainsKey("ProcessCode" + i); i++)
			{
				String processCode = INIManager.Instance["ProcessCode" + i];
				if (!ProcessCodes.Contains(processCode))
					ProcessCodes.Add(processCode);
			}
		}

		///<summary>
		///This  the defaults before loading any ini files
		///</summary>
		public void IniDefaults()
		{
			// Creates the per-user application-data folder that holds the default ini file and the
			// recent projects file.
			SumoFileHandler.CreateLocalDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21"), false);

			INIManager.Instance.AddCommentedValue("Default_Model", "Sumo1", "Model selected by default (default: Sumo1)");
			INIManager.Instance.AddCommentedValue("Default_Language", "Automatic", "Startup language");
			INIManager.Instance.AddCommentedValue("Default_ShowUnitNames", "true", "Indicates if the name of process units shown by default or not");
			INIManager.Instance.AddCommentedValue("Default_ShowPipeNames", "false", "Indicates if the name of pipes shown by default or not");
			INIManager.Instance.AddCommentedValue("Default_ShowConnectorCircles", "false", "Indicates if the sensitive circle for process unit connectors are shown by default or not");
			INIManager.Instance.AddCommentedValue("Default_VSplitter", "0.5", "Vertical layout design for the panels (default: 0.5)");
			INIManager.Instance.AddCommentedValue("Default_HSplitter", "0.2", "Horizontal layout design for the panels (default: 0.2)");
			INIManager.Instance.AddCommentedValue("Default_PipeDragPointRadius", "0.8", "Size of the draggable point on pipes (default 0.8)");
			INIManager.Instance.AddCommentedValue("Default_UnitSystem", "SI", "Default unit system");
			INIManager.Instance.AddCommentedValue("Default_Advanced_ShowCoreNames", "false", "false");
			INIManager.Instance.AddCommentedValue("OpenProjectInNewWindow", "true", "New projects open in a new window, or keep the old one");
			INIManager.Instance.AddCommentedValue("ChartRefreshTimeMs", "200", "Minimum delay between chart refreshes during simulation in ms.");
			
			// These five switches feed the log flag set that LoadINI builds.
			INIManager.Instance.AddCommentedValue("LogTrace", "true", "Log Trace-Level information (requires Debug build)");
			INIManager.Instance.AddCommentedValue("LogDebug", "true", "Log Debug-Level information");
			INIManager.Instance.AddCommentedValue("LogInfo", "true", "Log Info-Level information");
			INIManager.Instance.AddCommentedValue("LogError", "true", "Log Error-Level information");
			INIManager.Instance.AddCommentedValue("LogFatal", "true", "Log Fatal-Level information");

			INIManager.Instance.AddCommentedValue("ZoomStyle", "Mouse", "Determinates what kind of zoom is used by default. Possible values: TopLeft, Mouse");
			INIManager.Instance.AddCommentedValue("ScaleText", "True", "If true, the texts on the drawingboard scales with zooming. Otherwise the texts always remain the same size");
			
			INIManager.Instance.AddCommentedValue("SnapDistance", "10", "The distance where moving units are snapped to each other");
			
			INIManager.Instance.AddCommentedValue("DrawingBoardMoveSpeed", "30", "How fast the drawing board should move, when the cursor is out of bounds");
			INIManager.Instance.AddCommentedValue("DrawingBoardMoveMargin", "20", "How big should be the margin where the drawingboard starts to move");
			
			INIManager.Instance.AddCommentedValue("VariableIdentifier", "Name", "Should be either 'Name' or 'Symbol'");
			
			// The defaults register only the first two numbers of the ProcessCode sequence that
			// LoadINI scans.
			INIManager.Instance.AddCommentedValue("ProcessCode1", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21", "Custom Process Code"), "The directory of the custom process code");
			INIManager.Instance.AddCommentedValue("ProcessCode2", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21", "My Process Code"), "The directory of the custom process code");

			INIManager.Instance.AddCommentedValue("Report_ChartWidth", "1500", "Width of exported charts");
			INIManager.Instance.AddCommentedValue("Report_ChartHeight", "1000", "Height of exported charts");
			INIManager.Instance.AddCommentedValue("Report_HeavyLoadLimit", "10e6", "This is a limit for memory encumbrance on report. Modify it on your own risk, you might crash with a system out of memory exception.");

			// AutoSave_Type and AutoSave_Directory are read by AutoSaveInfo; with the default type
			// email, new autosaves get the msumo extension.
			INIManager.Instance.AddCommentedValue("AutoSave_Interval", "300000", "Time between auto-saves in ms");
			INIManager.Instance.AddCommentedValue("AutoSave_Count", "3", "The number of autosaved projects");			
			INIManager.Instance.AddCommentedValue("AutoSave_Type", "email", "The save type of autosaved projects. Possible values: normal/email/debug");
			INIManager.Instance.AddCommentedValue("AutoSave_On", "true", "True, to enable autosave, false to disable");
			INIManager.Instance.AddCommentedValue("AutoSave_Directory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21", "AutoSave"), "The directory for autosaves");
			
			INIManager.Instance.AddCommentedValue("RecentProjects_Max", "20", "The number of projects we remember as last saved");
			INIManager.Instance.AddCommentedValue("RecentProjects_Data", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21", "recentprojects.txt"), "The file of recent projects");

			INIManager.Instance.AddCommentedValue("ValueFormatter_ExponentialLowLimit", "1E-04", "Values smaller than this will be shown in normal format");
			INIManager.Instance.AddCommentedValue("ValueFormatter_ExponentialHighLimit", "1E+06", "Values bigger than this will be shown in normal format");

			INIManager.Instance.AddCommentedValue("MainTabControl_ScrollingSpeed", "700", "measured in 0.1%/second");

			INIManager.Instance.AddCommentedValue("TranslationOptions", "csa", "'s' - sorted, 'a' - aliased, 'c' - block counters, 'l' - block loggers, '-' - don't compile");
			INIManager.Instance.AddCommentedValue("SLCompiler_LineSplit", "2000", "Length of source files created by the SLCompiler");
			INIManager.Instance.AddCommentedValue("SLCompiler_CompilerFlags", "-O0", "Flags sent down to the compiler");


			INIManager.Instance.AddCommentedValue("Plugin_Directory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21", "Plugins"), "The directory of plugins");

			INIManager.Instance.AddCommentedValue("Configure_Visible", "true", "Indicates the visibility of the Configure tab");
			INIManager.Instance.AddCommentedValue("ModelSetup_Visible", "true", "Indicates the visibility of the Model Setup tab");
			INIManager.Instance.AddCommentedValue("Plantwide_Visible", "true", "Indicates the visibility of the Plantwide Setup tab");
			INIManager.Instance.AddCommentedValue("InputSetup_Visible", "true", "Indicates the visibility of the Input Setup tab");
			INIManager.Instance.AddCommentedValue("OutputSetup_Visible", "true", "Indicates the visibility of the Output Setup tab");

			INIManager.Instance.AddCommentedValue("ModelDll_MaxSize", "600000000", "Maximum size of model dlls that can be loaded in bytes");

			INIManager.Instance.AddCommentedValue("CustomDLL_Folder", "", "The directory of custom dlls");

			// Defaults the working directory to the per-user local application-data folder.
			// LoadINI reads it back into WorkingDirectory, which is the root of the Logs, .tmp and
			// .cache folders.
			INIManager.Instance.AddCommentedValue("WorkingDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21"), "Directory for logs and temporary files");			

			INIManager.Instance.AddCommentedValue("Sankey_MaxPipeWidth", "20", "Maximum width of pipes in Sankey charts");
		}
		
		public String GetProcessCodeFolderPath()
		{
			// This is the build's Process code folder set in LoadINI; it is null before a Load
			// method has run.
			return _processCodePath;
		}
        
        //returns all model base folder path
		public List<String> GetModelBaseFolderPath()
		{
			// Maps each process code folder to its Model base subfolder in the same order, so the
			// build's own folder comes first; an entry X gives X\Model base.
			List<string> modelBaseFolderPaths = new List<string>();
			foreach (string pc in ProcessCodes)
			{
				modelBaseFolderPaths.Add(Path.Combine(pc, "Model base"));
			}

			return modelBaseFolderPaths;
		}

		public String GetSystemFilePath()
		{
			String path = null;

			// Path.Combine throws ArgumentException for invalid characters, and
			// ArgumentNullException, a subclass, while the process code path is still null. Both
			// are wrapped in a plain Exception with the original as the inner exception.
			try
			{
				path = Path.Combine(_processCodePath, Path.Combine("System files", "systemcode.xlsx"));
			}
			catch (ArgumentException ae)
			{
				throw new Exception("Unable to build path to system files.", ae);
			}

			return path;
		}

		public string GetNoteTemplate()
		{
			// Chooses the template folder by the CULTUREINFO translation of the current language.
			// It returns an empty string when Templates\that-code\notes.rtf does not exist, and
			// otherwise returns the whole file text.
			string language = LanguageSupport.Instance().Translate("CULTUREINFO");

			// FeatureID.16940 - External rtf template for notes
			String path = Path.Combine(_processCodePath, Path.Combine("Templates", language, "notes.rtf"));

			if (!SumoFileHandler.Exists(path))
				return "";

			if (!SumoFileHandler.Exists(path))
				return "";

			using (StreamReader sr = new StreamReader(path))
				return sr.ReadToEnd();
		}

		public String GetClassTemplateFilePath()
		{
			String path = null;

			// Each call also hashes the template file and stores the MD5 in
			// Constants.Versioning.PlantwideTemplateMD5. Only ArgumentException is wrapped; any
			// other exception from the hashing step propagates unchanged.
			try
			{
				path = Path.Combine(_processCodePath, Path.Combine("Templates", "plantwide template.xlsx"));

				Constants.Versioning.PlantwideTemplateMD5 = DConv.MD5ofFile(path);
			}
			catch (ArgumentException ae)
			{
				throw new Exception("Unable to build path to system file.", ae);
			}

			return path;
		}

		public string GetDefaultLanguage()
		{
			string l = INIManager.Instance.Value("Default_Language");

			// With Automatic, the current culture's two-letter ISO code, such as "de", is compared
			// against each language's @CULTUREINFO entry, and the first match is returned, or
			// English if none matches. Any other setting is returned as stored.
			if (l == "Automatic")
			{
				string culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
				foreach (string lang in LanguageSupport.Instance().GetLanguages())
				{
					if (LanguageSupport.Instance().Dict[lang]["@CULTUREINFO"] == culture)
					{
						return lang;
					}
				}

				return "English";
			}

			return l;
		}

		public String GetDefaultModel()
		{
			return INIManager.Instance.Value("Default_Model");
		}

		public float GetDefaultPipeDragPointRadius()
		{			
			double radius = SumoConverter.ToDouble(INIManager.Instance.Value("Default_PipeDragPointRadius"));
			// Falls back to 0.8 when the converted setting is NaN, which is the same value
			// IniDefaults registers.
			if (!Double.IsNaN(radius))
				return (float)radius;

			return 0.8f;
		}

		public Boolean GetDefaultShowPipesNames()
		{
			return SumoConverter.ToBool(INIManager.Instance.Value("Default_ShowPipeNames"));
		}

		public Boolean GetDefaultShowConnectorCircles()
		{
			return SumoConverter.ToBool(INIManager.Instance.Value("Default_ShowConnectorCircles"));
		}

		public String GetDefaultProjectVersion()
		{
			// Always returns "1"; no setting is consulted.
			return "1";
		}

		public String GetBuildFolderPath()
		{
			// This is the registry build path, or the executable's folder after
			// LoadFromCommonSense.
			return _buildPath;
		}
	}
}
