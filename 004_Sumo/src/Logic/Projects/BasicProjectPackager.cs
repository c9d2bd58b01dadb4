
/*
 * Packs a project folder into a zip archive, unpacks archives back into folders, and reads a
 * single preview image out of an archive. CreateArchive stores its inputs in fields and runs
 * thread_CreateArchive either directly or on a BackgroundWorker. That method reads those fields,
 * filters files by save type, retries failures, and reports through CreateArchiveFinished and
 * PackageStatus. ExtractArchive checks every entry path before extracting and reports progress
 * through zip_ExtractProgress, which uses the _lastentry and _projectevents fields that
 * ExtractArchive resets.
 */
namespace Sumo.Logic.Projects
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using Ionic.Zip;
    using Support.EventArguments;
    using Sumo.Support.DataManipulation;
    using Sumo.Support.Initialization;
    using Sumo.Support.Logging;
    using Sumo.Logic.Projects.V1;

    /// <summary>
    /// This class takes care of compressing and decompressing a folder in a zip file
    /// </summary>
    internal class BasicProjectPackager
    {
        Lock _lock = new Lock();
        /// <summary>
        /// Listeners receive a SaveEventArgs with the outcome. On a failure they can set its Retry
        /// flag to start another round of attempts.
        /// </summary>
        public Event<SaveEventArgs> CreateArchiveFinished = new Event<SaveEventArgs>(true);

        string _sourcePath;
        string _archivePath;
        SaveType _saveType;
        static string PASSWORD = "ZIP_PASSWORD_PLACEHOLDER";
        PackageStatus _status = PackageStatus.Succeeded;
        /// <summary>
        /// The entry count last reported as progress. Each extraction resets it, so progress
        /// restarts from zero.
        /// </summary>
        int _lastentry = 0;
        Sumo.Logic.Projects.V1.BasicProject _projectevents;

        public PackageStatus PackageStatus
        {
            get { return _lock.Protect(() => _status); }
            set { _lock.Protect(() => { _status = value; }); }
        }

        /// <summary>
        /// Creates archive of a project directory.
        /// </summary>
        /// <param name="sourcePath">Project directory path</param>
        /// <param name="archivePath">Archive path</param>
        /// <param name="onSameThread">If true, archive will be created on same thread. Torn otherwise</param>
        public void CreateArchive(string sourcePath, string archivePath, SaveType savetype, bool sameThread)
        {
            // The inputs are stored inside the Protect call. A same-thread save also runs the
            // whole zip inside it, while on the worker path the call returns once the worker has
            // started, and the worker reads the fields afterwards.
            _lock.Protect(() =>
            {
                _sourcePath = sourcePath;
                _archivePath = archivePath;
                _saveType = savetype;
                PackageStatus = PackageStatus.Packing;
                if (sameThread)
                    thread_CreateArchive();
                else
                {
                    BackgroundWorker bw = new BackgroundWorker();

                    bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                    bw.RunWorkerAsync();
                }
            });
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            thread_CreateArchive();
        }

        public void thread_CreateArchive()
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "ZIP Thread";
            
            bool retry = true;
            // Each round makes up to three attempts, 500 ms apart; the first success sets
            // Succeeded, raises the event and returns. After three failures the status becomes
            // Failed and the event reports false, and another round runs only if a listener set
            // Retry.
            while (retry)
            {
                retry = false;
                SumoLogger.LogInfo(LogCategory.SAVE, "Saving Sumo file to " + _archivePath);
                 // Try some times in case another program is reading the sumo file (or r programm is not closed)
                for (int number_of_tries = 0; number_of_tries < 3; number_of_tries++)
                {
                    try
                    {
                        using (ZipFile zip = new ZipFile())
                        {
                            zip.StatusMessageTextWriter = System.Console.Out;
                            zip.ParallelDeflateThreshold = -1; //bugfix 5684
                            DirectoryInfo di = new DirectoryInfo(_sourcePath);
                            // add files in root directory
                            foreach (FileInfo fi in di.GetFiles())
                            {
                                string fullname = fi.FullName;
                                // Holds the whole lowercased path, so the suffix checks are
                                // case-insensitive and also match compound endings such as
                                // systemstate.xml.
                                string extension = fullname.ToLowerInvariant();
                                // Full saves take every root file. All other save types first skip
                                // files with the suffixes listed next.
                                if (this._saveType == SaveType.Full)
                                    zip.AddFile(fi.FullName, "");
                                else if (extension.EndsWith(".obj") || extension.EndsWith(".gch") || extension.EndsWith(".cpp") || extension.EndsWith(".model.sumo")  || extension.EndsWith(".xml_old")  || extension.EndsWith(".h") || extension.EndsWith(".scs"))
                                    continue;
                                else
                                {
                                    // Normal saves take the remaining files, Email saves drop .dll
                                    // and .xml files except those ending in systemstate.xml, and
                                    // any other type keeps only systemstate.xml files.
                                    if (this._saveType == SaveType.Normal) //do not save settings on final save, they are loaded on the fly
                                        zip.AddFile(fi.FullName, "");
                                    else if (this._saveType == SaveType.Email && (!extension.EndsWith(".dll") && !extension.EndsWith(".xml")))
                                        zip.AddFile(fi.FullName, "");
                                    else if (extension.EndsWith("systemstate.xml"))
                                        zip.AddFile(fi.FullName, "");
                                }
                            }

                            // Only root-level files are added above. Attachments is the one
                            // subfolder packed, and it goes in recursively under the same name.
                            string attpath = Path.Combine(_sourcePath, "Attachments");
                            if (Directory.Exists(attpath))
                            {
                                zip.AddDirectory(attpath, "Attachments");
                            }

                            SumoLogger.LogInfo(LogCategory.SAVE, "Start zip");
                            zip.ParallelDeflateThreshold = -1; //bugfix 5684
                            //BUGFIX 2018-03-27: the archive is not always saved - the zip was done on the UI thread and not on the bw thread
                            zip.Save(_archivePath);
                            SumoLogger.LogInfo(LogCategory.SAVE, "Finished zip");
                            PackageStatus = PackageStatus.Succeeded;
                            CreateArchiveFinished.Invoke(this, new SaveEventArgs(true));
                            SumoLogger.LogInfo(LogCategory.SAVE, "Returning from zip");
                            return;
                        }
                    }
                    catch (Exception err)
                    {
                        // Any exception from building or writing the zip ends this attempt and is
                        // logged before the next one.
                        SumoLogger.LogInfo(LogCategory.SAVE, "Exception during saving");
                        SumoLogger.LogException(err);
                        Thread.Sleep(500);
                    }
                }
                SumoLogger.LogInfo(LogCategory.SAVE, "Save failed");
                PackageStatus = PackageStatus.Failed;
                var e = new SaveEventArgs(false);
                CreateArchiveFinished.Invoke(this, e);
                retry = e.Retry;
            }
        }

        /// <summary>
        /// Extracts a zip archive into a specified path
        /// </summary>
        /// <param name="sourceArchive">Zip archive</param>
        /// <param name="destinationPath">Extraction path</param>
        public bool ExtractArchive(string sourceArchive, string destinationPath, Sumo.Logic.Projects.V1.BasicProject projectevents)
        {
            try
            {
                bool result = false;
                using (ZipFile zip = ZipFile.Read(sourceArchive))
                {
                    zip.ParallelDeflateThreshold = -1; //bugfix 5684 
                    zip.Password = PASSWORD;
                    // The progress state belongs to this extraction and is read by
                    // zip_ExtractProgress while ExtractAll runs.
                    _lastentry = 0;
                    _projectevents = projectevents;
                    zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(zip_ExtractProgress);
                    // Every entry is checked before any is extracted, so an archive with one bad
                    // path writes nothing.
                    foreach (ZipEntry entry in zip)
                    {
                        if (!IsInsideFolder(destinationPath, entry.FileName))
                            throw new IOException("Archive entry '" + entry.FileName + "' points outside of the extraction path.");
                    }
                    zip.ExtractAll(destinationPath);
                    result = true;
                }
                return result;
            }
            catch (Exception err)
            {
                SumoLogger.LogException(err);
                return false;
            }
        }

        /// <summary>
        /// Resolves both paths to full form and compares prefixes, ignoring case. The added
        /// trailing separator stops C:\proj2\a from matching the root C:\proj, and an entry
        /// "..\x.txt" under C:\proj resolves to C:\x.txt and is rejected. An empty base means the
        /// current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        void zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // The handler can be called again with the same count, so an event is raised only when
            // the count has grown.
            if (e.EntriesExtracted > _lastentry)
            {
                try
                {
                    // Integer scaling onto the loading range: with an ExtractDataLength of 40, 5
                    // of 20 entries gives 5*40/20 = 10, which is added to ExtractDataStart.
                    if (_projectevents != null)
                        _projectevents.Ev_LoadingEvent(null, e.EntriesExtracted * Constants.Loading.ExtractDataLength / ((ZipProgressEventArgs)e).EntriesTotal + Constants.Loading.ExtractDataStart);
                    _lastentry = e.EntriesExtracted;
                }
                catch (Exception)
                {
                    //No solution, but seems this is thrown because fom thread colide - if not it should crash
                }
            }
        }


        /// <summary>
        /// Browses project archive and finds for a representative image of the project plant
        /// </summary>
        /// <param name="sourceArchive">Archive file</param>
        /// <returns>Preview image of watertreatment plant</returns>
        public static Image GetProjectImage(string sourceArchive)
        {
            try
            {
                // A random folder name gives each call its own extraction folder under "partial".
                string tempfolder = Path.GetRandomFileName();
                string tempPath = Path.Combine(GlobalSumo.Settings.ProjectExtractPath, "partial", tempfolder);
                SumoFileHandler.CreateLocalDirectory(tempPath, false);

                string entryname = Path.Combine(tempPath, "plant.png");
                if (SumoFileHandler.Exists(entryname))
                    SumoFileHandler.Delete(entryname);

                using (ZipFile zip = ZipFile.Read(sourceArchive))
                {
                    // Only the root entry named plant.png is extracted, and an existing copy is
                    // overwritten silently.
                    zip.ExtractSelectedEntries("plant.png", "", tempPath, ExtractExistingFileAction.OverwriteSilently);
                }
                if (SumoFileHandler.Exists(entryname))
                {
                    // Image.FromStream needs its stream for the image's lifetime in GDI+. The
                    // image is copied into a Bitmap so the stream can be closed here.
                    FileStream fs = new FileStream(entryname, FileMode.Open);
                    Image img;
                    using (Image src = Image.FromStream(fs))
                        img = new Bitmap(src);
                    fs.Close();
                    // A failure to delete the temporary folder is ignored because the image is
                    // already held in memory.
                    try
                    {
                        SumoFileHandler.DeleteDirectory(tempPath, true);
                    }
                    catch (Exception)
                    {
                        //wont handle
                    }
                    return img;
                }


            }
            catch (Exception err)
            {
                SumoLogger.LogException(err);
            }
            // Null is returned when the archive has no plant.png or when any step throws.
            return null;
        }

    }
}
