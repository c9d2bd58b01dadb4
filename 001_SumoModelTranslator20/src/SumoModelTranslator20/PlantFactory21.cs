using SumoModelTranslator20.Interfaces;
using ProcessCodeReader;
using ProcessCodeTranslator;
using SumoModelTranslator20.ExcelIntegration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SumoModelTranslator20
{
    /// <summary>
    ///     This class is used to interface Sumo Model Translator with Excel
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    [System.Runtime.InteropServices.ProgId("SMT21")]
    [System.Runtime.InteropServices.Guid("081F77EE-D994-4102-B845-EA04BFED17FB")]
    public class PlantFactory21 : IExcelModelFactory21
    {
        const string RegistryCurrentUser = @"HKEY_CURRENT_USER\SOFTWARE\Zenlania\Sumo21\";
        const string RegistryLocalMachine = @"HKEY_LOCAL_MACHINE\SOFTWARE\Zenlania\Sumo21\";
        const string ProcessCode = @"Process code\";
        const string OutputXmlName = "excelPRO2D.xml";

        /// <summary>
        /// The method BuildSumoPlant is excel entry point for the SMT translator that will parse excel 
        /// file and generate dll containig SUMO modelling code
        /// </summary>
        /// <param name="processUnitTable">
        /// An array created in excel used for passing process unit information
        /// </param>
        /// <param name="connectionTable">
        /// An array created in excel used for passing connection layout information 
        /// </param>
        /// <param name="modelList">
        /// An array created in excel used for passing model information
        /// </param>
        /// <param name="sortingMode">
        /// String argument that defining what information in the control worksheet shall have prioriti over the other.
        ///     -sort       the worksheet that defines the calculation order is prioritized. The work sheet ‘structure’ information is used in situation where 
        ///                 no other information is available.
        ///     -nosort     the worksheet that defines the calculation order is not prioritized. The work sheet ‘structure’ information is used and mixed with the 
        ///                 calculation order worksheet to fully define the plant structure
        /// </param>
        /// <param name="dllPath">
        /// path to ouput .dll file
        /// </param>
        /// <param name="unitSetting">
        /// An array created in excel used for passing unit settings
        /// </param>
        /// <example>
        /// BuildSumoPlant excelProcessUnitTable,excelConnectionTable,excelModelList,"-nosort","sumoProcess.dll"
        /// </example>
        public void BuildSumoPlant(object processUnitTable, object connectionTable, object modelList, string sortingMode,
            string dllPath, object unitSetting)
        {
            // Any old library is deleted first, so the existence check at the end shows whether
            // this run produced the library.
            if (File.Exists(dllPath))
            {
                File.Delete(dllPath);
            }

            // The logger is disposed when translation ends, including when an exception is thrown.
            using (Utl.SmtLogger logger = new Utl.SmtLogger())
            {
                (ITranslateProcessCode translator, Dictionary<string, string> modelCatalog) = CreateTranslator(ComUtl.ConvertModelList(modelList), logger);

                UnitSetting parsedUnitSetting = ComUtl.ConvertUnitSetting(unitSetting);
                translator.SetGlobalAttributes(ComUtl.ConvertToAttributes(parsedUnitSetting));
                translator.SetGlobalHandlings(ComUtl.ConvertToHandlings(parsedUnitSetting));

                ProcessCodeTranslator.ProcessUnit plantClass = CreatePlantClass(ComUtl.ConvertProcessUnitTable(processUnitTable), ComUtl.ConvertConnectionTable(connectionTable), translator, modelCatalog, parsedUnitSetting.Name);

                try
                {
                    translator.LoadProcessUnit(plantClass);
                    // The intermediate XML is written to a fixed file name in the library's
                    // folder, so it overwrites the file from an earlier build in the same folder.
                    string xmlPath = Path.Combine(Path.GetDirectoryName(dllPath), OutputXmlName);
                    // Sorting is the default. Only the exact string "-nosort" clears it, and any
                    // other value keeps sorting.
                    SerializeOptions serializationOptions = SerializeOptions.Sort;
                    if (sortingMode == "-nosort")
                    {
                        serializationOptions &= ~SerializeOptions.Sort;
                    }

                    translator.SerializeToXml(xmlPath, serializationOptions, null);
                    SLCompile(xmlPath,dllPath);
                }
                catch (Utl.GUIFriendlyException ex)
                {
                    // The exception is thrown again with its data added to the message, so the
                    // spreadsheet user sees the details. Other exception types pass through
                    // unchanged.
                    throw new Utl.GUIFriendlyException(ex.Message + ex.DataToString(),"",Utl.ExceptionSource.ProcessCode);
                }
            }
            // The compiler may finish without throwing and still write no output. In that case a
            // missing library is reported as a failed translation.
            if (!File.Exists(dllPath))
            {
                throw new ApplicationException("Translation failed!");
            }
        }

       
        /// <summary>
        /// Calls SL compiler
        /// </summary>
        /// <param name="outputXmlPath"></param>
        /// <param name="dllPath"></param>
        private void SLCompile(string outputXmlPath,string dllPath)
        {
            ISLCompiler sl = new SLCompilerExecutableWrapper();
            sl.SetInputFile(outputXmlPath);
            sl.SetOutputFile(dllPath);

            // The generated code is split by the compiler at 1000 lines.
            sl.SetLinesSplit(1000);
            sl.SetBuildPath(GetBuildPath());
            sl.SLCompile();
        }


        /// <summary>
        /// Returns process code path
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.ComVisible(false)]
        public static string GetProcessCodePath()
        {
            return Path.Combine(GetBuildPath(), ProcessCode);
        }

        /// <summary>
        /// Returns build path
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.ComVisible(false)]
        public static string GetBuildPath()
        {
            string path = GetRegistryElement("Core", "buildPath");
            if (string.IsNullOrEmpty(path))
            {
                // A missing build path in the registry makes the build stop here, before any
                // translation work is done.
                throw new Exception("Unable to load build directory from registry.");
            }
            return path;
        }

        /// <summary>
        /// Returns installation path
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.ComVisible(false)]
        public static string GetInstallPath()
        {
            string path = GetRegistryElement("PATHS", "INST");
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("Unable to load installation directory from registry.");
            }
            return path;
        }

        /// <summary>Gets the registry element.</summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <returns>name of the element.</returns>
        static string GetRegistryElement(string keyName, string valueName)
        {
            // The current user setting overrides the machine setting. An empty value counts as
            // missing, so the lookup falls through to the machine key and then returns null.
            var value = Microsoft.Win32.Registry.GetValue($"{RegistryCurrentUser}{keyName}", valueName, null)?.ToString();
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            value = Microsoft.Win32.Registry.GetValue($"{RegistryLocalMachine}{keyName}", valueName, null)?.ToString();
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Creates an instance of IModelCodeTranslator and populates it with data from Excel, i.e. models.
        /// </summary>
        /// <param name="modelEntries">
        /// An array created in excel used for passing model information
        /// </param>
        /// <returns>
        /// An instance of IModelCodeTranslator
        /// </returns>
        private Tuple<ITranslateProcessCode, Dictionary<string, string>> CreateTranslator(IList<Setting> modelEntries, Utl.ISumoLogger logger)
        {
            HashSet<string> pcPaths = new HashSet<string>
            {
                GetProcessCodePath()
            };

            Translator translator = new Translator();

            string smtInstallPath = GetInstallPath();
            // The model cache is kept in a ".cache" folder under the install path, so the install
            // path must also be set in the registry.
            translator.Init(pcPaths, logger, false, Path.Combine(smtInstallPath, ".cache"), "");
            Dictionary<string, string> modelCatalog = ComUtl.ToModelCatalog(modelEntries);
            foreach (KeyValuePair<string, string> kv in modelCatalog)
            {
                translator.AddModel(kv.Key, kv.Value);
            }

            return Tuple.Create((ITranslateProcessCode)translator, modelCatalog);
        }

        /// <summary>
        /// This method creates generates a class that will harbour all the code required for simulation
        /// </summary>
        /// <param name="processUnitEntries">
        /// An array created in excel used for passing process unit information
        /// </param>
        /// <param name="connectionEntries">
        /// An array created in excel used for passing connection layout information 
        /// </param>
        /// <param name="translator">IModelCodeTranslator</param>
        /// <param name="modelCatalog"></param>
        /// <param name="className">The class name</param>
        /// <returns></returns>
        private static ProcessCodeTranslator.ProcessUnit CreatePlantClass(IList<ProcessUnitTableEntry> processUnitEntries, IList<ConnectionTableEntry> connectionEntries, ITranslateProcessCode translator, Dictionary<string, string> modelCatalog, string className)
        {
            var plantClass = translator.CreateRoot(className, "", pu =>
            {
                var modelSectionEntries = CreatePlantClassUnitSheet(modelCatalog);
                pu.SetModels(modelSectionEntries);
            });

            CreatePlantClassParametersSheet(plantClass, modelCatalog);
            CreatePlantClassStructureSheet(plantClass, processUnitEntries, connectionEntries);

            return plantClass;
        }

        static IEnumerable<SumoCode> CreatePlantClassUnitSheet(Dictionary<string,string> modelCatalog)
        {
            return modelCatalog.Select(kv =>
            {
                SumoCode code = new SumoCode();
                code.SetProperty("Symbol", kv.Key);
                // Only the symbol and type are set. The catalog's path values are not passed into
                // the unit sheet.
                code.SetProperty("$type", "Model");
                // path is ignored in Excel
                return code;
            });
        }

        private static void CreatePlantClassParametersSheet(ProcessCodeTranslator.ProcessUnit plantClass, Dictionary<string,string> modelCatalog)
        {
            plantClass.SetParameters(modelCatalog.Keys.Select(id => ToParameter(id)));
        }

        private static SumoCode ToParameter(string modelId)
        {
            SumoCode paramCode = new SumoCode();
            // Each parameter field refers to a "<model>.PAR.<field>" reference. For example, model
            // "ASM1" gives "ASM1.PAR.Default". The limit fields are wrapped in double quotes,
            // unlike the other fields.
            paramCode.SetProperty("Symbol", modelId + ".PAR.Symbol");
            paramCode.SetProperty("Name", modelId + ".PAR.Name");
            paramCode.SetProperty("Default", modelId + ".PAR.Default");
            paramCode.SetProperty("Low limit", "\"" + modelId + ".PAR.Low limit\"");
            paramCode.SetProperty("High limit", "\"" + modelId + ".PAR.High limit\"");
            paramCode.SetProperty("Unit", modelId + ".PAR.Unit");

            return paramCode;
        }

        private static void CreatePlantClassStructureSheet(ProcessCodeTranslator.ProcessUnit plantClass, IList<ProcessUnitTableEntry> processUnitEntries, IList<ConnectionTableEntry> connectionEntries)
        {
            // The structure and the connections are passed as lazy sequences, so each table entry
            // is converted when the unit reads it.
            IEnumerable<SumoCode> structSec = processUnitEntries.Select(puEntry => puEntry.ToSumoCode());
            plantClass.SetStructure(structSec);

            var intConnSec = connectionEntries.Select(connectionEntry => connectionEntry.ToSumoCode());
            plantClass.SetInternalConnections(intConnSec);
        }
    }
}
