/*
 * Keeps process-wide folder and file paths in static properties that derive from one another when
 * set. Setting PlantInstanceDefinition derives ProcessCodePath from the spreadsheet's grandparent
 * folder, which in turn derives SystemFilesPath and ModelBasePath. Setting
 * AdditionalProcessCodePath derives AdditionalModelBasePath. GetOutputFileName checks that the
 * spreadsheet exists and resolves the output XML path, logging and returning null on failure.
 */
using System;
using System.IO;

namespace SumoModelTranslator20
{
    public static class FolderConfiguration
    {
        private static string _plantInstanceDefinition;
        private static string _additionalProcessCodePath;
        private static string _processCodePath;

        /// <summary>
        /// SMT system files folder path
        /// </summary>
        public static string SystemFilesPath { get; set; }

        /// <summary>
        /// Model base folder path
        /// </summary>
        public static string ModelBasePath { get; set; }

        /// <summary>
        /// Path to the user specified model base folder path
        /// </summary>
        public static string AdditionalModelBasePath { get; set; }

        /// <summary>
        /// Path to the chosen plantwide code
        /// </summary>
        public static string PlantWideCodeFilePath { get; set; }

        /// <summary>
        /// Main input; InitSimulation.plant_instance_definition spreadsheet path
        /// </summary>
        public static string PlantInstanceDefinition
        {
            get => _plantInstanceDefinition;
            // Example: a value of Work\Input\plant.xlsx gives parent Work\Input and grandparent
            // Work, so ProcessCodePath becomes Work plus a trailing separator. Setting
            // ProcessCodePath directly afterwards overrides this derived value.
            set
            {
                _plantInstanceDefinition = value;
                // PIdef is typically ..WorkFolder\Input\xxx, one-level deeper than Plant Instance/ProcessCode folder
                var workFolderRoot = Directory.GetParent(_plantInstanceDefinition).Parent;

                if (workFolderRoot != null)
                {
                    ProcessCodePath = $"{workFolderRoot.FullName}{Path.DirectorySeparatorChar}";
                }
            }
        }

        /// <summary>
        /// Process code folder path, optimally parent of InitSimulation.plant_instance_definition
        /// </summary>
        public static string ProcessCodePath
        {
            get => _processCodePath;
            // The folder names are appended without adding a separator, so the assigned path must
            // already end with one. With Work\ the derived paths are Work\System files\ and
            // Work\Model base\.
            set
            {
                _processCodePath = value;
                SystemFilesPath  = $"{_processCodePath}System files{Path.DirectorySeparatorChar}";
                ModelBasePath    = $"{_processCodePath}Model base{Path.DirectorySeparatorChar}";
            }
        }

        public static string AdditionalProcessCodePath
        {
            get => _additionalProcessCodePath;
            set
            {
                _additionalProcessCodePath = value;

                // An empty or null additional path clears AdditionalModelBasePath to an empty
                // string instead of producing a bare Model base folder name.
                if(String.IsNullOrEmpty(_additionalProcessCodePath))
                {
                    AdditionalModelBasePath = "";
                    return;
                }

                AdditionalModelBasePath = $"{_additionalProcessCodePath}Model base{Path.DirectorySeparatorChar}";
            }
        }

        /// <summary>
        /// The backing fields are assigned directly, bypassing the setters, so no derived paths are
        /// computed from these empty values.
        /// </summary>
        static FolderConfiguration()
        {
            // Set default values to avoid NullReferenceExceptions
            _plantInstanceDefinition    = "";
            _additionalProcessCodePath  = "";
            _processCodePath            = "";
            ModelBasePath               = "";
            PlantWideCodeFilePath       = "";
            SystemFilesPath             = "";
        }

        private static bool CheckPlantInstanceDefinition()
        {
            if (!File.Exists(PlantInstanceDefinition))
            {
                ExcelParser.Log(SmtMessages.PlantInstanceDefinitionNotFound + PlantInstanceDefinition, LogLevel.Fatal);
                ExcelParser.Log(LogLevel.Fatal);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the plant instance definition file is missing or FileInfo rejects the
        /// output path. Otherwise it returns the given path, or, for an empty one, the
        /// spreadsheet's name with .xml under ProcessCodePath; Work\Input\plant.xlsx gives
        /// Work\plant.xml.
        /// </summary>
        public static string GetOutputFileName(string cmdOutput)
        {
            if (!CheckPlantInstanceDefinition())
            {
                return null;
            }

            if (String.IsNullOrEmpty(cmdOutput))
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(PlantInstanceDefinition);
                cmdOutput = ProcessCodePath + fileNameWithoutExtension + ".xml";
            }

            try
            {
                // The FileInfo is built only to check the path format. Its constructor throws for
                // malformed paths, and the catch turns that into fatal log entries.
                var fileInfo = new FileInfo(cmdOutput);
                return cmdOutput;
            }
            catch (Exception ex)
            {
                ExcelParser.Log(SmtMessages.InvalidOutputFile + cmdOutput, LogLevel.Fatal);
                ExcelParser.Log(LogLevel.Fatal);
                ExcelParser.Log(ex.Message, LogLevel.Fatal);
                ExcelParser.Log(LogLevel.Fatal);
            }

            return null;
        }

    }
}
