/*
 * Clears temporary data, but only when no other program process appears to be running. It empties
 * and recreates the project extract directory, then removes log files older than three days. Each
 * step logs its failures instead of throwing, so one locked file does not stop the rest.
 */
using System;
using System.Diagnostics;
using System.IO;
using Sumo.Support.Initialization;
namespace Sumo.Support.Logging
{
    internal static class TmpCleaner
    {
        /// <summary>
        /// Any other process whose lower-cased name starts with "sumo" or "eqps" counts as running,
        /// except the three names listed below.
        /// </summary>
        private static bool CheckSumoRunning()
        {
            var procs = Process.GetProcesses();
            var currproc = Process.GetCurrentProcess();
            foreach (var p in procs)
            {
                if (p.Id != currproc.Id)
                {
                    var procname = p.ProcessName.ToLowerInvariant();
                    if (procname.StartsWith("sumo") || procname.StartsWith("eqps"))
                    {
                        if (procname.ToLowerInvariant() != "sumo network license server" && procname.ToLowerInvariant() != "sumo network license service" && procname.ToLowerInvariant() != "sumoinstaller")
                            return true;
                    }
                }
            }
            return false;
        }

        public static void Execute()
        {
            try
            {
                if (!CheckSumoRunning())
                {
                    CleanDirectory(GlobalSumo.Settings.ProjectExtractPath);
                    // The cutoff is three days before now: a run at noon on the 10th deletes logs
                    // last written before noon on the 7th.
                    DeleteOlder(GlobalSumo.Settings.ProgramSettings.LogDirectory, DateTime.Now.Subtract(new TimeSpan(3, 0, 0, 0)));
                }
            }
            catch(Exception ex)
            {
                SumoLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Works depth-first, clearing subfolders before this folder's files. Each file's read-only
        /// flag is cleared before deleting it, and a file that still fails is logged and skipped.
        /// Folders are left for DeleteDirectory.
        /// </summary>
        private static void CleanDirectory_Rec(DirectoryInfo dir)
        {
            foreach (var d in dir.GetDirectories())
                CleanDirectory_Rec(d);

            foreach (var f in dir.GetFiles())
            {
                try
                {
                    f.IsReadOnly = false;
                    SumoFileHandler.Delete(f.FullName);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                }
               
            }
        }

        private static void CleanDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir)) 
                {
                    CleanDirectory_Rec(new DirectoryInfo(dir));
                    // The emptied tree is then removed as a whole and recreated empty.
                    SumoFileHandler.DeleteDirectory(dir,recursive: true);
                }
                SumoFileHandler.CreateLocalDirectory(dir, true);
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
                // After a failure, still tries to recreate the folder; an error here escapes to
                // Execute, which logs it.
                SumoFileHandler.CreateLocalDirectory(dir, true);
            }

        }

        private static void DeleteOlder(string dir, DateTime date)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    // A missing log folder is created and nothing is deleted.
                    SumoFileHandler.CreateLocalDirectory(dir, false);
                    return;
                }
                DirectoryInfo d = new DirectoryInfo(dir);
                // Only files directly in the folder are checked, by last write time.
                foreach (var fi in d.GetFiles())
                {
                    if (fi.LastWriteTime < date)
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch (Exception ex)
                        {
                            SumoLogger.LogException(ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                SumoLogger.LogException(ex);
            }
        }
    }
}
