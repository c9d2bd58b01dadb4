using System;
using System.IO;
using Microsoft.Win32;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.GUI.Panels.PlantWide;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Plugins;
using Sumo.Translation;
using Sumo.Support.Conversion;
using Sumo.Support.Initialization;
using Sumo.Support.Undomanager;

namespace Program.Tests.Engine
{
    /// <summary>
    /// The program's settings as the installer leaves them and a project as MainForm.SplashInit,
    /// createDefaultProject and MainForm_OldLoad set one up; shared by the tests that need the
    /// shipped process code (join the "Engine" collection).
    /// </summary>
    internal static class ProgramSetup
    {
        public static string Out => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>Install and build folder = the output folder, a temp working folder, then Program.Main.</summary>
        public static readonly Lazy<MixedSettingsMgr> Settings = new Lazy<MixedSettingsMgr>(() =>
        {
            string work = Path.Combine(Path.GetTempPath(), "modelbuild-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            using (var k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Zenlania\Sumo21\PATHS"))
                k.SetValue("INST", Out);
            using (var k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Zenlania\Sumo21\Core"))
                k.SetValue("buildPath", Out);
            string ini = Path.Combine(work, "sumo.ini");
            File.WriteAllText(ini, "WorkingDirectory = " + work + "\nPlugin_Directory = " + Path.Combine(work, "Plugins") + "\n");
            GlobalSumo.CommandLineArguments.IniOverride = ini;
            // Program.Main
            GlobalSumo.SetGlobalSettings();
            PluginList.LoadPlugins();
            foreach (var plugin in PluginList.Plugins)
                plugin.SetDefaultINI(INIManager.Instance);
            GlobalSumo.ReloadINI();
            MixedSettingsMgr settings = GlobalSumo.Settings.ProgramSettings;
            LanguageSupport.Instance().Init(settings.ProcessCodes);
            LanguageSupport.Instance().ChangeLanguage(settings.GetDefaultLanguage());
            return settings;
        });

        /// <summary>
        /// The environment (panels as given, else a PlantWideCode) and a new project with the model
        /// and unit palettes loaded and the plantwide units placed.
        /// </summary>
        public static BasicProject NewProject(ProtoEngine engine, BasicEnvironment env = null)
        {
            MixedSettingsMgr settings = Settings.Value;
            ISystemCode systemcode = new SystemCodeParser().Parse(settings.GetSystemFilePath());
            SumoConverter.SystemSettings = systemcode.Settings;
            env = env ?? new BasicEnvironment();
            env.PlantWide = env.PlantWide ?? new PlantWideCode();
            env.Engine = engine;
            env.WorkingTable = new WorkingTable(engine);
            env.SystemCode = systemcode;
            env.ScriptForm = env.ScriptForm ?? new NoteForm();
            env.Settings = settings;
            env.UnitExpander = new UnitExpander();
            BasicProject project = new BasicProjectFactory(env).Create("Unnamed_plant");
            project.SetPlantWideCodeFile(settings.GetClassTemplateFilePath());
            WorkingTable table = project.Plant;
            table.ModelPalette.Environment = env;
            table.ModelPalette.LoadPalette(settings.GetModelBaseFolderPath());
            table.AssignDefaultGlobalModel();
            PluginList.RecycleChecker.Init(project);
            UnitPalette.Instance().Environment = env;
            table.UnitPalette.LoadPalette(settings.ProcessCodes, d => { });
            // the first start places the plantwide units; later projects get them from the factory
            if (!table.Units.ContainsKey(-1))
                table.NewPlantwide();
            return project;
        }

        /// <summary>MainForm.Rebuild: translation and slcompiler in the background, then the engine loads the model.</summary>
        public static void StartBuild(ProtoEngine engine, BasicProject project)
        {
            var slc = new SLCompilerExeWrapper();
            slc.Init();
            var builder = new BackgroundModelBuilder(Settings.Value, new TranslatorWrapper(), slc, engine);
            builder.BuildFinished.RegisterPermanent(engine.OnBuildFinished);
            builder.InputFile = project.ModelXmlPath;
            builder.OutputFile = project.ModelDllPath;
            builder.Start(project, project.Plant);
        }

        /// <summary>Waits for the core's command thread to give a variable the value.</summary>
        public static void WaitForValue(ProtoEngine engine, string variable, double value)
        {
            for (int i = 0; i < 300 && engine.GetCurrentValue(variable) != value; i++)
                System.Threading.Thread.Sleep(10);
            Xunit.Assert.Equal(value, engine.GetCurrentValue(variable));
        }
    }
}
