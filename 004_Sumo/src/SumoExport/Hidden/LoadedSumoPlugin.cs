/*
 * Groups the plugin instances created from one DLL under that DLL's full path, for messages and
 * for cleanup after a failed load.
 */
using System.Collections.Generic;

namespace Sumo.SumoExport.Hidden
{
    class LoadedSumoPlugin
    {
        public List<ILoadableSumoPlugin> Plugins { get; private set; }
        public string FullPath { get; private set; }
        public LoadedSumoPlugin(string path)
        {
            this.FullPath = path;
            this.Plugins = new List<ILoadableSumoPlugin>();
        }
    }
}
