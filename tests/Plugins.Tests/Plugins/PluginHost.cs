using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Xunit;

namespace Program.Tests.Plugins
{
    /// <summary>
    /// The plug-in tests share the program's static plug-in list and INI: they run apart from the others.
    /// </summary>
    [CollectionDefinition("Plugins", DisableParallelization = true)]
    public class PluginsCollection
    {
    }

    /// <summary>
    /// The program's start for the plug-ins (Program.Main): settings from an INI given on the command
    /// line, PluginList.LoadPlugins once per process, each plug-in's INI defaults, then the INI again.
    /// </summary>
    internal static class PluginHost
    {
        public static string Out => AppDomain.CurrentDomain.BaseDirectory;
        public static string Data => Path.Combine(Out, "Data", "Plugins");

        public static string NewDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static MixedSettingsMgr Start(string dir, params string[] iniLines)
        {
            string ini = Path.Combine(dir, "sumo.ini");
            File.WriteAllLines(ini, iniLines);
            GlobalSumo.CommandLineArguments.IniOverride = ini;
            var settings = new MixedSettingsMgr();
            settings.LoadFromCommonSense();
            if (SumoLogger.XLSXLibLogger == null)
            {
                Directory.CreateDirectory(settings.LogDirectory);
                SumoLogger.Init(Path.Combine(settings.LogDirectory, "sumo.log"));
            }
            GlobalSumo.Settings.SetSettings(settings);
            if (PluginList.Plugins.Count == 0)
                PluginList.LoadPlugins();
            foreach (ISumoPlugin plugin in PluginList.Plugins)
                plugin.SetDefaultINI(INIManager.Instance);
            GlobalSumo.ReloadINI();
            // languages as the main window loads them in HitNRun mode, before the plug-ins' GUILoaded
            if (!LanguageSupport.Instance().Dict.ContainsKey("English"))
            {
                LanguageSupport.Instance().Dict["English"] = new Dictionary<string, string>();
                LanguageSupport.Instance().ChangeLanguage("English");
            }
            return settings;
        }

        public static T Plugin<T>() where T : ISumoPlugin
        {
            foreach (ISumoPlugin plugin in PluginList.Plugins)
                if (plugin is T found)
                    return found;
            throw new InvalidOperationException(typeof(T).Name + " is not registered");
        }

        /// <summary>Waits as the program's message loop does, so that calls Invoked on the main form run.</summary>
        public static void Pump(Func<bool> until, int timeoutMs = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (!until() && sw.ElapsedMilliseconds < timeoutMs)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>The model compiler stand-in turns a translated model XML into a model file for the core.</summary>
        public static string BuildModel(string xml, string dir)
        {
            string model = Path.Combine(dir, "sumoproject.dll");
            var psi = new ProcessStartInfo(Path.Combine(Out, "slcompiler.exe"),
                string.Format("\"{0}\" -o \"{1}\" -srcdir \"{2}\" -bp \"{3}\" -lines 2000 -guessbuild -compileFlags -O0 -cp \"\"", xml, model, dir, Out))
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            return model;
        }
    }
}
