/*
 * Keeps the settings chosen at startup and the objects derived from them: the MixedSettingsMgr
 * passed to SetSettings, a ProcessCode built from its cache folders, and the PATH value at that
 * moment. Members that read the program settings fail until SetSettings has run.
 * ForceEnvironmentChanges rebuilds PATH from the saved value each time, so repeated calls do not
 * keep appending the custom DLL folder.
 */
using System;
using System.Text;
using ProcessCodeReader;
using Sumo.Support.Logging;

namespace Sumo.Support.Initialization
{
    class GlobalSumoSettings
    {
        private LogLevel _LogLevel = LogLevel.AUTO;
        private Encoding _LogEncoding = Encoding.UTF8;
        private MixedSettingsMgr _ProgramSettings = null;

        public LogLevel LogLevel => _LogLevel;

        public Encoding LogEncoding => _LogEncoding;

        public string ProjectExtractPath => _ProgramSettings.TempDirectory;

        public MixedSettingsMgr ProgramSettings => _ProgramSettings;

        public ProcessCode ProcessCode { get; private set; }

        public string OriginalPath { get; private set; }

        public void SetSettings(MixedSettingsMgr programSettings)
        {
            _ProgramSettings = programSettings;
            // Reads InstallCacheDirectory back through GlobalSumo.Settings, which relies on this
            // object being that instance, already given its settings on the line above.
            ProcessCode = new ProcessCode(SumoLogger.XLSXLibLogger, false, programSettings.CacheDirectory, GlobalSumo.Settings.ProgramSettings.InstallCacheDirectory);
            OriginalPath = Environment.GetEnvironmentVariable("PATH");
        }

        public void ForceEnvironmentChanges()
        {
            string customDLLfolder = INIManager.Instance["CustomDLL_Folder"];

            string newPath = OriginalPath;

            if (!string.IsNullOrEmpty(customDLLfolder))
            {
                // For example, PATH "C:\a" with the folder "D:\dll" becomes "C:\a;D:\dll" on
                // Windows.
                newPath = string.Format("{0}{1}{2}", OriginalPath, System.IO.Path.PathSeparator, customDLLfolder);
            }

            Environment.SetEnvironmentVariable("PATH", newPath);
        }

    }
}
