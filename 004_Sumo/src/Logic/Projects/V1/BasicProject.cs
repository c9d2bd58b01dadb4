/*
 * Keeps one project's data folder, file paths and dirty state, and drives creating, opening,
 * saving and deleting that data. Create and Open both run InitProject to bind a WorkingTable; Open
 * then loads through a BasicProjectSerializer, and Save hands off to another one, either inline or
 * with a completion callback. Paths come from ProjectDataPath, or from AutoSaveProjectDataPath
 * while the _autosave flag from the last Save is set. Project and plant dirty state is found by
 * comparing stored command references with the undo manager's last executed command in each
 * context. ClearFolder deletes the data folder on Close and Dispose.
 */
using System;
using System.IO;
using System.Threading;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using System.IO.Compression;
using Sumo.SumoExport;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Projects.V1
{
    internal class BasicProject : BasicProjectPackager, IDisposable
    {
        #region Protected fields
        /// <summary>
        /// Placeholder command stored in _lastsaved or _lastbuilt to force a "modified" result, as
        /// long as the undo manager never returns this same instance.
        /// </summary>
        protected ICommand _dummy = new DummyCommand();
        private string _name = "";
        #endregion

        #region Properties
        public string Name { 
            get { return _name; }
            // The incoming name is passed through AutosaveSuffix.Replace with an empty replacement
            // before it is stored.
            set { _name = Constants.Loading.AutosaveSuffix.Replace(value, ""); }
        }
        public float HorizontalSplitterPercentagle { get; set; }
        public float VerticalSplitterPercentagle { get; set; }
        public string SumoFilePath
        {
            get
            {
                return _sumoFilePath;
            }
            set
            {
                _sumoFilePath = value;
                // Setting the path also overwrites Name with the file name minus its extension, so
                // set Name afterwards if it must differ.
                Name = Path.GetFileNameWithoutExtension(_sumoFilePath);
            }
        }
        public bool EncryptedPlantwide { get; set; }
        public string GetSumoProjectFilePath()
        {
            // The autosave flag is left over from the most recent Save call, so after an autosave
            // these getters keep pointing at the autosave folder until a normal Save resets it.
            return Path.Combine(_autosave ? AutoSaveProjectDataPath : ProjectDataPath, "sumoproject.proj");
        }
        public string GetPlantFilePath()
        {
            return Path.Combine(_autosave ? AutoSaveProjectDataPath : ProjectDataPath, "sumoproject.plant");
        }

        public string ModelXmlPath { get { return Path.Combine(ProjectDataPath, "sumoproject.xml"); } }
        public string ModelDllPath { get { return Path.Combine(ProjectDataPath, "sumoproject.dll"); } }
        /// <summary>
        /// The Invariant variant always uses ProjectDataPath, ignoring the autosave flag; the
        /// extension depends on EncryptedPlantwide, so flipping that flag changes which file is
        /// addressed.
        /// </summary>
        public string GetPlantWideCodeFilePathInvariant() { return Path.Combine(ProjectDataPath, EncryptedPlantwide ? "plantwide.epc" : "plantwide.xlsx"); }
        public string GetPlantWideCodeFilePath() { return Path.Combine(_autosave ? AutoSaveProjectDataPath : ProjectDataPath, EncryptedPlantwide ?  "plantwide.epc" : "plantwide.xlsx"); }

        public string GetSystemStatesPathInvariant(string mode)
        {
            switch (mode)
            {
                case "dynamic": return Path.Combine(ProjectDataPath, "lastdynamicrun.ss");
                case "steady": return Path.Combine(ProjectDataPath, "laststeadyrun.ss");
                case "algebraic": return Path.Combine(ProjectDataPath, "lastalgebraicrun.ss");
                // "any" returns whichever of the two state files exists, or the newer one if both
                // do; a tie in write time returns the dynamic file, and if neither exists the
                // steady path is returned anyway. Unknown modes fall through to an empty string.
                case "any":
                    {
                        var dynamicSysState = Path.Combine(ProjectDataPath, "lastdynamicrun.ss");
                        var steadySysState = Path.Combine(ProjectDataPath, "laststeadyrun.ss");
                        if (!SumoFileHandler.Exists(dynamicSysState))
                            return steadySysState;
                        if (!SumoFileHandler.Exists(steadySysState))
                            return dynamicSysState;
                        var lastDynamicWrite = new FileInfo(steadySysState).LastWriteTime;
                        var lastSteadyWrite = new FileInfo(dynamicSysState).LastWriteTime;
                        // lastDynamicWrite holds the steady file's time, so this picks the steady
                        // file only when it was written strictly later.
                        return lastDynamicWrite > lastSteadyWrite ? steadySysState : dynamicSysState;
                    }
            }
            return "";
        }
        public BasicResultsData Results { get; set; }
        public WorkingTable Plant { get; set; }
        public BasicEnvironment Environment { get { return _env; } }
        public string SystemCodeMD5Check { get; set; }
        #endregion

        public bool IsProjectModified
        {
            get
            {
                // Dirty state is a reference comparison: the project counts as saved only while
                // the last executed project-modifying command is the same object that was recorded
                // at save time. Two nulls, meaning nothing executed since a null _lastsaved, count
                // as unmodified.
                var lastexeced = UndoManager.Instance.GetLastExecutedInContext(Constants.UndoManager.ProjectModifyingCommand);
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, string.Format("Last saved: {0}\nLast executed: {1}", _lastsaved == null ? "(null)" : _lastsaved.Message(), lastexeced == null ? "(null)" : lastexeced.Message()));
                // Changed notes force a save even when no undoable command has run.
                if (Environment.PlantSetup.NotesChanged) // notes modified
                {
                    SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "Notes changed, save required");
                    return true;
                }
                if (_lastsaved != lastexeced)
                {
                    SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "Save required");
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    // Storing the dummy makes the comparison in the getter fail, marking the
                    // project modified.
                    _lastsaved = _dummy;
                    return;
                }
                // Marking as saved records the current last command and also clears the notes
                // flag, so both sources of dirtiness are reset together.
                _lastsaved = UndoManager.Instance.GetLastExecutedInContext(Constants.UndoManager.ProjectModifyingCommand);
                Environment.PlantSetup.NotesChanged = false;
            }
        }

        public bool IsPlantModified
        {
            get
            {
                // Same reference test as IsProjectModified, but against the plant-modifying
                // context and the command recorded at the last build.
                return _lastbuilt != UndoManager.Instance.GetLastExecutedInContext(Constants.UndoManager.PlantModifyingCommand);
            }
            set
            {
                if (value)
                {
                    _lastbuilt = _dummy;
                    return;
                }
                _lastbuilt = UndoManager.Instance.GetLastExecutedInContext(Constants.UndoManager.PlantModifyingCommand);
            }
        }

        public Event PlantModified = new Event(false);
        public Event<ProgressEventArgs> LoadingEvent = new Event<ProgressEventArgs>(false);
        public Event<SaveEventArgs> SaveFinished = new Event<SaveEventArgs>(false);

        #region IO
        public string ProjectDataPath { get; set; }
        public BasicProjectErrorManager ErrorManager { get; protected set; }
        public string Version { get; protected set; }
        public ProtoEngine Engine { get { return _env.Engine; } }
        public string PlantwideMD5 { get; set; }
        public string AutoSaveProjectDataPath { get; set; }
        public string AutoSaveFilePath { get; set; }
        public void Ev_LoadingEvent(string msg, int progress)
        {
            LoadingEvent.Invoke(this, new ProgressEventArgs(msg, progress));
        }
        #endregion
        
        protected string _sumoFilePath;
        protected BasicEnvironment _env;
        protected ICommand _lastsaved;
        protected ICommand _lastbuilt;
        protected BasicProjectSerializer _saver;
        protected bool _autosave;

        public BasicProject(BasicEnvironment env)
            : base()
        {
            Version = "1";
            HorizontalSplitterPercentagle = INIManager.Instance.GetFloat("Default_HSplitter");
            VerticalSplitterPercentagle = INIManager.Instance.GetFloat("Default_VSplitter");
            // Starting from null means a project with no executed project-modifying command
            // reports as unmodified.
            _lastsaved = null;
            _env = env;
        }

        public void OnPlantModified()
        {
            // Any loaded model is unloaded before listeners are told the plant changed.
            if (Engine.IsModelLoaded)
                Engine.UnloadModel();
            PlantModified.Invoke(this, EventArgs.Empty);
        }

        public virtual bool Create(string name, string projectDataPath, BasicProjectErrorManager errorManager)
        {
            SumoFilePath = string.Empty;
            Name = name;
            ErrorManager = errorManager;
            // InitProject runs before ProjectDataPath is assigned, so it must not depend on the
            // data path.
            InitProject();

            if (string.IsNullOrEmpty(projectDataPath))
                ProjectDataPath = GlobalSumo.GenerateProjectDataDirectory();
            else
                ProjectDataPath = projectDataPath;

            // If the chosen folder already exists, its contents are deleted here before it is
            // recreated.
            CreateFolderStructure(this);
            
            return true;
        }
        protected virtual void InitProject()
        {
            if (_env == null)
                Plant = new WorkingTable(null);
            else
                Plant = _env.WorkingTable;
            // Without an environment a standalone WorkingTable is made; otherwise the
            // environment's shared table is reset for this project.
            Plant.NewDocument(this);
            Results = new BasicResultsData();
        }
        public virtual bool Exists(string projectFilePath)
        {
            if(string.IsNullOrEmpty(projectFilePath))
                return false;
            return SumoFileHandler.Exists(projectFilePath);
        }
        public virtual bool Open(string projectFilePath, BasicEnvironment env, BasicProjectErrorManager errorManager)
        {
            if (string.IsNullOrEmpty(projectFilePath))
                return false;

            if (!Exists(projectFilePath))
                return false;

            _env = env;
            // Name is set twice, here and again by the SumoFilePath setter, with the same
            // file-name-without-extension value.
            Name = Path.GetFileNameWithoutExtension(projectFilePath);
            SumoFilePath = projectFilePath;

            ErrorManager = errorManager;
            
            Ev_LoadingEvent("Initializing project", Constants.Loading.InitializeProject);
            // The plant and results must exist before the serializer fills them.
            InitProject();

            if (!OpenWithLoader(projectFilePath,_env))
                return false;

            return true;
        }

        protected virtual bool OpenWithLoader(string projectFilePath, BasicEnvironment env)
        {
            var loader = new BasicProjectSerializer(this, env);
            if (!loader.Load(this))
                return false;
            return true;
        }
        public string GetSavingPath()
        {
            return _autosave ? AutoSaveProjectDataPath : ProjectDataPath;
        }
        public virtual bool Save(BasicEnvironment env, SaveType savetype, bool onSameThread, bool autosave)
        {
            _autosave = autosave;
            // The plant image is written into the save folder before serialization starts, so it
            // is produced on the calling thread even for background saves.
            ReportProject.ExportPlantImage(this, Path.Combine(GetSavingPath(), "plant.png"), false, 300, ReportProject.PlantImageType.Normal);

            _saver = new BasicProjectSerializer(this,env);
            if (!onSameThread)
            {
                // For background saves, completion is reported through _saver_SaveFinished; the
                // serializer stays referenced in _saver until that handler lets go of it.
                _saver.SaveFinished.RegisterProject(_saver_SaveFinished);
            }
            var res = _saver.Save(this,savetype,onSameThread, autosave);
            if (onSameThread)
            {
                _saver = null;
                // On the same thread the result is known immediately, so the serializer is dropped
                // and SaveFinished is raised here with the return value.
                SaveFinished.Invoke(this, new SaveEventArgs(res));
            }
            autosave = false;
            return res;
        }

        private void _saver_SaveFinished(object sender, Support.EventArguments.SaveEventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.SAVE, "_saver_SaveFinished: {0} {1}", e.Succeed, e.Retry);
            SaveFinished.Invoke(this, e);
            // The project's SaveFinished is raised for every report, including failed attempts
            // that will be retried; only on success or a final failure is the handler removed and
            // the serializer released.
            if (e.Succeed || !e.Retry)
            {
                _saver.SaveFinished.Unregister(_saver_SaveFinished);
                _saver = null;
            }
        }

        public virtual void Close()
        {
            // Close deletes the whole project data folder.
            ClearFolder(ProjectDataPath);
        }
        public virtual void Clear()
        {
        }


        public virtual void CreateFolderStructure(BasicProject project)
        {
            if (Directory.Exists(project.ProjectDataPath))
            {
                ClearFolder(project.ProjectDataPath);
            }
            try
            {
                SumoFileHandler.CreateLocalDirectory(project.ProjectDataPath, true);
            }
            catch (Exception ex)
            {
                // Any creation failure is rethrown as ApplicationException naming the folder and
                // project, with the original as inner exception.
                throw new ApplicationException(string.Format("Unable to create project structure in '{0}' for project '{1}'.", project.ProjectDataPath, project.Name), ex);
            }
        }

        public virtual void SetProjectDataPath(string projectDataPath)
        {
            ProjectDataPath = projectDataPath;
        }

        public virtual void SetPlantWideCodeFile(string filePath)
        {
            // A null, empty or missing source leaves the copied file and PlantwideMD5 unchanged.
            if (string.IsNullOrEmpty(filePath))
                return;
            if (!SumoFileHandler.Exists(filePath))
                return;
            try
            {
                SumoFileHandler.Copy(filePath, GetPlantWideCodeFilePathInvariant(), true);
                // The hash is taken from the source file and kept alongside the copy.
                PlantwideMD5 = DConv.MD5ofFile(filePath);
            }
            catch (Exception e)
            {
                SumoLogger.LogError(LogCategory.PROJECT, "Error while copying plant wide code file from: " + filePath + " to " + GetPlantWideCodeFilePathInvariant() + ". Reason: " + e.Message);
                SumoLogger.LogException(e);
                // A failed copy or hash clears PlantwideMD5 and is logged rather than thrown.
                PlantwideMD5 = "";
            }
        }

        public static void ClearFolder(string path)
        {
            var retry = 0;
            // Moving the working directory to the install path keeps the process from sitting
            // inside the folder being deleted, which Windows would block.
            Directory.SetCurrentDirectory(GlobalSumo.Settings.ProgramSettings.InstallPath);
            // Up to three delete attempts: success sets retry to 999 to leave the loop, a missing
            // folder exits at once, and each failure is logged and followed by a 100 ms pause,
            // including the last one. Errors are never thrown to the caller.
            while (retry < 3)
            {
                try
                {
                    if (!Directory.Exists(path))
                        break;
                    SumoFileHandler.DeleteDirectory(path, true);
                    retry = 999;
                }
                catch (Exception e)
                {
                    SumoLogger.LogException(e);
                    retry++;
                    if (retry < 3)
                    {
                        SumoLogger.LogDebug(LogCategory.PROJECT, "Close project failed. Retry (" + retry + ") in 0.1 sec");
                    }
                    else
                    {
                        SumoLogger.LogDebug(LogCategory.PROJECT, "Close project failed. No more retries");
                    }
                    Thread.Sleep(100);
                }

            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Finalization is suppressed because cleanup already ran here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

	    protected virtual void Dispose(bool disposing)
	    {
            // The _disposed flag makes repeated Dispose calls harmless; the data folder is only
            // deleted on the explicit disposing path.
            if (!_disposed)
            {
                if (disposing)
                {
                   ClearFolder(ProjectDataPath);
                }
                _disposed = true;
            }
	    }
        private bool _disposed;
        #endregion
    }
}
