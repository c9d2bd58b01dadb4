/*
 * Holds process-wide static state, namely the parsed command-line options and the program
 * settings, and fills it at startup. SetGlobalSettings loads settings from the registry, or
 * through LoadFromCommonSense when -noinstall was given. It then opens the log file, validates the
 * paths, and only after that stores them in Settings, so Settings.ProgramSettings stays null until
 * it succeeds. GenerateProjectDataDirectory reads the extract path from those stored settings, and
 * ReloadINI picks the INI file using the parsed options.
 */
using System;
using System.IO;
using Sumo.Support.Logging;

namespace Sumo.Support.Initialization
{
    class GlobalSumo
    {
        #region Static methods

        public static GlobalSumoSettings Settings = new GlobalSumoSettings();

        public static CommandLineArguments CommandLineArguments = new CommandLineArguments();

        public static string GenerateProjectDataDirectory()
        {
            try
            {
                bool projDirOK = false;
                string tempDir = GlobalSumo.Settings.ProjectExtractPath;
                string projDataDir = "";
                // Draws random names under the extract folder until one does not exist yet; the
                // name is only checked here, not created.
                while (!projDirOK)
                {
                    projDataDir = Path.Combine(tempDir, Path.GetRandomFileName());
                    projDirOK = !Directory.Exists(projDataDir);
                }
                return projDataDir;
            }
            catch (Exception e)
            {
                // Any failure, such as Settings not being set yet, is logged and turned into an
                // empty string, which callers must test for.
                SumoLogger.LogException(e);
                return string.Empty;
            }
        }

        public static void SetGlobalSettings()
        {
            MixedSettingsMgr progSettings = new MixedSettingsMgr();
            if (CommandLineArguments.NoRegistry)
            {
                progSettings.LoadFromCommonSense();
            }
            else
            {
                progSettings.LoadFromRegistry();
            }

            BasicSettingsValidator validator = new BasicSettingsValidator();

            // The log folder is created and the logger opened before validation, so validation
            // messages can be written.
            SumoFileHandler.CreateLocalDirectory(progSettings.LogDirectory, false);
            // Each start gets its own log file named "sumo" plus the start time down to
            // milliseconds, so successive starts do not overwrite one another.
            SumoLogger.Init(Path.Combine(progSettings.LogDirectory, "sumo" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".log"));
            validator.Validate(progSettings);
            // Settings are stored only after validation passes; a failed check throws out of this
            // method and leaves them unset.
            Settings.SetSettings(progSettings);
            // Reports whichever file was last passed to LoadINI, even if that file did not exist.
            SumoLogger.LogDebug(LogCategory.SETUP, "Ini location: {0}", INIManager.Instance.LastLoadedFile);
        }

        public static void ReloadINI()
        {
            // With no override, the INI is read from the per-user application data folder; a
            // missing file leaves the current values unchanged.
            if (string.IsNullOrEmpty(CommandLineArguments.IniOverride))
            {
                INIManager.Instance.LoadINI(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21", "sumo.ini"));
            }
            else
            {
                INIManager.Instance.LoadINI(CommandLineArguments.IniOverride);
            }
        }

        #endregion
    }
}
