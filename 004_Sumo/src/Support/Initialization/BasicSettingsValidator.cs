/*
 * Checks at startup that the paths reported by a MixedSettingsMgr can be used before the program
 * depends on them. Validate looks at them in a fixed order: the process code folder, the model
 * base folder, the system code file, the build folder, and then the demo license beside the
 * install path. At the first path that is empty or missing it throws a plain Exception with a
 * message, so any later paths are not checked. Its progress lines reach the log only if
 * SumoLogger.Init has already run, as SetGlobalSettings arranges.
 */
using System;
using System.IO;
using Sumo.Support.Logging;

namespace Sumo.Support.Initialization
{
    class BasicSettingsValidator
     {
        public void Validate(MixedSettingsMgr settings)
        {
            SumoLogger.LogDebug(LogCategory.SETUP, "Settings validation ... ");

            // Check Process Code Path
            string processCodeDir = settings.GetProcessCodeFolderPath();
            if (string.IsNullOrEmpty(processCodeDir)) { throw new Exception("Process code folder path cannot be computed"); }
            if (!Directory.Exists(processCodeDir)) { throw new Exception(string.Format("Process code folder '{0}' does not exist", processCodeDir)); }
            // The process code folder is logged at Info level, unlike the other paths, which use
            // Debug.
            SumoLogger.LogInfo(LogCategory.SETUP, "   Process code folder: " + processCodeDir);

            // Check Model Base Path
            string baseDirPath = settings.GetModelBaseFolderPath()[0];
            if (string.IsNullOrEmpty(baseDirPath)) { throw new Exception("Model base folder path cannot be computed"); }
            if (!Directory.Exists(baseDirPath)) { throw new Exception(string.Format("Model base folder '{0}' does not exist", baseDirPath)); }
            SumoLogger.LogDebug(LogCategory.SETUP, "   Model base folder: " + baseDirPath);

            //Check sys code file
            string sysFile = settings.GetSystemFilePath();
            if (string.IsNullOrEmpty(sysFile)) { throw new Exception("System code file path cannot be computed"); }
            // This path names a file, so it is tested with SumoFileHandler.Exists instead of
            // Directory.Exists.
            if (!SumoFileHandler.Exists(sysFile)) { throw new Exception(string.Format("System code file path '{0}' does not exist", sysFile)); }
            SumoLogger.LogDebug(LogCategory.SETUP, "   System code file: " + sysFile);

            // Check Build Path
            string buildDir = settings.GetBuildFolderPath();
            if (string.IsNullOrEmpty(buildDir)) { throw new Exception("Build folder path cannot be computed"); }
            if (!Directory.Exists(buildDir)) { throw new Exception(string.Format("Build folder '{0}' does not exist", buildDir)); }
            SumoLogger.LogDebug(LogCategory.SETUP, "   Build folder: " + buildDir);

            // Check demo license
            string demolic = Path.Combine(settings.InstallPath, "demo.dynlic");
            // The license path is built here from InstallPath, so there is no empty-path test;
            // only the file's presence is required.
            if (!SumoFileHandler.Exists(demolic)) { throw new Exception(string.Format("Demo license is not included.")); }


            SumoLogger.LogDebug(LogCategory.SETUP, "Settings validation done!");
        }

    }
}
