using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Translation;

namespace Program.Tests.Gui
{
    /// <summary>
    /// Test helper: runs Program.Main's start in this process (Sumo21.exe, its data and the
    /// stand-ins sit beside the tests) up to the licence check, and lets the tests go on behind it.
    /// The start stops at the check because no licence path is given (-noinstall without its
    /// licence file): the check's registry lookup then throws before any licence call is made.
    /// </summary>
    internal static class SumoStart
    {
        public static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        private static MainForm _form;

        /// <summary>The main window after the start (made once per test process).</summary>
        public static MainForm MainWindow()
        {
            if (_form != null) return _form;

            // Program.Main: working folder, command line (-noinstall with the shipped INI) ...
            Environment.CurrentDirectory = Dir;
            GlobalSumo.CommandLineArguments.ParseArguments(new[] { "-noinstall", Path.Combine(Dir, "demo.dynlic"), Path.Combine(Dir, "sumo.ini") });
            GlobalSumo.CommandLineArguments.LicenseOverride = null;

            // ... GlobalSumo.SetGlobalSettings: LoadFromCommonSense takes Application.ExecutablePath,
            // which is the test host here, so the install and build folder is set to Sumo21.exe's.
            var settings = new MixedSettingsMgr();
            Field(settings, "_buildPath").SetValue(settings, Dir);
            Field(settings, "_installationPath").SetValue(settings, Dir);
            typeof(MixedSettingsMgr).GetMethod("LoadINI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(settings, null);
            typeof(MixedSettingsMgr).GetProperty("RegistryPrefix").SetValue(settings, "");
            typeof(MixedSettingsMgr).GetProperty("RegistryPrefixHKCU").SetValue(settings, "");
            SumoFileHandler.CreateLocalDirectory(settings.LogDirectory, false);
            SumoLogger.Init(Path.Combine(settings.LogDirectory, "sumo-tests" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".log"));
            new BasicSettingsValidator().Validate(settings);
            GlobalSumo.Settings.SetSettings(settings);

            // ... plugins, stand-in core, engine, model builder, main window.
            PluginList.LoadPlugins();
            foreach (ISumoPlugin plugin in PluginList.Plugins)
                plugin.SetDefaultINI(INIManager.Instance);
            GlobalSumo.ReloadINI();
            TmpCleaner.Execute();
            var trans = new TranslatorWrapper();
            SLCompilerAbstractWrapper slc = new SLCompilerExeWrapper();
            slc.Init();
            var core = new SumoCore();
            if (!core.LoadCore("sumocore.dll"))
                throw new InvalidOperationException("sumocore.dll: " + core.LastError);
            var engine = new ProtoEngine(settings, core);
            var builder = new BackgroundModelBuilder(settings, trans, slc, engine);
            var form = new MainForm(settings, builder, engine);

            // MainForm_Shown: the loading window and the splash, then SplashInit (run here directly).
            Field(form, "form_loading").SetValue(form, new LoadingForm(Screen.PrimaryScreen, null, true));
            Field(form, "form_splash").SetValue(form, new LoadingForm(Screen.PrimaryScreen, null, true));
            try
            {
                Call(form, "SplashInit");
                throw new InvalidOperationException("the start went past the licence check");
            }
            catch (TargetInvocationException e) when (e.InnerException is ArgumentException && e.InnerException.StackTrace.Contains("handleLicense"))
            {
            }
            _form = form;
            return form;
        }

        /// <summary>
        /// Opens a project the way the program opens the one given on its command line. Behind
        /// the licence check the undo manager runs its commands without a core (as in the engine
        /// and logic tests): with the stand-in core attached, every command is refused.
        /// </summary>
        public static void OpenProject(string path)
        {
            MainForm form = MainWindow();
            Sumo.Support.Undomanager.UndoManager.Instance.Core = null;
            Call(form, "openProject", path);
        }

        public static T Get<T>(object o, string name) => (T)Field(o, name).GetValue(o);

        public static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);

        private static FieldInfo Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return f;
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }
    }
}
