/*
 * Wraps the file and directory calls the program uses and adds a few rules on top of them. Init
 * loads a path-to-hash table from a tab-separated file, and IsOriginalFile checks files against
 * it. Other members decide which files to skip and which paths lie under the install directory.
 * SanitizeFileName keeps a process-wide record, so each distinct unsafe name maps to its own
 * numbered result. Most remaining members pass straight through to File and Directory, with Copy
 * and CreateLocalDirectory also adjusting attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
namespace Sumo.Support.Logging
{
    public static class SumoFileHandler
    {
        /// <summary>
        /// Maps a full file path to its recorded hash string; only Init fills it and IsOriginalFile
        /// reads it.
        /// </summary>
        private static CaselessDictionary<string> _data = new CaselessDictionary<string>();

        public static void Init(string installData)
        {
            // A missing install data file leaves the table empty, so IsOriginalFile then returns
            // false for every file.
            if (Exists(installData))
            {
                using (StreamReader sr = new StreamReader(installData))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Each line must contain a tab. The key is the text before the first tab
                        // and the value is the text up to the next tab. A line with no tab makes
                        // fields[1] throw, and a repeated key keeps the last value read.
                        var fields = line.Split('\t');
                        _data[fields[0]] = fields[1];
                    }
                }
            }
        }

        public static bool IsOriginalFile(FileInfo fi, string md5 = null)
        {
            var fileloc = fi.FullName;
            if (!_data.ContainsKey(fileloc))
                return false;
            // A caller that already has the hash passes it in, so the file is not read again.
            if (md5 != null)
                return _data[fileloc] == md5;
            return _data[fileloc] == DConv.MD5ofFile(fileloc);
        }

        public static void Delete(string path)
        {
            File.Delete(path);
        }

        public static void DeleteIfExists(string path)
        {
            if (Exists(path))
                Delete(path);
        }

        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static void Copy(string src, string dest, bool overwrite = true)
        {
            File.Copy(src, dest, overwrite);
            // Resets the copy's attributes to Normal, so a read-only or hidden flag carried over
            // from the source does not stay on the destination.
            var fi = new FileInfo(dest);
            fi.Attributes = FileAttributes.Normal;
        }

        public static FileStream Open(string filename, FileMode filemode, FileAccess fileaccess, FileShare fileshare)
        {
            return File.Open(filename, filemode, fileaccess, fileshare);
        }

        public static void Move(string src, string dest)
        {
            File.Move(src, dest);
        }

        public static void CreateLocalDirectory(string directory, bool throwException = false)
        {

            try
            {
                if (!DirectoryExists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                DirectoryInfo di = new DirectoryInfo(directory);
                di.Attributes &= ~FileAttributes.ReadOnly; // Remove read only property
            } catch(Exception ex)
            {
                // Failures are always logged, and they reach the caller only when throwException
                // is true.
                SumoLogger.LogException(ex);
                if (throwException)
                    throw;
            }
        }
        public static void DeleteDirectory(string directory, bool recursive)
        {
            Directory.Delete(directory, recursive);
        }

        /// <summary>
        /// Loads the file into a memory stream that stays open with the returned image, as GDI+
        /// images built from streams usually need it kept open.
        /// </summary>
        public static Image ImageFromFile(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var ms = new MemoryStream();
                fs.CopyTo(ms);
                // Rewinds the copy so Image.FromStream reads from the first byte; the file stream
                // itself is closed on return, so the file is not left locked.
                ms.Position = 0;
                return Image.FromStream(ms);
            }
        }

        public static bool IgnoreFile(FileInfo f)
        {
            if (f.Attributes.HasFlag(FileAttributes.Hidden))
                return true;

            if (f.Name.StartsWith("~")) // Microsoft office lock files
                return true;
            if (f.Name.StartsWith("._")) // Apple
                return true;

            return false;
        }

        public static bool ReadonlyLocation(string path)
        {
            // In trigger test mode, no path is treated as read-only.
            if (GlobalSumo.CommandLineArguments.TriggerTest) return false;
            // Both paths are lower-cased and given forward slashes so they compare as plain
            // prefixes, e.g. C:\Prog\Sumo\x matches an install path of c:/prog/sumo.
            path = path.ToLowerInvariant().Replace('\\', '/');
            var installpath = GlobalSumo.Settings.ProgramSettings.InstallPath.ToLowerInvariant().Replace('\\', '/');
            if (path.StartsWith(installpath))
                return true;

            return false;
        }


        /// <summary>
        /// For each sanitized name, lists the original names that produced it; a name's index in
        /// that list becomes its numeric suffix.
        /// </summary>
        private static Dictionary<string, List<string>> _sanitizedFileNames = new Dictionary<string, List<string>>();
        public static string SanitizeFileName(string filename)
        {
            var invalidfilenames = Path.GetInvalidFileNameChars();

            var chars = filename.ToCharArray();
            var allgoodchars = true;
            for (int i = 0; i < chars.Length; i++)
            {
                if (invalidfilenames.Contains(chars[i]))
                {
                    chars[i] = '_';
                    allgoodchars = false;
                }
            }

            // A name with no invalid characters comes back unchanged and gets no suffix.
            if (allgoodchars)
                return filename;

            var sanitizedname = new string(chars);
            // Example: "a//b" becomes "a__b" and returns "a__b0". A later "a/_b" returns "a__b1",
            // and "a//b" again still returns "a__b0".
            if (!_sanitizedFileNames.ContainsKey(sanitizedname))
            {
                _sanitizedFileNames.Add(sanitizedname, new List<string>());
                _sanitizedFileNames[sanitizedname].Add(filename);
                return sanitizedname + "0";
            }
            else
            {
                var version = _sanitizedFileNames[sanitizedname].IndexOf(filename);
                if (version >= 0)
                    return sanitizedname + version.ToString();
                else
                {
                    version = _sanitizedFileNames[sanitizedname].Count;
                    _sanitizedFileNames[sanitizedname].Add(filename);
                    return sanitizedname + version.ToString();
                }
            }
        }
    }
}
