using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Sumo.Logic.Projects;
using Sumo.SumoExport;
using Sumo.Support.Initialization;
using Xunit;

namespace Program.Tests.Plugins
{
    /// <summary>
    /// Third-party plug-in DLLs: the environment's SumoAPI loads each *.dll in a subfolder of the INI
    /// Plugin_Directory and starts every ILoadableSumoPlugin in it. The DLLs are compiled here.
    /// </summary>
    [Collection("Plugins")]
    public class SumoApiPluginTests : IDisposable
    {
        /// <summary>
        /// "Tiny" is replaced by the DLL's file name, so each DLL gets its own namespace, e.g.
        /// TinyGood.Counter; %BROKEN% is replaced by an extra class or by nothing. Tests read the
        /// static fields through reflection.
        /// </summary>
        private const string Source = @"using System; using Sumo.SumoExport;
namespace Tiny {
  public class Counter : ILoadableSumoPlugin {
    public static SumoAPI Api; public static int Loaded;
    public void Initialize(SumoAPI api) { Api = api; api.Events.GUILoaded.Subscribe(this, v => Loaded++); }
    public void UnhandledException(Exception ex) { }
  }
  %BROKEN%
}";

        public void Dispose()
        {
            GlobalSumo.CommandLineArguments.IniOverride = null;
        }

        private static void Compile(string dll, string broken)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(dll));
            // Sumo21.exe is referenced for ILoadableSumoPlugin and SumoAPI.
            var options = new CompilerParameters(new[] { "System.dll", Path.Combine(PluginHost.Out, "Sumo21.exe") }, dll);
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, Source.Replace("%BROKEN%", broken).Replace("Tiny", Path.GetFileNameWithoutExtension(dll)));
            // The compiler errors go into the assertion message.
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
        }

        [Fact]
        public void LoadPlugins_starts_the_plugins_of_each_subfolder_and_drops_a_failing_dll()
        {
            string dir = PluginHost.NewDir("plugins");
            string plugins = Path.Combine(dir, "Plugins");
            Compile(Path.Combine(plugins, "good", "TinyGood.dll"), "");
            Compile(Path.Combine(plugins, "bad", "TinyBad.dll"),
                "public class Broken : ILoadableSumoPlugin { public void Initialize(SumoAPI api) { throw new InvalidOperationException(); } public void UnhandledException(Exception ex) { } }");
            // TinyTop is built outside the plug-in folder and then copied directly into it, not
            // into a subfolder.
            Compile(Path.Combine(dir, "TinyTop.dll"), "");
            File.Copy(Path.Combine(dir, "TinyTop.dll"), Path.Combine(plugins, "TinyTop.dll"));
            PluginHost.Start(dir, "WorkingDirectory=" + dir, "Plugin_Directory=" + plugins);

            var env = new BasicEnvironment();

            // one DLL per subfolder; a plug-in failing takes its whole DLL out; the DLL straight in the folder stays unloaded
            Assert.Equal(new[] { "TinyGood.Counter" }, env.API.Plugins.Keys.Select(p => p.GetType().FullName));
            var counter = env.API.Plugins.Keys.Single().GetType();
            Assert.Same(env.API, counter.GetField("Api").GetValue(null));
            Assert.Equal(Path.Combine(plugins, "good", "TinyGood.dll"), env.API.Plugins.Values.Single().FullPath);
            // The top-level DLL must not even be loaded into the AppDomain.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "TinyTop");

            env.API.Events.GUILoaded.Raise(SumoVoid.Instance);
            // One raise reaches the subscribed handler exactly once.
            Assert.Equal(1, counter.GetField("Loaded").GetValue(null));
        }

        [Fact]
        public void LoadPlugins_skips_a_native_dll_beside_a_plugin()
        {
            string dir = PluginHost.NewDir("plugins");
            string plugins = Path.Combine(dir, "Plugins");
            Compile(Path.Combine(plugins, "native", "TinyNative.dll"), "");
            // A native DLL cannot be loaded as an assembly; the managed DLL beside it must still
            // load.
            File.Copy(Path.Combine(PluginHost.Out, "sumocore.dll"), Path.Combine(plugins, "native", "sumocore.dll"));
            PluginHost.Start(dir, "WorkingDirectory=" + dir, "Plugin_Directory=" + plugins);

            var env = new BasicEnvironment();

            Assert.Equal(new[] { "TinyNative.Counter" }, env.API.Plugins.Keys.Select(p => p.GetType().FullName));
        }

        [Fact]
        public void A_handler_that_unsubscribes_itself_while_raised_leaves_the_others_running()
        {
            string dir = PluginHost.NewDir("plugins");
            string plugins = Path.Combine(dir, "Plugins");
            // Once unsubscribes inside its own handler; Counter sits in the same DLL and stays
            // subscribed.
            Compile(Path.Combine(plugins, "once", "TinyOnce.dll"),
                "public class Once : ILoadableSumoPlugin { public static int Ran; SumoAPI _api; public void Initialize(SumoAPI api) { _api = api; api.Events.GUILoaded.Subscribe(this, Handle); } void Handle(SumoVoid v) { Ran++; _api.Events.GUILoaded.Unsubscribe(this, Handle); } public void UnhandledException(Exception ex) { } }");
            PluginHost.Start(dir, "WorkingDirectory=" + dir, "Plugin_Directory=" + plugins);
            var env = new BasicEnvironment();

            // Raised twice: Once must run only on the first raise, Counter on both.
            env.API.Events.GUILoaded.Raise(SumoVoid.Instance);
            env.API.Events.GUILoaded.Raise(SumoVoid.Instance);

            var types = env.API.Plugins.Keys.Select(p => p.GetType()).ToList();
            Assert.Equal(1, types.Single(t => t.Name == "Once").GetField("Ran").GetValue(null));
            Assert.Equal(2, types.Single(t => t.Name == "Counter").GetField("Loaded").GetValue(null));
        }
    }
}
