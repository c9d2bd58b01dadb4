/*
 * Plugin contract: default INI values, main form loaded, project init, and saving and loading in a
 * directory.
 */
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Initialization;

namespace Sumo.Plugins.Interfaces
{
    interface ISumoPlugin
    {
        void SetDefaultINI(INIManager inimanager);
        void GUILoaded(MainForm mainform);
        void Init(BasicProject project);
        void Save(string directory);
        void Load(string directory);
    }
}
