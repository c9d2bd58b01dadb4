/*
 * Describes one autosave file of a project and manages it on disk. The constructor builds a fresh
 * descriptor for a new save from the current time and the AutoSave_Type and AutoSave_Directory
 * settings. RestoreInfosFromDirectory instead rebuilds descriptors from files already in that
 * directory by parsing their names. Both use the same name shape, project.timestamp.extension,
 * where the extension encodes the SaveType. Delete and Rename act on FileName and report failure
 * as false instead of throwing.
 */
using System;
using Sumo.Support.Logging;
using Sumo.Logic.Projects;
using Sumo.Support.Initialization;
using System.Collections.Generic;
using System.IO;

namespace Sumo.Support.DataManipulation
{
    class AutoSaveInfo
    {
        public string FileName { get; private set; }
        public string Name { get; private set; }
        public string DateString { get; private set; }
        public string Extension { get; private set; }
        public SaveType SaveType { get; private set; }
        public DateTime TimeStamp { get; private set; }

        /// <summary>
        /// Unknown or missing AutoSave_Type values keep the Normal type and the sumo extension;
        /// only "debug" and "email" switch them.
        /// </summary>
        public AutoSaveInfo(string name)
        {
            Name = name;
            SaveType = SaveType.Normal;
            Extension = "sumo";
            switch (INIManager.Instance.Value("AutoSave_Type"))
            {
                case "debug":
                    SaveType = SaveType.Debug;
                    Extension = "dsumo";
                    break;
                case "email":
                    SaveType = SaveType.Email;
                    Extension = "msumo";
                    break;
            }

            DateTime now = DateTime.Now;
            // Zero-padding every part after the year keeps the names fixed in shape and sortable
            // as text; a save at 9:05:03 ends in _09_05_03. The string holds no dots, which
            // RestoreInfosFromDirectory relies on when it splits a file name.
            DateString = string.Format("{0}_{1}_{2}_{3}_{4}_{5}", now.Year, now.Month.ToString("D2"), now.Day.ToString("D2"), now.Hour.ToString("D2"), now.Minute.ToString("D2"), now.Second.ToString("D2"));
            TimeStamp = now;
            FileName = Path.Combine(INIManager.Instance.Value("AutoSave_Directory"), string.Format("{0}.{1}.{2}", Name, DateString, Extension));
        }

        /// <summary>
        /// Returns an empty list if nothing matches. On any exception it logs the exception and
        /// returns the entries gathered so far. TimeStamp comes from the file's last write time,
        /// not from the parsed date string.
        /// </summary>
        public static List<AutoSaveInfo> RestoreInfosFromDirectory(string projectname)
        {
            List<AutoSaveInfo> infos = new List<AutoSaveInfo>();
            try
            {
                // Creates the directory if needed, because DirectoryInfo.GetFiles throws when the
                // directory does not exist.
                SumoFileHandler.CreateLocalDirectory(INIManager.Instance.Value("AutoSave_Directory"), false);
                DirectoryInfo dir = new DirectoryInfo(INIManager.Instance.Value("AutoSave_Directory"));
                foreach (FileInfo file in dir.GetFiles(projectname + ".*"))
                {
                    // Strips the project name and the following dot, so for project Plant the file
                    // Plant.x.msumo leaves x.msumo.
                    string date = file.Name.Substring(projectname.Length + 1);
                    if (string.IsNullOrWhiteSpace(date))
                        continue;

                    string[] filenameparts = date.Split('.');
                    // Requires exactly one dot in the remainder. When restoring Plant, files of a
                    // project named Plant.v2, such as Plant.v2.stamp.sumo, split into three parts
                    // and are skipped.
                    if (filenameparts.Length != 2)
                        continue;
                    
                    // The time-based name and the settings-based type set by the constructor are
                    // overwritten below with values taken from the actual file.
                    AutoSaveInfo info = new AutoSaveInfo(projectname);
                    info.FileName = file.FullName;
                    info.DateString = filenameparts[0];
                    info.Extension = filenameparts[1];
                    switch (info.Extension)
                    {
                        case "dsumo":
                            info.SaveType = SaveType.Debug;
                            break;
                        case "msumo":
                            info.SaveType = SaveType.Email;
                            break;
                        default:
                            info.SaveType = SaveType.Normal;
                            break;
                    }
                    info.TimeStamp = file.LastWriteTime;
                    infos.Add(info);
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
            }

            return infos;
        }

        /// <summary>
        /// Returns false on any exception and leaves FileName unchanged.
        /// </summary>
        public bool Delete()
        {
            try
            {
                SumoFileHandler.Delete(FileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Name and FileName are changed before the move is attempted, so they hold the new values
        /// even when the move throws and false is returned. The new path is rebuilt in
        /// AutoSave_Directory and keeps the existing DateString and Extension.
        /// </summary>
        public bool Rename(string name)
        {
            string oldfilename = FileName;
            Name = name;
            FileName = Path.Combine(INIManager.Instance.Value("AutoSave_Directory"), string.Format("{0}.{1}.{2}", Name, DateString, Extension));
            try
            {
                SumoFileHandler.Move(oldfilename, FileName);
                return true;
            }
            catch (Exception)
            {              
                return false;
            }
        }
    }
}
