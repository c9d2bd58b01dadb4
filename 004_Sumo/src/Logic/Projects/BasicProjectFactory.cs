/*
 * Creates, opens, saves and closes projects on behalf of the environment. Opening extracts the
 * archive into the project's data folder through the packager, replaces a plant-wide code file
 * that matches a known checksum with the class template, and then lets the project load itself.
 * Each project created or opened successfully is remembered so that Clear can wipe its extracted
 * folder. Errors from create and open go to the error manager, which Create empties first.
 */
namespace Sumo.Logic.Projects
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Support.Initialization;
    using Support.Conversion;
    using Support.DataManipulation;
    using Sumo.Support.Logging;
    using Sumo.Logic.Projects.V1;
    internal class BasicProjectFactory
    {
        BasicProjectPackager _packager = new BasicProjectPackager();
        BasicProjectErrorManager _basicProjectErrorManager;

        /// <summary>
        /// This stores those of projects actually extracted from compressed sumo files.
        /// This is needed because of the newly added feature - auto save.
        /// User may want to discard the modifications on project after it is opened.
        /// The class object and the data extracted should be backed up in the first time the project is opened.
        /// </summary>
        List<BasicProject> _extractedProjects = new List<BasicProject>();

        public BasicEnvironment Environment { get; private set; }
        /// <summary>
        /// The setter goes through SetProjectErrorManager, so later Create and Open calls report
        /// into whichever manager is set at that time.
        /// </summary>
        public BasicProjectErrorManager ProjectErrorManager
        { get { return _basicProjectErrorManager; } set { SetProjectErrorManager(value); } }

        public string DefaultProjectVersion { get; set; }

        public BasicProjectFactory(BasicEnvironment environment)
        {
            Environment = environment;
            _basicProjectErrorManager = new BasicProjectErrorManager();
        }

        /// <summary>
        /// Builds a project of the default version and lets it initialise itself under the given
        /// name. It then registers the project for cleanup and makes it the environment's current
        /// project. A failed initialisation throws IOException.
        /// </summary>
        public virtual BasicProject Create(string name)
        {
            _basicProjectErrorManager.Clear();
            BasicProject project = CreateDefaultProject();
            if (project == null)
                return null;

            if (!project.Create(name, null, _basicProjectErrorManager))
                throw new IOException("Project can not be properly created.");

            _extractedProjects.Add(project);
            this.Environment.SetProject(project);
            return project;
        }

        /// <summary>
        /// Returns null after raising a final "Load aborted" event when the file is missing,
        /// extraction fails or the project's own Open fails. On success it returns the object
        /// passed in, now filled from the archive, and registers it for cleanup; unlike Create, it
        /// does not set it as current here.
        /// </summary>
        public virtual BasicProject Open(string projectFilePath, BasicProject projectforloading)
        { 
            if (!SumoFileHandler.Exists(projectFilePath))
            {
                projectforloading.Ev_LoadingEvent("Load aborted", Constants.Loading.LoadingFinished);
                return null;
            }

            BasicProject project = Load(projectFilePath, projectforloading);
            if (project == null)
            {
                SumoLogger.LogError(LogCategory.PROJECT, "Error during instantiate project");
                if (projectforloading != null) projectforloading.Ev_LoadingEvent("Load aborted", Constants.Loading.LoadingFinished);
                return null;
            }
            
            if (!project.Open(projectFilePath, this.Environment, _basicProjectErrorManager))
            {
                if (projectforloading != null) projectforloading.Ev_LoadingEvent("Load aborted", Constants.Loading.LoadingFinished);
                return null;
            }
            _extractedProjects.Add(project);
            return project;
        }

        
        /// <summary>
        /// Extracts into the data path that the given project already holds, runs the template
        /// check and returns that same object. Null means extraction failed.
        /// </summary>
        protected virtual BasicProject Load(string projectFilePath, BasicProject projectforloading)
        {
            projectforloading.Ev_LoadingEvent("Generating Project directory", Constants.Loading.CreateProjectDirectory);
            string directory = projectforloading.ProjectDataPath;
                       
            projectforloading.Ev_LoadingEvent("Extracting data", Constants.Loading.ExtractDataStart);
            if (!this._packager.ExtractArchive(projectFilePath, directory, projectforloading))
                return null;
            string pname = Path.GetFileNameWithoutExtension(projectFilePath);
            Sumo.Logic.Projects.V1.BasicProject project = projectforloading;
                        
            HackToChangeOldPlantWideTemplate(project, project.GetPlantWideCodeFilePathInvariant());
            projectforloading.Ev_LoadingEvent("Setting Data path", Constants.Loading.SetDataPath);
            project.SetProjectDataPath(directory);
            // Plant-wide code counts as encrypted unless its file is absent after extraction and
            // the template step.
            project.EncryptedPlantwide = true;
            if (!File.Exists(project.GetPlantWideCodeFilePathInvariant()))
              project.EncryptedPlantwide = false;
            return project;
        }

        private void HackToChangeOldPlantWideTemplate(BasicProject project, string filename)
        {
            if (!SumoFileHandler.Exists(filename))
                return;
            string textToTest = DConv.MD5ofFile(filename);
            FileInfo info = new FileInfo(filename);
            long fileSize = info.Length;

            // The file is removed only when both its MD5 and its byte length equal one of the five
            // pairs listed. Any other plant-wide file is kept.
            bool fileSizeAndContentMatch =
                (textToTest == "77d8a3b2b5a65249685545112efb844f" && fileSize == 14066)
                || (textToTest == "6162582eb8902ba3ea2f1149f61f6bca" && fileSize == 11533)
                || (textToTest == "1d60c41cf43deb6e44ab2dc2674a669a" && fileSize == 15341)
                || (textToTest == "e03c064743976ec2eb6f6bfe8868a55c" && fileSize == 11992)
                || (textToTest == "db86adba476c4ac2d83f0a8251033c75" && fileSize == 12026);
            if (fileSizeAndContentMatch)
            {
                SumoFileHandler.Delete(filename);
            }

            // If no plant-wide file remains, because none was extracted or it was just deleted,
            // the settings' class template becomes the file when that template exists. The project
            // is flagged modified either way.
            if (!SumoFileHandler.Exists(project.GetPlantWideCodeFilePathInvariant()))
            {
                string template = project.Environment.Settings.GetClassTemplateFilePath();
                if (SumoFileHandler.Exists(template))
                {
                    project.SetPlantWideCodeFile(template);
                }
                project.IsPlantModified = true; // unsaved but not showing data
            }
        }

        public virtual void Save(BasicProject project, SaveType savetype, bool onSameThread, bool autosave)
        {
            if (!autosave)
            {
                string filepath = project.SumoFilePath;
                // A normal save outside autosave forces the .sumo ending. For example,
                // "C:\data\plant.bak" becomes "C:\data\plant.sumo". In "C:\v1.2\plant" the last
                // dot lies before the last separator, so nothing is cut and the result is
                // "C:\v1.2\plant.sumo".
                if (!filepath.EndsWith(".sumo") && savetype == SaveType.Normal)
                {
                    int index = filepath.LastIndexOf('.');
                    if (index > filepath.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }))
                        filepath = filepath.Substring(0, index);
                    filepath += ".sumo";
                }
                project.SumoFilePath = filepath;

            }
            project.Save(this.Environment, savetype, onSameThread, autosave);
        }

        public virtual void SaveAs(BasicProject project, string name, SaveType savetype, bool onSameThread, bool autosave)
        {
            // For an autosave the name goes to AutoSaveFilePath, which leaves SumoFilePath
            // unchanged.
            if (!autosave)
                project.SumoFilePath = name;
            else
                project.AutoSaveFilePath = name;
            Save(project, savetype, onSameThread, autosave);
        }

        public virtual void Close(BasicProject project)
        {
            if (project == null)
                return;
            // Once the project is removed from the list, a later Clear no longer wipes its
            // extracted folder.
            project.Close();
            _extractedProjects.Remove(project);
        }

        /// <summary>
        /// Cleanes up the extracted projects.
        /// </summary>
        public virtual void Clear()
        {
            // Deletes the extracted data of every registered project, then forgets them all and
            // clears the collected errors.
            foreach (BasicProject project in _extractedProjects)
            {
                BasicProject.ClearFolder(project.ProjectDataPath);
            }
            _extractedProjects.Clear();
            if (ProjectErrorManager != null)
                ProjectErrorManager.Clear();
        }

        BasicProject CreateDefaultProject()
        {
            string defaultProjVersion = GlobalSumo.Settings.ProgramSettings.GetDefaultProjectVersion();
            // Only "0.1" and "1" are accepted; both map to the V1 project class, and any other
            // setting throws IOException.
            if (defaultProjVersion == "0.1" || defaultProjVersion == "1")
                return new Sumo.Logic.Projects.V1.BasicProject(Environment);
            throw new IOException("Project can not be properly created.");
        }

        BasicProject CreateProject(string version)
        {
            if (version == "0.1" || version == "1")
                return new Sumo.Logic.Projects.V1.BasicProject(Environment);
            throw new IOException("Project can not be properly created due to unknown version: '" + version + "'.");
        }

        public BasicProject CreateProjectForLoading()
        {
            // Goes through Create, so the placeholder also becomes the current project and is
            // registered for cleanup.
            return this.Create("loading");
        }

        public void SetProjectErrorManager(BasicProjectErrorManager errorManager)
        {
            _basicProjectErrorManager = errorManager;
        }

        public void CreateFolderStructure(string directory)
        {
            // An existing folder is emptied first. A creation failure is logged and rethrown as
            // ApplicationException, which carries the directory and the original exception.
            if (Directory.Exists(directory))
                BasicProject.ClearFolder(directory);

            try
            {
                SumoFileHandler.CreateLocalDirectory(directory, true);
            }
            catch (Exception e)
            {
                SumoLogger.LogException(e);
                throw new ApplicationException(string.Format("Unable to create project structure in '{0}' for project.", directory), e);
            }
        }
    }
}
