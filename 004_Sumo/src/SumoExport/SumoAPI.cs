/*
 * Root object handed to plugins. It owns the command, general, plant and event facades, each built
 * with a reference back to it, and keeps the host environment internal. LoadPlugins scans the
 * configured plugin directory and creates an instance of each exported type that implements
 * ILoadableSumoPlugin. It registers each instance in Plugins before calling Initialize, and that
 * registration is what lets SumoEvent accept the plugin's subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support.Initialization;
using Sumo.SumoExport.Hidden;

namespace Sumo.SumoExport
{
    public class SumoAPI
    {
        public CommandManager CommandManager { get; private set; }
        public General General { get; private set; }
        public Plant Plant { get; private set; }
        public Events Events { get; private set; }

        internal BasicEnvironment Environment { get; private set; }

        /// <summary>
        /// Maps each plugin instance to the record of its DLL. SumoEvent accepts subscriptions only
        /// from keys present here and uses the record's path in its messages.
        /// </summary>
        internal Dictionary<ILoadableSumoPlugin, LoadedSumoPlugin> Plugins { get; private set; }

        internal SumoAPI(BasicEnvironment environment)
        {
            this.Environment = environment;
            this.Plugins = new Dictionary<ILoadableSumoPlugin, LoadedSumoPlugin>();
            this.CommandManager = new CommandManager(this);
            this.General = new General(this);
            this.Plant = new Plant(this);
            this.Events = new Events(this);
        }

        internal void LoadPlugins()
        {
            //we can actually load from a directory an existing dll, via assembly.reflection
            //then, based on this API, and particular classes within, we can actually do stuff

            var plugindir = INIManager.Instance.Value("Plugin_Directory");
            if (Directory.Exists(plugindir))
            {
                var dir = new DirectoryInfo(plugindir);
                // Only DLLs exactly one directory level below the plugin directory are scanned;
                // files directly in it or deeper are not. Nothing happens if the configured
                // directory does not exist.
                foreach (var subdir in dir.GetDirectories())
                {
                    foreach (var file in subdir.GetFiles("*.dll"))
                    {
                        // A DLL that fails to load is logged and skipped.
                        Assembly load;
                        try
                        {
                            load = Assembly.LoadFile(file.FullName);
                        }
                        catch (Exception e)
                        {
                            Support.Logging.SumoLogger.LogException(e);
                            continue;
                        }

                        LoadedSumoPlugin meta = new LoadedSumoPlugin(file.FullName);
                        try
                        {
                            foreach (var it in load.GetExportedTypes())
                            {
                                // Types are matched by the interface's full name string, not by
                                // type identity.
                                if (it.GetInterface("Sumo.SumoExport.ILoadableSumoPlugin") != null)
                                {
                                    var loadable = (ILoadableSumoPlugin)Activator.CreateInstance(it);
                                    meta.Plugins.Add(loadable);
                                    // Registration comes before Initialize so the plugin can
                                    // already subscribe to events while it initializes.
                                    this.Plugins.Add(loadable, meta);
                                    loadable.Initialize(this);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure while creating or initializing a plugin from this DLL
                            // unregisters every instance already created from it, including ones
                            // that initialized successfully, and the loop moves on to the next
                            // file.
                            Support.Logging.SumoLogger.LogException(e);
                            foreach (var i in meta.Plugins)
                            {
                                if (this.Plugins.ContainsKey(i))
                                    this.Plugins.Remove(i);
                            }
                        }
                    }
                }
            }
        }
    }
}
