/*
 * Keeps the single registry of plugins built into the program. The static constructor creates the
 * empty list, and LoadPlugins fills it with one instance of each plugin in a fixed order. Three of
 * those instances are also kept in typed properties so other code can reach them directly. The
 * run-and-compile test plugin is added only when the HitNRun command-line flag is set.
 */
using Sumo.Plugins.Interfaces;
using Sumo.Plugins.Testing;
using System.Collections.Generic;

namespace Sumo.Plugins
{
    /// <summary>
    /// Static class containing a reference and manager for all SumoPlugins compiled in to this program.
    /// </summary>
    static class PluginList
    {
        public static List<ISumoPlugin> Plugins { get; private set; }
        public static RecycleChecker.RecycleCheckerMain RecycleChecker { get; private set; }
        public static TestingMain Testing { get; private set; }
        public static PUConverter.PUConverterMain PUConverter { get; private set; }

        static PluginList()
        {
            Plugins = new List<ISumoPlugin>();
        }
        
        /// <summary>
        /// The list is never cleared, so a second call would append a second set of plugins and
        /// replace the typed properties.
        /// </summary>
        public static void LoadPlugins()
        {
            Plugins.Add(new Sumo.Plugins.PRITAVIK.PRITAVIKMain());
            RecycleChecker = new RecycleChecker.RecycleCheckerMain();
            Plugins.Add(RecycleChecker);
                       
            Plugins.Add(new XmlDebugger.XmlDebuggerMain());
            Plugins.Add(new VariableFilter.VariableFilterMain());
            Testing = new TestingMain();
            Plugins.Add(Testing);
            Plugins.Add(new OpcUa.OpcUaPlugin());
            PUConverter = new PUConverter.PUConverterMain();
            Plugins.Add(PUConverter);
            Plugins.Add(new PlantSplitter.PlantSplitterMain());
            Plugins.Add(new DebugCharts.DebugChartsMain());

            if (Support.Initialization.GlobalSumo.CommandLineArguments.HitNRun)
            {
                Plugins.Add(new Sumo.Plugins.Testing.RunNCompile());
            }
        }
    }
}
