/*
 * Works out where a plant's related files are searched for and where its translated XML goes.
 * InitFrom derives a base directory from the plant file path, fills the search-path set from it
 * and sets DefaultOutputFile. AddSearchPaths can then add more existing directories.
 * GetFullFileName walks the search paths to find a unit's spreadsheet or .epc file, and
 * GetProcessCodePath hands back the first path. InitFrom has to run first and succeed, because the
 * set starts empty and only a successful InitFrom is sure to put at least one path in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utl;

namespace ProcessCodeTranslator
{
    internal class Configuration
    {
        internal const string SystemCodeFile = "systemcode";
        private const string OutputExtension = ".xml";

        internal string DefaultOutputFile;

        /// <summary>
        /// Returns null on success, or an SmtError with PathError and the given file name when no
        /// base directory can be found. A rooted path and a relative path lead to different base
        /// directories and different search paths.
        /// </summary>
        internal IError InitFrom(string plantFileName)
        {
            string baseDir = "";

            // Any exception from the path APIs is swallowed. baseDir then stays empty, so the
            // PathError branch below reports the problem instead of the exception escaping.
            try
            {
                if (Path.IsPathRooted(plantFileName))
                {
                    // For a rooted path the base is the grandparent of the file. For example,
                    // C:\Plants\Demo\plant.xlsx gives C:\Plants\Demo from GetParent, then
                    // C:\Plants from Parent. A file too close to the drive root has no such parent
                    // and yields null.
                    baseDir = Directory.GetParent(plantFileName).Parent?.FullName;
                }
                else
                {
                    baseDir = Path.GetDirectoryName(Path.GetFullPath(plantFileName));
                }
            }
            catch
            {
            }

            // This covers both a swallowed exception (still "") and a missing grandparent (null).
            if (String.IsNullOrEmpty(baseDir))
            {
                return new SmtError { Code = SmtError.PathError, MessageArgs = new object[] { plantFileName } };
            }
            else
            {
                // The first result of this lookup will become the "digest directory".
                if (Path.IsPathRooted(plantFileName))
                {
                    // These fixed subfolders of the base directory are searched in the order
                    // added.
                    SearchPaths.Add(Path.Combine(baseDir, "Process units"));
                    SearchPaths.Add(Path.Combine(baseDir, "Model base"));
                    SearchPaths.Add(Path.Combine(baseDir, "System files"));

                    // Some plant files has Process Units located in this subdirectory
                    SearchPaths.Add(Path.Combine(baseDir, "Plant classes"));

                }
                else
                {
                    // A relative plant path uses only the folder that holds the file once it is
                    // resolved against the current directory.
                    SearchPaths.Add(baseDir);
                }

                // The output file sits in the base directory and reuses the plant file's name with
                // .xml. For example, C:\Plants\Demo\plant.xlsx gives C:\Plants\plant.xml.
                DefaultOutputFile = Path.Combine(baseDir, Path.GetFileNameWithoutExtension(plantFileName)) + OutputExtension;

                return null;
            }
        }

        /// <summary>
        /// Builds the file name from the type: ProcessUnit adds .xlsx, Model adds .xlsm, and
        /// Invalid uses unitName as given. Each existing search path is searched recursively, first
        /// for that name and then for unitName.epc. The first hit wins, and null is returned when
        /// nothing matches anywhere. For example, "Tank" as a ProcessUnit is looked up as
        /// "Tank.xlsx", then as "Tank.epc".
        /// </summary>
        internal string GetFullFileName(string unitName, SumoFileType fileType)
        {
            string fileName = unitName;

            switch (fileType)
            {
                case SumoFileType.ProcessUnit:
                    fileName = unitName + ".xlsx";
                    break;
                case SumoFileType.Model:
                    fileName = unitName + ".xlsm";
                    break;
            }

            foreach (string searchPath in SearchPaths)
            {
                // Search paths that no longer exist are skipped, not treated as errors.
                if (!Directory.Exists(searchPath))
                {
                    continue;
                }

                string[] foundFiles;

                // Look for filename
                foundFiles = Directory.GetFiles(searchPath, fileName, SearchOption.AllDirectories);
                if (foundFiles.Length > 0)
                {
                    return foundFiles[0];
                }

                // Look for filename.epc
                foundFiles = Directory.GetFiles(searchPath, unitName + ".epc", SearchOption.AllDirectories);
                if (foundFiles.Length > 0)
                {
                    return foundFiles[0];
                }
            }

            return null;
        }

        /// <summary>
        /// A set, so a directory added by both InitFrom and AddSearchPaths is stored once.
        /// </summary>
        private HashSet<string> SearchPaths = new HashSet<string>();
        /// <summary>
        /// Returns the first search path. That is the base folder for a relative plant file, or its
        /// "Process units" subfolder for a rooted one.
        /// </summary>
        internal string GetProcessCodePath()
        {
            //Code location should be so that digest is found
            return SearchPaths?.First();
        }

        /// <summary>
        /// Invalid is the default value. GetFullFileName adds no extension for it.
        /// </summary>
        internal enum SumoFileType
        {
            Invalid = 0,
            ProcessUnit,
            Model
        }

        /// <summary>
        /// A null or empty set is ignored. Directories that don't exist when this is called are
        /// dropped for good, not kept for later.
        /// </summary>
        internal void AddSearchPaths(ISet<string> searchPathEntries)
        {
            if (searchPathEntries == null || searchPathEntries.Count == 0)
            {
                return;
            }

            foreach (var searchPath in searchPathEntries)
            {
                if (Directory.Exists(searchPath))
                {
                    this.SearchPaths.Add(searchPath);
                }
            }
        }
    }
}
