using System;
using System.IO;
using Sumo.Engine;
using Sumo.GUI.Panels.PlantWide;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.Initialization;
using Sumo.Translation;
using Program.Tests.Translator;

namespace Program.Tests.Logic
{
    /// <summary>
    /// The program's start path without the main window: registry keys as the installer leaves
    /// them (install folder = the test folder with the stand-in core; build folder = Data/Logic,
    /// a small process-code tree with a two-port unit with one parameter, a pipe group and
    /// model-less plant-wide units), the settings, the plugins, the languages, the system code,
    /// the stand-in core and engine, an environment whose only panel is the plant-wide one, the
    /// project factory, and the model and unit palettes.
    /// </summary>
    internal static class LogicEnvironment
    {
        private static readonly object _lock = new object();
        private static BasicProjectFactory _factory;

        internal static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        internal static BasicProjectFactory Factory
        {
            get
            {
                lock (_lock)
                {
                    if (_factory == null)
                        _factory = Start();
                    return _factory;
                }
            }
        }

        /// <summary>
        /// A new project as File › New makes it: created by the factory, with the plant-wide code
        /// template copied in.
        /// </summary>
        internal static BasicProject NewProject(string name)
        {
            BasicProject project = Factory.Create(name);
            project.SetPlantWideCodeFile(GlobalSumo.Settings.ProgramSettings.GetClassTemplateFilePath());
            return project;
        }

        private static BasicProjectFactory Start()
        {
            string work = Path.Combine(Path.GetTempPath(), "sumologic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            string ini = Path.Combine(work, "sumo.ini");
            File.WriteAllText(ini, "WorkingDirectory = " + work + "\nPlugin_Directory = " + Path.Combine(work, "Plugins") + "\n");
            TranslatorData.SetSumoRegistryValue("PATHS", "INST", Bin);
            TranslatorData.SetSumoRegistryValue("Core", "buildPath", Path.Combine(Bin, "Data", "Logic"));
            GlobalSumo.CommandLineArguments.IniOverride = ini;
            GlobalSumo.SetGlobalSettings();
            MixedSettingsMgr settings = GlobalSumo.Settings.ProgramSettings;
            PluginList.LoadPlugins();
            foreach (ISumoPlugin plugin in PluginList.Plugins)
                plugin.SetDefaultINI(INIManager.Instance);
            GlobalSumo.ReloadINI();

            LanguageSupport.Instance().Init(settings.ProcessCodes);
            LanguageSupport.Instance().ChangeLanguage(settings.GetDefaultLanguage());

            ISystemCode systemcode = new SystemCodeParser().Parse(settings.GetSystemFilePath());
            SumoConverter.SystemSettings = systemcode.Settings;

            Directory.SetCurrentDirectory(Bin);
            SumoCore core = new SumoCore();
            if (!core.LoadCore("sumocore.dll"))
                throw new InvalidOperationException("stand-in core not loaded");
            ProtoEngine engine = new ProtoEngine(settings, core);

            BasicEnvironment env = new BasicEnvironment();
            env.Engine = engine;
            env.WorkingTable = new WorkingTable(engine);
            env.SystemCode = systemcode;
            env.Settings = settings;
            env.UnitExpander = new UnitExpander();
            env.PlantWide = new PlantWideCode();

            BasicProjectFactory factory = new BasicProjectFactory(env);
            factory.Create("start");
            WorkingTable table = env.WorkingTable;
            table.ModelPalette.Environment = env;
            table.ModelPalette.LoadPalette(settings.GetModelBaseFolderPath());
            table.AssignDefaultGlobalModel();
            UnitPalette.Instance().Environment = env;
            table.UnitPalette.LoadPalette(settings.ProcessCodes, d => { });
            table.NewPlantwide();
            env.PlantWide.Init(table, settings);
            return factory;
        }
    }
}
