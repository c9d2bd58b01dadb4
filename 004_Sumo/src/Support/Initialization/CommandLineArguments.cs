/*
 * Holds the startup options parsed from the command-line argument array; GlobalSumo keeps one
 * shared instance, which the rest of startup reads. ParseArguments walks the arguments once, left
 * to right. Flags set booleans, and options that take values consume the entries after them by
 * advancing the index. Several options are recognised only when -debug appears earlier in the
 * list. Otherwise they fall through and, like any unknown word, become OpenProject, where the last
 * such word wins.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.Support.Initialization
{
    class CommandLineArguments
    {
        public string OpenProject { get; set; }
        public bool NoModelOptions { get; set; }
        public bool DebugMode { get; set; }
        public bool TriggerTest { get; set; }
        public string SingleTest { get; set; }
        public bool HitNRun { get; set; }
        public string NoChange { get; set; }
        public string LicenseOverride { get; set; }
        public string IniOverride { get; set; }
        /// <summary>
        /// Stays an all-zero rectangle unless -size supplies one.
        /// </summary>
        public Rectangle MainRect { get; set; } = new Rectangle(0, 0, 0, 0);
        public FormWindowState MainWindowState { get; set; }
        public bool NoRegistry { get; set; }
        public bool TestHasSteady { get; set; }
        public bool SaveMSumo { get; set; }

        public void ParseArguments(string[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                string arg = args[i];
                if (string.IsNullOrEmpty(arg)) { continue; }

                if (arg == "-nomodeloptions") { NoModelOptions = true; }
                else if (arg == "-debug") { DebugMode = true; }
                else if (DebugMode && arg == "-triggertest") { TriggerTest = true; SingleTest = null; }
                else if (DebugMode && arg == "-singletest") { TriggerTest = true; i++; SingleTest = args[i]; }
                else if (arg == "-testwsteady") { TestHasSteady = true; }
                else if (DebugMode && arg == "-savemsumo") { SaveMSumo = true; }
                else if (DebugMode && arg == "-hitNrun") { HitNRun = true; }
                else if (DebugMode && arg == "-nochange") { i++; NoChange = args[i]; }
                else if (arg == "-noinstall") { NoRegistry = true; i++; LicenseOverride = args[i]; i++; IniOverride = args[i]; }
                else if (arg == "-size")
                {
                    // Reads five following integers: x, y, width, height, then the window state as
                    // a FormWindowState number; for example "-size 10 20 800 600 2" gives an
                    // 800x600 window at (10,20) in state Maximized.
                    MainRect = new Rectangle(Convert.ToInt32(args[i + 1]), Convert.ToInt32(args[i + 2]), Convert.ToInt32(args[i + 3]), Convert.ToInt32(args[i + 4]));
                    MainWindowState = (FormWindowState)Convert.ToInt32(args[i + 5]);
                    // Skips the five consumed values; the loop's ++i then moves past the last one.
                    i += 5;
                }
                else { OpenProject = arg; }
            }
        }
    }
}
