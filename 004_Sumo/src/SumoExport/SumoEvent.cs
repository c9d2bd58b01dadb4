/*
 * Plugin-facing event that keeps a separate handler list per plugin. Subscribe and Unsubscribe act
 * only for plugins registered in SumoAPI.Plugins. Raise is internal to the host; it calls each
 * handler and isolates failures so one plugin's exception does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Support.Logging;

namespace Sumo.SumoExport
{
    public class SumoEvent<T>
    {
        SumoAPI _api;
        /// <summary>
        /// Handlers are keyed by the owning plugin, and a key stays present only while its list is
        /// non-empty.
        /// </summary>
        private Dictionary<ILoadableSumoPlugin, List<Action<T>>> _handlers = new Dictionary<ILoadableSumoPlugin, List<Action<T>>>();
        internal SumoEvent(SumoAPI api)
        {
            _api = api;
        }

        /// <summary>
        /// Returns false for an unregistered plugin, or when that plugin has already subscribed the
        /// same delegate. So one delegate runs at most once per plugin per raise.
        /// </summary>
        public bool Subscribe(ILoadableSumoPlugin plugin, Action<T> action)
        {
            if (_api.Plugins.ContainsKey(plugin))
            {
                if (!_handlers.ContainsKey(plugin))
                {
                    _handlers[plugin] = new List<Action<T>>();
                }

                if (_handlers[plugin].Contains(action))
                    return false;

                _handlers[plugin].Add(action);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Omitting the action removes all of the plugin's handlers. Returns false for an
        /// unregistered plugin, for a plugin with no handlers, or for an action that plugin never
        /// subscribed.
        /// </summary>
        public bool Unsubscribe(ILoadableSumoPlugin plugin, Action<T> action = null)
        {
            if (_api.Plugins.ContainsKey(plugin))
            {
                if (!_handlers.ContainsKey(plugin))
                    return false;

                if (action == null)
                {
                    _handlers.Remove(plugin);
                }
                else
                {
                    if (!_handlers[plugin].Contains(action))
                        return false;
                    _handlers[plugin].Remove(action);
                    if (_handlers[plugin].Count == 0)
                    {
                        _handlers.Remove(plugin);
                    }
                }
                return true;
            }
            return false;
        }

        internal void Raise(T parameter)
        {
            var docrash = new HashSet<ILoadableSumoPlugin>();
            // Iterates over copies of the dictionary and of each list, so handlers can subscribe
            // or unsubscribe during the raise without breaking the enumeration.
            foreach (var kvp in _handlers.ToList())
            {
                foreach (var action in kvp.Value.ToList())
                {
                    try
                    {
                        action(parameter);
                    }
                    catch (Exception e)
                    {
                        // A handler exception is logged and reported to the owning plugin through
                        // UnhandledException, and the next handler still runs.
                        Sumo.Support.Logging.SumoLogger.LogException(e);
                        try
                        {
                            kvp.Key.UnhandledException(e);
                        }
                        catch (Exception c)
                        {
                            // If the plugin's own exception callback also throws, the rest of that
                            // plugin's handlers are skipped for this raise and the plugin is
                            // marked for removal.
                            Sumo.Support.Logging.SumoLogger.LogError(LogCategory.PLUGIN, "Force remove Event subscription due to double-exception: " + PluginPath(kvp.Key));
                            Sumo.Support.Logging.SumoLogger.LogException(c);
                            docrash.Add(kvp.Key);
                            break;
                        }
                    }
                }
            }
            // Removal happens after iteration ends. Each marked plugin loses all its handlers on
            // this event only, and the user sees a translated message naming its DLL path.
            foreach (var plugin in docrash)
            {
                _handlers.Remove(plugin);
                Sumo.Support.Logging.SumoMessageBox.Show(Support.Conversion.LanguageSupport.Instance().Translate("@ERROR_PLUGIN_EVENT_FORCEREMOVE", PluginPath(plugin)));
            }
        }

        /// <summary>
        /// Falls back to the plugin's ToString when it is no longer in the registry, for example
        /// after LoadPlugins removed it following a failed load.
        /// </summary>
        private string PluginPath(ILoadableSumoPlugin plugin)
        {
            return _api.Plugins.ContainsKey(plugin) ? _api.Plugins[plugin].FullPath : plugin.ToString();
        }
    }
}
