/*
 * Reads Excel workbooks and turns their sheets into the translator's objects: the integrated plant
 * model, process unit hierarchies, models with their matrices, code, functions and state
 * variables, system settings and text replacements. Most readers pass a sheet's cells, a marker
 * dictionary and a callback to CreateTableContentGroups, and each callback builds one object per
 * table from header-keyed rows given by GetTableRowCells. Process units are built recursively:
 * loading a unit's class workbook reads its Structure sheet, which creates child units that load
 * their own workbooks. Static dictionaries keep file lookups and parsed Gujer matrices across
 * calls, and SetLogger sets the logger and trace level that the logging methods check.
 */
namespace SumoModelTranslator20
{
    using DocumentFormat.OpenXml;
    using Ionic.Zip;
    using SumoModelTranslator20.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using Utl;
    using XLSXLib;

    /// <summary>
    /// The ExcelParser is a static class (thread safe) that contains all the
    /// methods that parses information from the Excel files into class instances.
    /// </summary>
    [ComVisible(true)]
    public static class ExcelParser
    {
        #region Static Fields

        /// <summary>
        /// The cache for already parsed Gujer matrices.
        /// </summary>
        private static Dictionary<string, GujerMatrix> GujerMatrixCache = new Dictionary<string, GujerMatrix>();

        /// <summary>
        /// The catalog for model and file names
        /// to avoid further directory lookups in child folders.
        /// </summary>
        private static Dictionary<string, string> ModelFileNameCatalog = new Dictionary<string, string>();

        /// <summary>
        /// The catalog for process unit and file names
        /// to avoid further directory lookups in child folders.
        /// </summary>
        private static Dictionary<string, string> ProcessUnitFileNameCatalog = new Dictionary<string, string>();

        /// <summary>
        /// The level of the trace/logging messages. 0 - no logging, 1 - each xlsx parsing,
        /// 2 - model and process unit level, 3 - Excel parse level details, 4 - details.
        /// </summary>
        private static int SmtTraceLevel;

        /// <summary>
        /// The logger object.
        /// </summary>
        public static ISumoLogger Logger;

        /// <summary>
        /// The plant instance object.
        /// </summary>
        public static IntegratedModel PlantInstance;

        /// <summary>
        /// A pattern to find model parameters.
        /// </summary>
        public static Regex ModelParameterPattern = new Regex(@"\[Parameter (?<name>[\w*]+) value: (?<value>[0-9.]+)\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Marker pair used by the parameter, constants, matrix, state variable, function and C++
        /// function readers; the Symbol key and Expression value go to CreateTableContentGroups to
        /// pick out the tables of a sheet.
        /// </summary>
        public static readonly Dictionary<string, string> DefaultTableMarkers = new Dictionary<string, string>()
        {
            { "Symbol", "Expression" }
        };

        /// <summary>
        /// Marker pair used by ToCode, so code sheets are grouped by the Inputs/Outputs pair
        /// instead of Symbol/Expression.
        /// </summary>
        public static readonly Dictionary<string, string> CppTableMarkers = new Dictionary<string, string>()
        {
            { "Inputs", "Outputs" }
        };
        #endregion Static Fields

        #region Public Methods

        /// <summary>
        /// Create an integrated model instance from file.
        /// </summary>
        /// <returns>
        /// The integrated model.<see cref="IntegratedModel"/>
        /// </returns>
        private static IntegratedModel CreateIntegratedModel()
        {
            // Logged at the default level 1, so it appears only after SetLogger has set a trace
            // level of 1 or higher.
            Log("ExcelParser.CreateIntegratedModel() started.");
            var integratedModel = new IntegratedModel();
            // The plant definition workbook supplies the instance code, parameters and Unit sheet;
            // system settings come from a separate workbook at the end.
            var plantDefinitionExcel = XLSXHandler.GetHandler(FolderConfiguration.PlantInstanceDefinition, Logger);

            // Reads the Code sheet of the plant workbook; GetCodeFromCell passes a null parent, so
            // the resulting container becomes the parent of its own code groups.
            integratedModel.InstanceCode = GetCodeFromCell(plantDefinitionExcel);
            integratedModel.Parameters = CreateParametersFromCell(plantDefinitionExcel);

            // The Unit sheet is read once and the same cell list is scanned by the four readers
            // below.
            var unitSheetCells = plantDefinitionExcel.GetCells("Unit");

            // pH falls back to TRUE and Gas phase to an empty string when the header or the cell
            // beneath it is absent.
            integratedModel.AddInstanceAttribute("pH", GetInstancePh(unitSheetCells));
            integratedModel.AddInstanceAttribute("Gas phase", GetInstanceGasPhase(unitSheetCells));
            integratedModel.SetSvSubstitutions(GetSvSubstitutions(unitSheetCells));

            // Each row of the MODELS table that has a class name becomes a process unit, which
            // loads its own class workbook recursively through CreateProcessUnitFromCell.
            integratedModel.ProcessUnits = unitSheetCells.ToClassProcessUnit();
            // First() throws InvalidOperationException when the Unit sheet yields no process unit;
            // only the first unit gets the integrated model as parent here.
            integratedModel.ProcessUnits.First().Parent = integratedModel;

            // Runs last and fills integratedModel.SystemSettings from systemcode.xlsx.
            ApplySystemSettings(integratedModel);

            Log("ExcelParser.CreateIntegratedModel() ended.");
            return integratedModel;
        }

        /// <summary>
        /// Opens the workbook at the given path and reads its Code sheet, as the handler overload
        /// does for a workbook that is already open.
        /// </summary>
        internal static CodeContainer GetCodeFromFile(string file)
        {
            var codeHandler = XLSXHandler.GetHandler(file, Logger);
            return GetCodeFromCell(codeHandler);
        }

        /// <summary>
        /// Create the code entry list from a code excel file.
        /// </summary>
        /// <param name="definitionFileHandler">
        /// The Excel Definition File Handler.
        /// </param>
        /// <returns>
        /// The code entry list. <see cref="CodeContainer"/>
        /// </returns>
        public static CodeContainer GetCodeFromCell(XLSXHandler definitionFileHandler)
        {
            // This overload reads the sheet named Code.
            return GetCodeFromCell(definitionFileHandler, "Code");
        }

        /// <summary>
        /// Any failure while reading or converting the sheet is rethrown as a plain Exception
        /// naming the file and sheet; only the inner message text is carried over, not its type or
        /// stack trace.
        /// </summary>
        internal static CodeContainer GetCodeFromCell(XLSXHandler definitionFileHandler, string sheetName)
        {
            try
            {
                // A null parent makes ToCode use its new CodeContainer as the namespace parent of
                // the created groups.
                return definitionFileHandler.GetCells(sheetName).ToCode(null);
            }
            catch (Exception e)
            {
                throw new Exception($"Can't create code entries from definition File: {definitionFileHandler.FileName}, Sheet: {sheetName}, detailed Exception: {e.Message}");
            }
        }

        internal static Parameters GetParametersFromFile(string file)
        {
            // Opens the workbook at the given path and reads its Parameters sheet through
            // CreateParametersFromCell.
            var parameterHandler = XLSXHandler.GetHandler(file, Logger);
            return CreateParametersFromCell(parameterHandler);
        }

        /// <summary>
        /// Generate a parameter list from an Excel definition file.
        /// </summary>
        /// <param name="definitionFileHandler">
        /// The Excel Definition File Handler.
        /// </param>
        /// <returns>
        /// The List of parameters. <see cref="Parameters"/>
        /// </returns>
        public static Parameters CreateParametersFromCell(XLSXHandler definitionFileHandler)
        {
            // Reads the sheet named Parameters; failures are rethrown with the file name and only
            // the inner message.
            try
            {
                return definitionFileHandler.GetCells("Parameters").ToParameters();
            }
            catch (Exception e)
            {
                throw new Exception($"Can't create parameters from definition File: {definitionFileHandler.FileName}, Sheet: {"Parameters"}, detailed Exception: {e.Message}");
            }
        }

        /// <summary>
        /// Each Symbol/Expression table on the sheet becomes one parameter group, and the
        /// Parameters instance is passed along so each created Parameter and group gets it as
        /// parent.
        /// </summary>
        private static Parameters ToParameters(this List<CustomCell> listOfCells)
        {
            var parameters = new Parameters();
            var parameterGroups = listOfCells.CreateTableContentGroups(DefaultTableMarkers, CreateParameterGroup, parameters);
            parameters.ParameterEntries =  parameterGroups.ToList();
            return parameters;
        }

        /// <summary>
        /// Gets the global pH value from the Unit sheet cells that
        /// are generated from the Excel reader before parameter value substitution.
        /// </summary>
        /// <param name="unitSheetCells">The unit sheet cells.</param>
        /// <returns>The Ph expression.</returns>
        private static string GetInstancePh(List<CustomCell> unitSheetCells)
        {
            // The value is taken from the cell directly under the first cell whose text is exactly
            // pH; for a header at row 3 column E, the value is read from row 4 column E.
            var pHColumn = unitSheetCells.FirstOrDefault(c => c.UnformattedValue == "pH");
            if (pHColumn == null)
            {
                return "TRUE";
            }

            // A header with no cell in the row below, for example an empty cell that the reader
            // leaves out, also gives the TRUE default.
            var pHCell = unitSheetCells.FirstOrDefault(c => (c.Row == pHColumn.Row + 1) && (c.Column == pHColumn.Column));
            if (pHCell != null)
            {
                return pHCell.UnformattedValue;
            }

            return "TRUE";
        }

        /// <summary>
        /// Same lookup as GetInstancePh for a Gas phase header, but the default in both missing
        /// cases is an empty string.
        /// </summary>
        private static string GetInstanceGasPhase(List<CustomCell> unitSheetCells)
        {
            var gasphaseColumn = unitSheetCells.FirstOrDefault(c => c.UnformattedValue == "Gas phase");
            if (gasphaseColumn == null)
            {
                return "";
            }

            var gasphaseCell = unitSheetCells.FirstOrDefault(c => (c.Row == gasphaseColumn.Row + 1) && (c.Column == gasphaseColumn.Column));
            if (gasphaseCell != null)
            {
                return gasphaseCell.UnformattedValue;
            }

            return "";
        }
        /// <summary>
        /// Returns a list with the state variable substitutions (CSVs)
        /// read from the substitution section in the excel file.
        /// </summary>
        /// <param name="unitSheetCells">The unit sheet cells.</param>
        /// <returns>A list of CSVs.</returns>
        private static IEnumerable<CustomStateVariable> GetSvSubstitutions(List<CustomCell> unitSheetCells)
        {
            // Only the MODELS table is read, and every column to the right of MODELS except
            // Connections names a state variable. SingleOrDefault returns null when there is no
            // such table, which becomes an empty sequence, and throws when the sheet holds more
            // than one.
            return unitSheetCells.CreateTableContentGroups(
                new Dictionary<string, string>()
                {
                    { "MODELS", "MODELS" }
                },
                CreateCustomStateVariables,
                new string[] { "Connections" })
                .SingleOrDefault() ?? Enumerable.Empty<CustomStateVariable>();
        }

        /// <summary>
        /// Each table row yields zero or more substitutions, flattened into one sequence in row
        /// order.
        /// </summary>
        private static IEnumerable<CustomStateVariable> CreateCustomStateVariables(List<CustomCell> tableCells, CustomCell markerCell, IEnumerable<string> nonSvHeaders)
        {
            return tableCells.GetTableRowCells(false)
                .SelectMany(rowCells => CreateModelCustomStateVariables(rowCells, nonSvHeaders), (rowCells, csv) => csv);
        }

        private static IEnumerable<CustomStateVariable> CreateModelCustomStateVariables(IDictionary<string, CustomCell> tableRowCells, IEnumerable<string> nonSvHeaders)
        {
            // First throws if a row has no MODELS entry; that cell's column is the boundary
            // between unit columns on the left and substitution columns on the right.
            var modelCell = tableRowCells.First(kvp => kvp.Key == "MODELS").Value;

            // A row with MODELS = ASM1 in column D and a column SNH in F holding keep yields
            // CustomStateVariable { Name = SNH, ModelName = ASM1, SvHandling = keep }; columns
            // left of D and the Connections column are ignored.
            return tableRowCells.Where(cellInfo => cellInfo.Value.GetColumnNumber() > modelCell.GetColumnNumber() && !nonSvHeaders.Contains(cellInfo.Key))
                .Select(cellInfo => new CustomStateVariable()
                {
                    Name = cellInfo.Key,
                    ModelName = modelCell.UnformattedValue,
                    SvHandling = cellInfo.Value.UnformattedValue
                });
        }

        /// <summary>
        /// Process units come from the single MODELS table of the Unit sheet; no table gives an
        /// empty list, and more than one makes SingleOrDefault throw.
        /// </summary>
        private static List<ProcessUnit> ToClassProcessUnit(this List<CustomCell> tableCells)
        {
            return tableCells.CreateTableContentGroups(
                    new Dictionary<string, string>(){{ "MODELS", "MODELS" }}, CreateClassProcessUnits).SingleOrDefault() ?? new List<ProcessUnit>();
        }

        private static List<ProcessUnit> CreateClassProcessUnits(List<CustomCell> tableCells, CustomCell markerCell)
        {
            // Every row's MODELS entry is collected first, so each process unit below receives the
            // full list of models from all rows, not only its own row's entry.
            var modelNames = tableCells.GetTableRowCells(false)
                    .Select(rowCells => rowCells.GetContent("MODELS"))
                    .ToList();
            // Connection names are gathered per row in the same row order as the model names.
            var connectionNames = tableCells.GetTableRowCells(false)
                    .Select(rowCells => rowCells.GetContent("Connections"))
                    .ToList();

            // Rows whose Class name is empty give null and are dropped, so blank rows can separate
            // entries without creating units.
            return tableCells.GetTableRowCells(false)
                    .Select(rowCells => new { rowCells, pu = CreateClassProcessUnit(rowCells, modelNames, connectionNames) })
                    .Where(a => a.pu != null)
                    .Select(a => a.pu).ToList();
        }

        /// <summary>
        /// Only the Class name and Instance name columns of the row are read; the shared model list
        /// is passed on and no attributes are given.
        /// </summary>
        private static ProcessUnit CreateClassProcessUnit(IDictionary<string, CustomCell> tableRowCells, List<string> modelNames, List<string> connectionNames)
        {
            var className = tableRowCells.GetContent("Class name");
            if (string.IsNullOrEmpty(className)) return null; // ignorerad som separatorer i listan.

            return CreateProcessUnitFromCell(className,
                                    tableRowCells.GetContent("Instance name"),
                                    modelNames,
                                    connectionNames,
                                    Enumerable.Empty<string>());
        }

        #endregion Public Methods

        #region System settings

        #region Applying system code settings

        /// <summary>
        /// Applies the system settings on the process unit.
        /// </summary>
        /// <param name="integratedModel">The integrated model.</param>
        public static void ApplySystemSettings(IntegratedModel integratedModel)
        {
            // The workbook path is SystemFilesPath with systemcode.xlsx appended and no separator
            // added, so the configured path needs a trailing separator.
            var systemCodeHandler = XLSXHandler.GetHandler(FolderConfiguration.SystemFilesPath + "systemcode.xlsx", Logger);
            try
            {
                // Constants are read from Symbol/Expression tables like parameters, with the
                // Constants object as their parent.
                var constantCells = systemCodeHandler.GetCells("Constants");
                integratedModel.SystemSettings.SumoConstants = ToConstants(constantCells);

                // The System settings sheet is read twice: once as parameter tables and once for
                // the Section ID solver table.
                var systemSettingsCells = systemCodeHandler.GetCells("System settings");
                integratedModel.SystemSettings.SetSystemParameters(ToParameters(systemSettingsCells));
                integratedModel.SystemSettings.SolverSettings = ToSolvers(systemSettingsCells);

                var functionsCells = systemCodeHandler.GetCells("Functions");
            }
            catch (Exception e)
            {
                // Only the inner message is kept in the rethrown exception.
                throw new Exception("Can't apply system code settings. Detailed exception is: " + e.Message);
            }
        }

        #region Solvers
        /// <summary>
        /// SingleOrDefault yields null when the sheet has no Section ID table, which becomes an
        /// empty dictionary; a second such table makes it throw.
        /// </summary>
        private static IDictionary<CodeLocation, Solver> ToSolvers(this List<CustomCell> tableCells)
        {
            return tableCells.CreateTableContentGroups(
                new Dictionary<string, string>(){{ "Section ID", "Section ID" }},
                CreateSolvers).SingleOrDefault() ?? new Dictionary<CodeLocation, Solver>();
        }

        /// <summary>
        /// Rows with an empty Solver Name are skipped; each remaining row is keyed by the code
        /// location parsed from its Section ID, so two rows resolving to the same location make
        /// ToDictionary throw ArgumentException.
        /// </summary>
        public static IDictionary<CodeLocation, Solver> CreateSolvers(List<CustomCell> tableCells, CustomCell markerCell)
        {
            return
                tableCells.GetTableRowCells(true)
                    .Select(rowCells => new { rowCells, solver = CreateSolver(rowCells) })
                    .Select(a => new { a, blockAndSection = a.rowCells.GetContent("Section ID") })
                    .Where(a => !string.IsNullOrEmpty(a.a.solver.Name))
                    .Select(a => new { SolverCodeLocation = a.blockAndSection.ToSolverCodeLocation(), SolverEntity = a.a.solver })
                    .ToDictionary(k => k.SolverCodeLocation, v => v.SolverEntity);
        }

        private static Solver CreateSolver(IDictionary<string, CustomCell> tableRowCells)
        {
            // A solver is defined by the Solver Type and Solver Name cells of its row.
            return new Solver(tableRowCells.GetContent("Solver Type"), tableRowCells.GetContent("Solver Name"));
        }
        #endregion

        #region Constants

        /// <summary>
        /// Builds the system constants the same way ToParameters builds parameters, with the
        /// Constants object passed as the parent of its entries.
        /// </summary>
        private static Constants ToConstants(this List<CustomCell> listOfCells)
        {
            var constants = new Constants();
            var parameterGroups = listOfCells.CreateTableContentGroups(DefaultTableMarkers, CreateParameterGroup, constants);
            constants.ParameterEntries = parameterGroups.ToList();
            return constants;
        }

        #endregion

        #region Parameters

        private static ParentedInfoTypeList<Parameter> CreateParameterGroup(List<CustomCell> tableCells, CustomCell markerCell, Parameters parent)
        {
            tableCells.FirstCellByContent("Name");
            // GetTableGroupInfo returns a triple for the marker: Item1 is compared with Array to
            // choose array parameters, Item2 becomes the group's info text and Item3 is turned
            // into the group's parameter type.
            var markerInfo = tableCells.GetTableGroupInfo(markerCell);
            var groupInfo = markerInfo.Item2;
            var isArray = markerInfo.Item1 == "Array";
            // The selection is lazy and runs once, when AddRange enumerates it below.
            var groupParameters = tableCells.GetTableRowCells(true)
                .Select(rowCells => isArray ? CreateArrayParameter(rowCells, parent) : CreateParameter(rowCells, parent));

            // The group is parented to the same object that its parameters name as Parent.
            var parameterGroup = new ParentedInfoTypeList<Parameter>(parent, groupInfo);
            parameterGroup.AddRange(groupParameters);
            parameterGroup.Type = Common.GetParameterType(markerInfo.Item3);
            return parameterGroup;
        }

        private static Parameter CreateParameter(IDictionary<string, CustomCell> tableRowCells, Parameters parent)
        {
            var symbol = tableRowCells.GetContent("Symbol");
            var name = tableRowCells.GetContent("Name");
            var unit = tableRowCells.GetContent("Unit");
            var lowLimit = tableRowCells.GetContent("Low limit");
            var highLimit = tableRowCells.GetContent("High limit");
            var rule = tableRowCells.GetContent("Rule");
            // An empty Value cell falls back to the Default column, so a row with Value blank and
            // Default 0.5 gets the value 0.5.
            var value = tableRowCells.GetContent("Value");
            if (string.IsNullOrEmpty(value))
            {
                value = tableRowCells.GetContent("Default");
            }

            return new Parameter(symbol, name, value, unit, lowLimit, highLimit, Common.GetRulesFromCell(rule))
            {
                Parent = parent
            };
        }

        private static Parameter CreateArrayParameter(IDictionary<string, CustomCell> tableRowCells, Parameters parent)
        {
            var symbol = tableRowCells.GetContent("Symbol");
            var name = tableRowCells.GetContent("Name");
            var unit = tableRowCells.GetContent("Unit");
            var lowLimit = tableRowCells.GetContent("Low limit");
            var highLimit = tableRowCells.GetContent("High limit");
            var rule = tableRowCells.GetContent("Rule");

            // Array parameters keep an empty scalar value; each column matched by GetContentLike
            // for Default is stored under its header name in DefaultsWithColumn, holding that
            // cell's text.
            return new Parameter(symbol, name, "", unit, lowLimit, highLimit, Common.GetRulesFromCell(rule))
            {
                Parent = parent,
                DefaultsWithColumn = tableRowCells.GetContentLike("Default").ToDictionary(k => k.Key, v => v.Value.UnformattedValue)
            };
        }

        #endregion
        #endregion

        #endregion 

        #region Public Methods

        /// <summary>
        /// Adds a list of function definitions to the parent hosting the
        /// function definitions, which can be a model or a system code.
        /// </summary>
        /// <param name="tableCells">The list of spreadsheet cells.</param>
        /// <param name="parent">The parent </param>
        /// <returns>The function definitions.</returns>
        private static UniqueDictionary<int, FunctionDefinition> ToFunctionDefinitions(this List<CustomCell> tableCells, INamespaceProvider parent)
        {
            // Functions are read from Symbol/Expression tables; each table gives a dictionary
            // keyed by the hash code of its FunctionDefinition, and the tables are merged into one
            // UniqueDictionary.
            var fnGroups = tableCells.CreateTableContentGroups(
                new Dictionary<string, string>(){{ "Symbol", "Expression" }},
                CreateFunctionDefs,
                parent);

            var allFunctions = new UniqueDictionary<int, FunctionDefinition>();
            fnGroups.ForEach(fnGroup =>
            {
                foreach (var fn in fnGroup)
                {
                    // Entries from all tables are added one by one to the same UniqueDictionary.
                    allFunctions.Add(fn.Key, fn.Value);
                }
            });

            return allFunctions;
        }

        private static IDictionary<int, FunctionDefinition> CreateFunctionDefs(List<CustomCell> tableCells, CustomCell markerCell, INamespaceProvider parent)
        {
            var markerInfo = tableCells.GetTableGroupInfo(markerCell);
            // Tables labelled Built in C++ functions are read by ToCppFunctions instead and
            // contribute an empty dictionary here.
            if (markerInfo.Item2 == "Built in C++ functions")
            {
                return new Dictionary<int, FunctionDefinition>(); // Skip c++ function, handled in a c++ function file generator
            }
            // GetTableRowCells returns a List here, which is walked twice: once to group
            // continuation lines and once to build the definitions.
            var tableRowsCells = tableCells.GetTableRowCells(true);
            // A row with a Symbol opens a new entry in rowsBySymbol and the following rows with an
            // empty Symbol are appended to it. For rows (f, a), (empty, b), (g, c) the map becomes
            // f with rows 1 and 2 and g with row 3; a Symbol repeated in one table makes
            // Dictionary.Add throw ArgumentException.
            var rowsBySymbol = new Dictionary<string, List<IDictionary<string, CustomCell>>>();
            List<IDictionary<string, CustomCell>> rowsOfSymbol = null;
            tableRowsCells.ForEach(rowCells =>
            {
                var symbol = rowCells.GetContent("Symbol");
                if (!string.IsNullOrEmpty(symbol))
                {
                    rowsOfSymbol = new List<IDictionary<string, CustomCell>>();
                    rowsBySymbol.Add(symbol, rowsOfSymbol);
                }
                rowsOfSymbol.Add(rowCells);
            });

            // Only rows that carry a Symbol produce a definition; continuation rows give null and
            // are filtered out. ToDictionary throws if two definitions report the same hash code.
            return tableRowsCells.Select(rowCells => new { rowCells, fnDef = CreateFunctionDef(rowCells, parent, rowsBySymbol) })
                .Where(a => a.fnDef != null)
                .Select(a => a.fnDef)
                .ToDictionary(k => k.GetHashCode(), v => v);
        }

        private static FunctionDefinition CreateFunctionDef(IDictionary<string, CustomCell> tableRowCells, INamespaceProvider parent,
                                                            Dictionary<string, List<IDictionary<string, CustomCell>>> rowsBySymbol)
        {
            var symbol = tableRowCells.GetContent("Symbol");
            if (symbol == "") return null;
            // The Expression cells of the symbol row and its continuation rows are joined with
            // newlines, so in the example f gets the expression a, newline, b.
            var expression = string.Join("\n", rowsBySymbol[symbol].Select(row => row.GetContent("Expression")));

            return new FunctionDefinition(symbol, expression, parent);
        }

        /// <summary>
        /// Flattens the C++ function lists of all Symbol/Expression tables into one list.
        /// </summary>
        private static List<CPPFunction> ToCppFunctions(this List<CustomCell> tableCells)
        {
            return tableCells.CreateTableContentGroups(DefaultTableMarkers, CreateCppFunctions)
                             .SelectMany(fns => fns, (fns, fn) => fn).ToList();
        }
        private static List<CPPFunction> CreateCppFunctions(List<CustomCell> tableCells, CustomCell markerCell)
        {
            var markerInfo = tableCells.GetTableGroupInfo(markerCell);
            // Any table other than Built in C++ functions contributes an empty list.
            if (markerInfo.Item2 != "Built in C++ functions") return new List<CPPFunction>();

            return tableCells.GetTableRowCells(true).Select(rowCells => CreateCppFunction(rowCells)).ToList();
        }
        private static CPPFunction CreateCppFunction(IDictionary<string, CustomCell> tableRowCells)
        {
            return default(CPPFunction);
        }
         
        #endregion

        #region Interface methods

        /// <summary>
        /// Creates the process unit from cell.
        /// </summary>
        /// <param name="className">Name of the process unit class.</param>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="models">The models.</param>
        /// <param name="connections">The connections.</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns>
        /// The Process Unit<see cref="ProcessUnit" />.
        /// </returns>
        internal static ProcessUnit CreateProcessUnitFromCell(string className,
            string instanceName,
            IList<string> models,
            IEnumerable<string> connections,
            IEnumerable<string> attributes)
        {

            var processUnit = new ProcessUnit()
            {
                Name = instanceName,
                Class = className
            };
            
            // The model names are attached before the class workbook is read, and the reading step
            // then fills the same instance in place.
            processUnit.SetModels(models);
                 
            try
            {
                // Loads the class workbook named by className, which may create sub-units
                // recursively from its Structure sheet.
                GetProcessUnitFromDefinition(processUnit);
            }
            catch (Exception ex)
            {
                // Only the message text of the inner exception is kept, behind this prefix.
                throw new Exception("Error in building process unit hierarchy:\n" + ex.Message);
            }

            return processUnit;
        }

        #endregion Interface methods

        #region Process unit methods

        /// <summary>
        /// Generate the sub process units of a process unit from the structure sheet cells.
        /// </summary>
        /// <param name="structureSheetCells">
        /// The structure sheet cells.
        /// </param>
        /// <param name="parent">
        /// The parent process unit.
        /// </param>
        /// <returns>
        /// The list of <see cref="ProcessUnit" />.
        /// </returns>
        private static List<ProcessUnit> ToProcessUnits(this List<CustomCell> structureSheetCells, ProcessUnit parent)
        {
            // Child units are read from the table marked by Unit components and MODELS; only the
            // first such table is used, and a sheet without one gives an empty list.
            var structureGroups =
                structureSheetCells.CreateTableContentGroups(new Dictionary<string, string>() { { "Unit components", "MODELS" } }, CreateProcessUnits, parent)
                .ToList();

            if (!structureGroups.Any())
            {
                return new List<ProcessUnit>();
            }

            return structureGroups.First();
        }

        private static List<ProcessUnit> CreateProcessUnits(List<CustomCell> tableCells, CustomCell markerCell, ProcessUnit parent)
        {
            var unitRows = tableCells.GetTableRowCells(false);
            // Rows are grouped by Unit name: a named row starts a new group and the following rows
            // with an empty Unit name join it, so one unit can list several model rows. Rows
            // before the first named row go into the initial list, which is never stored, and a
            // repeated Unit name makes Dictionary.Add throw.
            var puDefinitions = new Dictionary<string, List<IDictionary<string, CustomCell>>>();
            var puRows = new List<IDictionary<string, CustomCell>>();

            foreach (var rowCells in unitRows)
            {
                var unitName = rowCells.GetContent("Unit name");
                if (unitName != "")
                {
                    puRows = new List<IDictionary<string, CustomCell>>();
                    puDefinitions.Add(unitName, puRows);
                }
                puRows.Add(rowCells);
            }

            // Each grouped unit is created with the structure's owner as parent, and each one
            // loads its own class workbook.
            return puDefinitions.Select(puDefinition => CreateProcessUnit(puDefinition.Key, puDefinition.Value, parent)).ToList();
        }

        private static ProcessUnit CreateProcessUnit(string puName, List<IDictionary<string, CustomCell>> puRows, ProcessUnit parent)
        {
            // The class comes from the Unit components cell of the unit's first row; the other
            // rows only contribute model information.
            var firstModelRow = puRows.First();
            var processUnit = new ProcessUnit()
            {
                Name = puName,
                Class = firstModelRow.GetContent("Unit components"),
                Parent = parent
            };

            // Model information is set before the class workbook is loaded, and the two Override
            // calls run after it because ApplyProcessUnitDefinition assigns PUSpecificAttributes
            // and ModelSpecificAttributes from the class's Unit sheet; in the other order the
            // class values would replace the per-instance values from the parent's Structure
            // sheet.
            processUnit.SetModelInfo(puRows);
            GetProcessUnitFromDefinition(processUnit);
            processUnit.OverridePuSpecificAttributes(puRows.First());
            processUnit.OverrideModelSpecificAttributes(puRows);
            return processUnit;
        }





        private static void CreateStructureFromExcelToProcessUnit(ProcessUnit pUnit, List<CustomCell> structureCells)
        {
            // Child units are created and assigned first, so connection parsing runs on a unit
            // whose ProcessUnits are already set when CreateConnection resolves From and To
            // through ComponentFromConnection.
            pUnit.ProcessUnits = structureCells.ToProcessUnits(pUnit);
            try
            {
                var connections = structureCells.ToConnections(pUnit);
                pUnit.SetConnections(connections.Item1, connections.Item2);
            }
            catch (Exception e)
            {
                // Only the message of a connection error is kept, behind the Structure sheet
                // prefix.
                throw new Exception("Connection parse error on structure sheet. Detailed exception is: " + e.Message);
            }
        }

        private static Tuple<List<Connection>, List<Connection>> ToConnections(this List<CustomCell> structureSheetCells, ProcessUnit sourcePu)
        {
            // The same Structure sheet is scanned twice, once for Internal connections and once
            // for External connections; the flag passed along marks each resulting Connection.
            var internalConnectionGroups =
                structureSheetCells.CreateTableContentGroups(
                    new Dictionary<string, string>() { { "Internal connections", "Internal connections" } },
                    CreateConnections,
                    sourcePu,
                    false);

            var externalConnectionGroups =
                structureSheetCells.CreateTableContentGroups(
                    new Dictionary<string, string>() { { "External connections", "External connections" } },
                    CreateConnections,
                    sourcePu,
                    true);

            // A missing internal or external table gives an empty list on that side of the tuple.
            return Tuple.Create(internalConnectionGroups.FirstOrDefault() ?? new List<Connection>(), externalConnectionGroups.FirstOrDefault() ?? new List<Connection>());
        }

        /// <summary>
        /// Generate a list of connections from an Excel file that includes the
        /// connection constellation.
        /// </summary>
        /// <param name="tableCells">
        /// The connection table cells.
        /// </param>
        /// <param name="markerCell">
        /// The marker cell holding the connection name header.
        /// </param>
        /// <param name="sourcePu">
        /// The process unit, from which the connection originates.
        /// </param>
        /// <param name="isExternal">
        /// If connection list if external or not.
        /// </param>
        /// <returns>
        /// List of connections<see cref="Connection"/>.
        /// </returns>
        private static List<Connection> CreateConnections(List<CustomCell> tableCells, CustomCell markerCell, ProcessUnit sourcePu, bool isExternal)
        {
            // A table without cells gives an empty list before any row is read.
            if (!tableCells.Any()) return new List<Connection>();
            // Each row becomes one connection, and the marker text tells CreateConnection which
            // column holds the connection name.
            return tableCells.GetTableRowCells(false)
                    .Select(rowCells => CreateConnection(rowCells, sourcePu, markerCell.UnformattedValue, isExternal)).ToList();
        }

        /// <summary>
        /// The name is read from the column whose header equals the marker text, such as Internal
        /// connections, so the name column shares its header with the table marker.
        /// </summary>
        private static Connection CreateConnection(IDictionary<string, CustomCell> tableRowCells, ProcessUnit sourcePu, string connectionNameHeader, bool isExternal)
        {
            // From and To are stored on the connection as text and also resolved to components of
            // the source unit.
            var columnType = tableRowCells.GetContent("Type");
            var columnFrom = tableRowCells.GetContent("From");
            var columnTo = tableRowCells.GetContent("To");

            try
            {
                var connection = Connection.Create(
                        tableRowCells.GetContent(connectionNameHeader),
                        Connection.TypeNameToEnum(columnType),
                        columnFrom,
                        sourcePu.ComponentFromConnection(columnFrom),
                        columnTo,
                        sourcePu.ComponentFromConnection(columnTo));
                connection.IsExternal = isExternal;
                return connection;
            }
            catch (Exception e)
            {
                // Any failure in building the connection is rethrown in the
                // SmtMessages.InvalidConnectionType format with the inner message and the source
                // unit's name and class.
                throw new Exception(string.Format(SmtMessages.InvalidConnectionType, e.Message, sourcePu.Name, sourcePu.Class));
            }
        }
        public static string GetConnectionPlaceholderName(string s)
        {
            // Returns the text after the last dot: Reactor.Outlet gives Outlet, a.b.c gives c, a
            // name ending in a dot gives an empty string, and a name with no dot also gives an
            // empty string.
            if (s.LastIndexOf(".") == -1)
                return string.Empty;

            else
                return s.Substring(s.LastIndexOf(".") + 1, s.Length - s.LastIndexOf(".") - 1);

        }

        #region apply unit definition

        private static void ApplyProcessUnitDefinition(ProcessUnit pUnit, List<CustomCell> unitSheetCells)
        {
            // Ports come from the Connections table; First throws InvalidOperationException when
            // the sheet has none, which GetProcessUnitFromDefinition wraps with the Unit sheet
            // message.
            var ports = unitSheetCells.CreateTableContentGroups(new Dictionary<string, string>(){{ "Connections", "Connections" }}, CreatePorts);
            pUnit.Ports = ports.First();

            // The MODELS table is merged into a UnitSheetInfo whose model ids and attribute maps
            // replace the unit's values below; a missing table makes First throw.
            var unitSheetInfo = (from p in unitSheetCells.CreateTableContentGroups(new Dictionary<string, string>(){{ "MODELS", "MODELS" }}, CreateUnitSheetInfo, pUnit)
                                 select p).First();

            pUnit.ModelIds = unitSheetInfo.ModelIds;
            pUnit.PUSpecificAttributes = unitSheetInfo.PuSpecificAttributes;
            pUnit.ModelSpecificAttributes = unitSheetInfo.ModelSpecificAttributes;
            pUnit.ModelSpecificExtensions = unitSheetInfo.ModelSpecificExtensions;
        }

        /// <summary>
        /// Each row's Connections cell is turned into one Port.
        /// </summary>
        private static List<Port> CreatePorts(List<CustomCell> tableCells, CustomCell markerCell)
        {
            return tableCells.GetTableRowCells(false)
                            .Select(rowCells => CreatePort(rowCells)).ToList();
        }

        private static Port CreatePort(IDictionary<string, CustomCell> tableRowCells)
        {
            var connections = tableRowCells.GetContent("Connections");
            try
            {
                return Port.CreateFromDefinition(connections);
            }
            catch (Exception ex)
            {
                // The error names the sheet of the row's first cell together with the inner
                // message, formatted by SmtMessages.InvalidPortDefinition.
                throw new Exception(string.Format(SmtMessages.InvalidPortDefinition, ex.Message, tableRowCells.First().Value.SheetName));
            }
        }

        /// <summary>
        /// Merged result of all model rows of a Unit sheet's MODELS table, copied onto the process
        /// unit by ApplyProcessUnitDefinition.
        /// </summary>
        private class UnitSheetInfo
        {
            public List<string> ModelIds { get; set; }
            public Dictionary<string, bool> PuSpecificAttributes { get; set; }
            public Dictionary<string, IDictionary<string, bool>> ModelSpecificAttributes { get; set; }
            public Dictionary<string, IDictionary<string, string>> ModelSpecificExtensions { get; set; }

            public UnitSheetInfo() { }
        }

        /// <summary>
        /// Per-row result of CreateUnitSheetInfoPerModel; its attribute collections are lazy
        /// sequences evaluated when CreateUnitSheetInfo builds its dictionaries.
        /// </summary>
        private class UnitSheetInfoPerModel
        {
            public string ModelId { get; set; }
            public IEnumerable<KeyValuePair<string, bool>> PuSpecificAttributes { get; set; }
            public KeyValuePair<string, IEnumerable<KeyValuePair<string, bool>>> ModelSpecificAttributes { get; set; }
            public KeyValuePair<string, IEnumerable<KeyValuePair<string, string>>> ModelSpecificExtensions { get; set; }

            public UnitSheetInfoPerModel() { }
        }

        /// <summary>
        /// The row query is not materialized, so each of the four property initializers below
        /// reruns CreateUnitSheetInfoPerModel over every row; rows whose model name cannot be
        /// resolved give null and are left out of all four.
        /// </summary>
        private static UnitSheetInfo CreateUnitSheetInfo(List<CustomCell> tableCells, CustomCell markerCell, ProcessUnit sourcePu)
        {
            // A unit sheet info object per each row that holds the actual info per row
            var unitSheetInfoPerModel =
                tableCells.GetTableRowCells(false)
                          .Select(rowCells => new { rowCells, info = CreateUnitSheetInfoPerModel(rowCells, sourcePu) })
                          .Where(a => a.info != null)
                          .Select(a => a.info);

            // Merge all rows of an item
            return new UnitSheetInfo
            {
                ModelIds = unitSheetInfoPerModel.Select(ui => ui.ModelId).ToList(),
                PuSpecificAttributes = unitSheetInfoPerModel.SelectMany(ui => ui.PuSpecificAttributes, (ui, attr) => attr).ToDictionary(attr => attr.Key, attr => attr.Value),
                ModelSpecificAttributes = unitSheetInfoPerModel.Select(ui => ui.ModelSpecificAttributes).ToDictionary(modelAttr => modelAttr.Key, modelAttr => (IDictionary<string, bool>)modelAttr.Value.ToDictionary(attr => attr.Key, attr => attr.Value)),
                ModelSpecificExtensions = unitSheetInfoPerModel.Select(ui => ui.ModelSpecificExtensions).ToDictionary(modelAttr => modelAttr.Key, modelAttr => (IDictionary<string, string>)modelAttr.Value.ToDictionary(attr => attr.Key, attr => attr.Value))
            };
        }

        private static UnitSheetInfoPerModel CreateUnitSheetInfoPerModel(IDictionary<string, CustomCell> tableRowCells, ProcessUnit sourcePu)
        {
            // Column positions split the row: cells between Position and MODELS are unit
            // attributes, cells whose header is in StringConstants.InheritParams are per-model
            // flags, and other cells right of MODELS are per-model extensions. With Position in B,
            // MODELS in E and an extension header in G, the cell in C becomes a unit attribute and
            // the cell in G an extension.
            var posCell = tableRowCells.GetCell("Position");
            var positionColumIndex = posCell.GetColumnNumber();

            var modelCell = tableRowCells.GetCell("MODELS");
            var modelColumIndex = modelCell.GetColumnNumber();
            // The MODELS text is mapped through the source unit's ModelNameFrom; an empty result
            // means the row names no model of this unit, and the row is skipped.
            var modelName = sourcePu.ModelNameFrom(modelCell.UnformattedValue);

            if (string.IsNullOrEmpty(modelName))
            {
                return null;
            }

            // Flags are keyed by the resolved model name, while ModelId keeps the raw MODELS text;
            // attribute and flag texts are converted with ToBool, extension texts are kept as they
            // are.
            return new UnitSheetInfoPerModel
            {
                ModelId = modelCell.UnformattedValue,
                PuSpecificAttributes = tableRowCells.Select(cellInfo => new { cellInfo, colIndex = cellInfo.Value.GetColumnNumber() })
                    .Where(a => a.colIndex > positionColumIndex && a.colIndex < modelColumIndex)
                    .Select(a => new KeyValuePair<string, bool>(a.cellInfo.Key, a.cellInfo.Value.UnformattedValue.ToBool())),
                ModelSpecificAttributes = new KeyValuePair<string, IEnumerable<KeyValuePair<string, bool>>>(modelName, tableRowCells
                    .Where(cellInfo => StringConstants.InheritParams.Contains(cellInfo.Key))
                    .Select(cellInfo => new KeyValuePair<string, bool>(cellInfo.Key, cellInfo.Value.UnformattedValue.ToBool()))),
                ModelSpecificExtensions = new KeyValuePair<string, IEnumerable<KeyValuePair<string, string>>>(modelName, tableRowCells
                    .Select(cellInfo => new { cellInfo, colIndex = cellInfo.Value.GetColumnNumber() })
                    .Where(a => a.colIndex > modelColumIndex && !StringConstants.InheritParams.Contains(a.cellInfo.Key))
                    .Select(a => new KeyValuePair<string, string>(a.cellInfo.Key, a.cellInfo.Value.UnformattedValue)))
            };
        }

        #endregion

        #region Replacements

        /// <summary>
        /// Reads the human/ASCII tables of the Sumoconv sheet and flattens all tables into one
        /// replacement list.
        /// </summary>
        private static List<Replacement> ToSumoConversions(this List<CustomCell> sumoConvCells)
        {
            var sumoConvTextLines = sumoConvCells.CreateTableContentGroups(
                    new Dictionary<string, string>(){{ "human", "human" }}, CreateSumoConversions);
            return sumoConvTextLines.SelectMany(sg => sg, (sg, s) => s).ToList();
        }

        private static List<Replacement> CreateSumoConversions(List<CustomCell> tableCells, CustomCell markerCell)
        {
            // Each table row gives one replacement.
            return tableCells.GetTableRowCells(true).Select(rowCells => CreateSumoConvReplacement(rowCells)).ToList();
        }

        private static Replacement CreateSumoConvReplacement(IDictionary<string, CustomCell> tableRowCells)
        {
            // Both sides use OriginalValue, unlike the other readers, which use UnformattedValue.
            var humanColumnCell = tableRowCells.GetCell("human");
            var asciiColumnCell = tableRowCells.GetCell("ASCII");
            return new Replacement
            {
                Replace = humanColumnCell.OriginalValue,
                ReplaceWith = asciiColumnCell.OriginalValue
            };
        }

        #region Species
        private static List<Replacement> ToSpecies(this List<CustomCell> speciesCells)
        {
            // Species tables are marked by a Species header; all tables are flattened into one
            // list.
            var speciesTextLines =
                speciesCells.CreateTableContentGroups(
                    new Dictionary<string, string>(){{ "Species", "Species" }}, CreateSpecies);
            return speciesTextLines.SelectMany(sg => sg, (sg, s) => s).ToList();
        }

        private static List<Replacement> CreateSpecies(List<CustomCell> tableCells, CustomCell markerCell)
        {
            // Each species row yields two replacements, added as a pair, so a table of n rows
            // gives 2n entries.
            var concLines = tableCells.GetTableRowCells(true).Select(rowCells => CreateSpeciesReplacement(rowCells));
            var replacements = new List<Replacement>();
            foreach (var concLine in concLines)
            {
                replacements.Add(concLine.Item1);
                replacements.Add(concLine.Item2);
            }
            return replacements;
        }

        private static Tuple<Replacement, Replacement> CreateSpeciesReplacement(IDictionary<string, CustomCell> tableRowCells)
        {
            var species = tableRowCells.GetContent("Species");
            var ascii = tableRowCells.GetContent("ASCII");

            // For Species Ca+2 with ASCII Ca the pair is [Ca+2] to conc_Ca and (Ca+2) to act_Ca,
            // so the bracket style around a name decides which prefix replaces it.
            var concTextLine = new Replacement()
            {
                Replace = $"[{species}]",
                ReplaceWith = $"conc_{ascii}"
            };
            return Tuple.Create(
                concTextLine,
                new Replacement()
                {
                    Replace = $"({species})",
                    ReplaceWith = $"act_{ascii}"
                });
        }
        #endregion

        #endregion

        #region Structure methods
        #region Spread Sheets and Other Files
        /// <summary>
        /// Sets up the replacement settings list from the system code xlsx file.
        /// </summary>
        public static void SetUpReplacements()
        {
            // Replacements is shared state on XLSXHandler: once it holds anything the workbook is
            // not read again, so the first successful call fixes the list.
            if (XLSXHandler.Replacements.Any()) return;
            var systemCodeHandler = XLSXHandler.GetHandler(FolderConfiguration.SystemFilesPath + "systemcode.xlsx", Logger);

            // Both tables come from systemcode.xlsx, the same workbook ApplySystemSettings reads.
            var replacements1 = ToSumoConversions(systemCodeHandler.GetCells("Sumoconv"));
            var replacements2 = ToSpecies(systemCodeHandler.GetCells("Species"));
            // Union puts the Sumoconv entries before the Species entries and drops entries that
            // are equal under Replacement's default equality comparer.
            XLSXHandler.Replacements = replacements1.Union(replacements2).ToList();
        }
        #endregion
        #endregion

        #endregion

        #region Process unit Methods

        public static void GetProcessUnitFromDefinition(ProcessUnit pUnit)
        {
            // Resolves the workbook from the unit's Class, then fills the unit in a fixed order
            // from the Parameters, Code, Components, Unit and Structure sheets; the lookup throws
            // when no file is found.
            var excelFile = GetProcessUnitFileName(pUnit);
            var handler = XLSXHandler.GetHandler(excelFile, Logger);
            try
            {
                pUnit.Parameters = CreateParametersFromCell(handler);
            }
            catch (Exception e)
            {
                throw new Exception("Can't create parameters from the excel file: " + excelFile + " sheet Parameters. Detailed exception is: " + e.Message);
            }

            try
            {
                pUnit.ProcessUnitCode = GetCodeFromCell(handler);
            }
            catch (Exception e)
            {
                throw new Exception("Can't create process codes from the excel file: " + excelFile + " sheet Code. Detailed exception is: " + e.Message);
            }

            try
            {
                var sVs = ToStateVariables(handler.GetCells("Components"), pUnit);
                // State variables from the Components sheet are appended when the unit already has
                // some, so earlier entries are kept.
                if (pUnit.StateVariables == null)
                {
                    pUnit.StateVariables = sVs;
                }
                else
                {
                    pUnit.StateVariables.AddRange(sVs);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Can't create process unit state variables from the excel file: " + excelFile + " sheet Components. Detailed exception is: " + e.Message);
            }

            try
            {
                // The Unit sheet supplies the ports, model ids and attribute maps of the class.
                ApplyProcessUnitDefinition(pUnit, handler.GetCells("Unit"));
            }
            catch (Exception e)
            {
                throw new Exception("Can't apply unit definition information from the excel file: " + excelFile + " sheet Unit. Detailed exception is: " + e.Message);
            }

            // The Structure step is not wrapped here; it builds child units, each loading its own
            // workbook through this method, and wraps only connection errors itself.
            CreateStructureFromExcelToProcessUnit(pUnit, handler.GetCells("Structure"));
        }

        private static string GetProcessUnitFileName(ProcessUnit pUnit)
        {
            string excelFileName;
            // The catalog is keyed by class name and filled by FindPuFileName, so a class is
            // searched on disk only until its first hit.
            if (ProcessUnitFileNameCatalog.TryGetValue(pUnit.Class, out excelFileName))
            {
                return excelFileName;
            }

            // Search order is Plant classes, then Process units under ProcessCodePath, then the
            // same two folders under AdditionalProcessCodePath; the second pair is searched only
            // when AdditionalModelBasePath is set.
            excelFileName = FindPuFileName(FolderConfiguration.ProcessCodePath + "Plant classes", pUnit.Class);

            // An empty string from FindPuFileName means not found and moves the search on to the
            // next folder.
            if (excelFileName != "")
            {
                return excelFileName;
            }

            excelFileName = FindPuFileName(FolderConfiguration.ProcessCodePath + "Process units", pUnit.Class);

            if (excelFileName != "")
            {
                return excelFileName;
            }

            // With no additional base path configured, the search ends here with an exception
            // naming the class.
            if (string.IsNullOrEmpty(FolderConfiguration.AdditionalModelBasePath))
            {
                throw new Exception("Process unit \"" + pUnit.Class + "\" not found.");
            }

            excelFileName = FindPuFileName(FolderConfiguration.AdditionalProcessCodePath + "Plant classes", pUnit.Class);

            if (excelFileName != "")
            {
                return excelFileName;
            }

            excelFileName = FindPuFileName(FolderConfiguration.AdditionalProcessCodePath + "Process units", pUnit.Class);

            if (excelFileName == "")
            {
                throw new Exception("Process unit \"" + pUnit.Class + "\" not found.");
            }

            return excelFileName;
        }

        private static string FindPuFileName(string path, string fileName)
        {
            if (!Directory.Exists(path))
                return "";

            // Searches path and all its subfolders for the class name plus .xlsx; the first path
            // Directory.GetFiles returns is used and cached.
            var selectedFailes = Directory.GetFiles(path, fileName + ".xlsx", SearchOption.AllDirectories);

            if (!selectedFailes.Any())
                return "";

            // Add throws if the class is already cataloged; callers reach this line only after a
            // catalog miss.
            ProcessUnitFileNameCatalog.Add(fileName, selectedFailes[0]);

            return selectedFailes[0];
        }

        #endregion Process unit Methods

        #region Model Methods
        /// <summary>
        /// Builds a model from its .xlsm workbook sheet by sheet; the order matters because
        /// ToCalculatedVariables reads the Species, EquilibriumMatrix and
        /// EquilibriumExtensionMatrix set by the earlier steps.
        /// </summary>
        public static Model CreateModel(string modelString)
        {
            var excelFile = GetModelFileName(modelString);
            var handler = XLSXHandler.GetHandler(excelFile, Logger);

            // The model name is the input passed through ToSafePath, and it is also the key of
            // GujerMatrixCache.
            var model = new Model { Name = modelString.ToSafePath() };

            try
            {
                model.Parameters = CreateParametersFromCell(handler);
            }
            catch (Exception e)
            {
                throw new Exception("Can't create parameters from excel file: " + excelFile + " sheet Parameters. Detailed exception is: " + e.Message);
            }
            try
            {
                // Gujer matrices are parsed once per model name: the first model keeps the parsed
                // instance, which is also stored in the cache, and later models get clones of it.
                // A null result is cached too, so later models with that name get no matrix.
                if (GujerMatrixCache.ContainsKey(model.Name))
                {
                    var gm = GujerMatrixCache[model.Name];
                    if (gm != null)
                    {
                        model.GujerMatrix = gm.Clone();
                    }
                }
                else
                {
                    // If parsing throws, nothing is cached and the next model with this name
                    // parses again.
                    model.GujerMatrix = handler.GetCells("Model").ToGujerMatrix();
                    GujerMatrixCache[model.Name] = model.GujerMatrix;
                }
            }
            catch (Exception e)
            {

                throw new Exception("Can't create Gujer matrix from excel file: " + excelFile + " sheet Model. Detailed exception is: " + e.Message);
            }

            try
            {
                // State variables of the model are parented to the model itself.
                model.StateVariables = ToStateVariables(handler.GetCells("Components"), model);
            }
            catch (Exception e)
            {
                throw new Exception("Can't create state variables from excel file: " + excelFile + " sheet Components. Detailed exception is: " + e.Message);
            }

            try
            {
                // The Algebraic model sheet is read with the same code table reader as the Code
                // sheet.
                model.AlgebraicSections = GetCodeFromCell(handler, "Algebraic model");
            }
            catch (Exception e)
            {
                throw new Exception("Can't create code entries from excel file: " + excelFile + " sheet Algebraic model. Detailed exception is: " + e.Message);
            }

            try
            {
                // The model is the namespace parent of its function definitions.
                model.FunctionDefinitions = ToFunctionDefinitions(handler.GetCells("Functions"), model);
                if (model.FunctionDefinitions == null)
                {
                    Log($"No functions in model {model.Name}.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Can't create function definitions from excel file: " + excelFile + " sheet Functions. Detailed exception is: " + e.Message);
            }

            try
            {
                // Species come from Symbol-headed tables read cell by cell, not through
                // CreateTableContentGroups.
                model.Species = CreateSpeciesFromCell(handler.GetCells("Species"), model);
            }
            catch (Exception e)
            {
                throw new Exception("Can't create species from Excel file: " + excelFile + " sheet Species. Detailed exception is: " + e.Message);
            }

            try
            {
                // The pH sheet is read twice, picking the Equilibrium matrix table here and the
                // Labeled array table next; a missing table gives an empty matrix.
                model.EquilibriumMatrix = CreateEquilibriumMatrixFromCell(handler.GetCells("pH"));
            }
            catch (Exception e)
            {
                throw new Exception("Can't create equilibirum matrix from excel file: " + excelFile + " sheet pH. Detailed exception is: " + e.Message);
            }

            try
            {
                model.EquilibriumExtensionMatrix = CreateExtensionMatrixFromCell(handler.GetCells("pH"));
            }
            catch (Exception e)
            {
                throw new Exception("Can't create equilibirum extension matrix from excel file: " + excelFile + " sheet pH. Detailed exception is: " + e.Message);
            }

            try
            {
                // Must follow the Species and pH steps because the calculated variables include
                // blocks built from them.
                model.MeasuredVariables = ToCalculatedVariables(handler.GetCells("Calculated variables"), model);
            }
            catch (Exception e)
            {
                throw new Exception("Can't create calculated variables from excel file: " + excelFile + " sheet Calculated variables. Detailed exception is: " + e.Message);
            }

            try
            {
                model.ModelCode = GetCodeFromCell(handler);
            }
            catch (Exception e)
            {
                throw new Exception("Can't create code entries from excel file: " + excelFile + " sheet Code. Detailed exception is: " + e.Message);
            }

            return model;
        }

      

        private static string GetModelFileName(string modelName)
        {
            var excelFileName = "";

            // Same lookup scheme as GetProcessUnitFileName, but models are searched as .xlsm files
            // under ModelBasePath and then AdditionalModelBasePath, the latter only when it is
            // set.
            if (ModelFileNameCatalog.TryGetValue(modelName, out excelFileName))
            {
                return excelFileName;
            }

            excelFileName = FindModelFileName(FolderConfiguration.ModelBasePath, modelName);

            if (excelFileName != "")
            {
                return excelFileName;
            }
            else if (string.IsNullOrEmpty(FolderConfiguration.AdditionalModelBasePath))
            {
                throw new Exception("Model \"" + modelName + "\" not found.");
            }

            excelFileName = FindModelFileName(FolderConfiguration.AdditionalModelBasePath, modelName);

            if (excelFileName == "")
            {
                throw new Exception("Model \"" + modelName + "\" not found.");
            }

            return excelFileName;
        }

        private static string FindModelFileName(string path, string fileName)
        {
            if (!Directory.Exists(path))
                return "";

            // The search is recursive; the first match is cached under the model name and
            // returned, and an empty string means not found.
            var selectedFailes = Directory.GetFiles(path, fileName + ".xlsm", SearchOption.AllDirectories);

            if (!selectedFailes.Any())
                return "";

            ModelFileNameCatalog.Add(fileName, selectedFailes.First());

            return selectedFailes.First();
        }

        #endregion Model Methods


        #region Common to Model and Process Unit
        #region Species Methods
        private static ParentedList<IonicSpecies> CreateSpeciesFromCell(List<CustomCell> listOfCells, Model parent)
        {
            var speciesList = new ParentedList<IonicSpecies>(parent);

            // A sheet may hold several species tables, one per Symbol header cell, and all of them
            // feed the same list.
            foreach (var symbolCell in listOfCells.Where(c => c.UnformattedValue.Equals(StringConstants.Symbol)).ToList())
            {
                // The Name, Unit, Rule and Principle/comment headers are looked up on the same row
                // as the Symbol header.
                var identifyColumn = listOfCells.FirstOrDefault(c => c.UnformattedValue.Equals(StringConstants.Name) && c.Row == symbolCell.Row);
                var unitColumn = listOfCells.FirstOrDefault(c => c.UnformattedValue.Equals(StringConstants.Unit) && c.Row == symbolCell.Row);
                var ruleColumn = listOfCells.FirstOrDefault(c => c.UnformattedValue.Equals(StringConstants.Rule) && c.Row == symbolCell.Row);
                var commentColumn = listOfCells.FirstOrDefault(c => c.UnformattedValue.Equals("Principle/comment") && c.Row == symbolCell.Row);

                var headers = new List<CustomCell>
                {
                    symbolCell,
                    identifyColumn,
                    unitColumn,
                    ruleColumn,
                    commentColumn
                };

                // Headers are sorted by numeric column so that First and Last give the leftmost
                // and rightmost table columns; Symbol in C and comment in G span columns C to G.
                headers.Sort((x, y) => (CellConversion.NumberFromExcelColumn(x.Column)).CompareTo(CellConversion.NumberFromExcelColumn(y.Column)));

                // A Symbol header with no cell directly beneath it has no rows and adds no
                // species.
                var endOfTable = !listOfCells.Any(c => c.Row == symbolCell.Row + 1 && c.Column.Equals(symbolCell.Column));

                var currentRow = symbolCell.Row + 1;
                while (!endOfTable)
                {
                    var symbol = listOfCells.FirstOrDefault(c => c.Row == currentRow && c.Column.Equals(symbolCell.Column));
                    var name = listOfCells.FirstOrDefault(c => identifyColumn != null && (c.Row == currentRow && c.Column.Equals(identifyColumn.Column)));
                    var unit = listOfCells.FirstOrDefault(c => c.Row == currentRow && c.Column.Equals(unitColumn.Column));
                    var rule = listOfCells.FirstOrDefault(c => c.Row == currentRow && c.Column.Equals(ruleColumn.Column));
                    var comment = listOfCells.FirstOrDefault(c => c.Row == currentRow && c.Column.Equals(commentColumn.Column));
                    // Cells missing in a row leave the matching species property at its default.
                    var species = new IonicSpecies();
                    if (symbol != null) species.Symbol = symbol.UnformattedValue;
                    if (name != null) species.Name = name.UnformattedValue;
                    if (unit != null) species.Unit = unit.UnformattedValue;
                    if (rule != null) species.Rules = Common.GetRulesFromCell(rule.UnformattedValue);
                    if (comment != null) species.Comment = comment.UnformattedValue;

                    speciesList.Add(species);

                    currentRow++;

                    // The table ends at the first row with no cell between the leftmost and
                    // rightmost header columns, so a row with only a comment still adds a species.
                    endOfTable = !listOfCells.Any(c => c.Row == currentRow && CellConversion.NumberFromExcelColumn(c.Column) >= CellConversion.NumberFromExcelColumn(headers.First().Column) &&
                    CellConversion.NumberFromExcelColumn(c.Column) <= CellConversion.NumberFromExcelColumn(headers.Last().Column));
                }
            }

            return speciesList;
        }

        #endregion

        #region Measured/Calculated variables

        private static MeasuredVariables ToCalculatedVariables(this List<CustomCell> source, Model parent)
        {
            var calculatedVariables = new MeasuredVariables();
            // Calculated-variable code comes from the sheet's code tables; three generated blocks
            // are appended after them: species sums, equilibrium row sums and labeled array sums.
            var code = source.ToCode(parent);
            calculatedVariables.AssignmentBlocks = code.AssignmentBlocks;
            calculatedVariables.NRBlocks = code.NRBlocks;

            // create a species assignment block
            calculatedVariables.AssignmentBlocks.Parent = parent;

            var speciesAssignmentBlock = CreateSpeciesAssignmentBlock(parent);
            calculatedVariables.AssignmentBlocks.Add(speciesAssignmentBlock);

            // create the equilibrium matrix block
            var equilibriumAssignmentBlock = CreateEquilibriumAuxiliaryAssignmentBlock(parent);
            calculatedVariables.AssignmentBlocks.Add(equilibriumAssignmentBlock);

            // create the extension matrix block
            var extensionAssignmentBlock = CreateExtensionMatrixAssignmentBlock(parent);
            calculatedVariables.AssignmentBlocks.Add(extensionAssignmentBlock);

            return calculatedVariables;
        }

        private static AssignmentBlock CreateSpeciesAssignmentBlock(Model model)
        {
            var speciesAssignmentBlock = new AssignmentBlock();
            // The assignments carry Equilibrium matrix as group info and the Equilibrium parameter
            // type.
            var assignments = speciesAssignmentBlock.Assignments;
            assignments.GroupInfo = "Equilibrium matrix";
            assignments.Type = Common.GetParameterType("Equilibrium");
            // Step through the species of the model and try to define the sum expression.
            foreach (var s in model.Species)
            {
                // A species' expression sums the entries in its column across all equilibrium
                // matrix rows, skipping rows without an entry or with an empty one; entries 1 and
                // 2 under H+ give H+ the expression 1+2. The expression is also stored back on the
                // species.
                s.Expression =
                    string.Join("+",
                            model.EquilibriumMatrix.Rows.Select(matrixRow => matrixRow.RowElements.FirstOrDefault(rowElement => rowElement.StateVariable == s.Symbol))
                                .Where(rowElement => rowElement != null && rowElement.Expression != "")
                                .Select(rowElement => rowElement.Expression));

                var ass = new SimpleAssignment(s.Symbol, s.Expression)
                {
                    Name = s.Name,
                    Unit = s.Unit,
                    Rules = s.Rules.ToList(),
                    Comment = s.Comment
                };

                assignments.Add(ass);
            }

            return speciesAssignmentBlock;
        }

        private static AssignmentBlock CreateEquilibriumAuxiliaryAssignmentBlock(Model model)
        {
            var assignmentBlock = new AssignmentBlock();
            var assignments = assignmentBlock.Assignments;
            assignments.GroupInfo = "Equilibrium matrix";
            assignments.Type = Common.GetParameterType("Equilibrium");

            foreach (var s in model.EquilibriumMatrix.Rows)
            {
                // Each equilibrium row becomes an assignment of its symbol to the sum of its
                // non-empty elements; elements 1, empty and K1 give 1+K1.
                var expression =
                    string.Join("+",  s.RowElements.Where(rowElement => rowElement.Expression != "")
                                .Select(rowElement => rowElement.Expression));

                var ass = new SimpleAssignment(s.Symbol, expression)
                {
                    Name = s.Name,
                    Unit = s.Unit,
                    Rules = s.Rules.ToList(),
                    Comment = s.Comment
                };

                assignments.Add(ass);
            }
            return assignmentBlock;
        }

        private static AssignmentBlock CreateExtensionMatrixAssignmentBlock(Model model)
        {
            var assignmentBlock = new AssignmentBlock();
            var assignments = assignmentBlock.Assignments;
            // Labeled array group info sets this block apart from the two Equilibrium matrix
            // blocks, though all three use the Equilibrium type.
            assignments.GroupInfo = "Labeled array";
            assignments.Type = Common.GetParameterType("Equilibrium");

            foreach (var s in model.EquilibriumExtensionMatrix.Rows)
            {
                // Each non-empty element is multiplied by its column's state variable before
                // summing: 2 under X and 0.5 under Y give (2*X)+(0.5*Y).
                var expression =
                    string.Join("+", s.RowElements.Where(rowElement => rowElement.Expression != "")
                                .Select(rowElement => $"({rowElement.Expression}*{rowElement.StateVariable})"));

                var ass = new SimpleAssignment(s.Symbol, expression)
                {
                    Name = s.Name,
                    Unit = s.Unit,
                    Rules = s.Rules.ToList(),
                    Comment = s.Comment
                };

                assignments.Add(ass);
            }

            return assignmentBlock;
        }
        #endregion Measured/Calculated variables methods

        #region Matrix methods

        private static EquilibriumMatrix CreateEquilibriumMatrixFromCell(List<CustomCell> listOfCells)
        {
            return CreateMatrixFromCells(listOfCells, "Equilibrium matrix");
        }

        private static EquilibriumMatrix CreateExtensionMatrixFromCell(List<CustomCell> listOfCells)
        {
            return CreateMatrixFromCells(listOfCells, "Labeled array");
        }

        private static EquilibriumMatrix CreateMatrixFromCells(List<CustomCell> sheetCells, string requestedTableType)
        {
            // Columns with these headers describe the row; every other column is treated as a
            // species column of the matrix.
            var nonSpeciesHeaders = new HashSet<string>(){StringConstants.Symbol, "Name", "Value", 
                                                                "Unit", "Decimals", "Rule", "Principle/comment" };

            // Every Symbol/Expression table of the sheet is parsed, and the one whose type equals
            // requestedTableType is kept; two tables of that type make SingleOrDefault throw, and
            // none gives an empty EquilibriumMatrix.
            var matrix = sheetCells.CreateTableContentGroups(DefaultTableMarkers, CreateMatrix, nonSpeciesHeaders)
                                    .SingleOrDefault(m => m.MatrixType == requestedTableType);
            return matrix ?? new EquilibriumMatrix();
        }

        private static EquilibriumMatrix CreateMatrix(List<CustomCell> tableCells, CustomCell markerCell, HashSet<string> nonSpeciesHeaders)
        {
            var matrix = new EquilibriumMatrix();
            var markerGroupInfo = tableCells.GetTableGroupInfo(markerCell);
            // The marker's Item1 text becomes MatrixType, the value compared with Equilibrium
            // matrix or Labeled array above.
            matrix.MatrixType = markerGroupInfo.Item1;

            var matrixRows = tableCells.GetTableRowCells(true).Select(rowCells => CreateMatrixRow(rowCells, nonSpeciesHeaders));
            matrix.Rows = matrixRows.ToList();

            return matrix;
        }

        private static EMRow CreateMatrixRow(IDictionary<string, CustomCell> tableRowCells, HashSet<string> nonSpeciesHeaders)
        {
            var symbol = tableRowCells.GetContent(StringConstants.Symbol);
            var name = tableRowCells.GetContent(StringConstants.Name);
            var value = tableRowCells.GetContent("Value");
            var unit = tableRowCells.GetContent(StringConstants.Unit);
            var decimals = tableRowCells.GetContent(StringConstants.Decimals);
            var rule = tableRowCells.GetContent(StringConstants.Rule);
            var comment = tableRowCells.GetContent("Principle/comment");

            var matrixRow = new EMRow()
            {
                Symbol = symbol,
                Name = name,
                Value = value,
                Unit = unit,
                Decimals = decimals,
                Rules = Common.GetRulesFromCell(rule),
                Comment = comment,
            };

            var matrixRowBody = tableRowCells.Where(kvp => !nonSpeciesHeaders.Contains(kvp.Key));

            // Each remaining cell becomes an element keyed by its header, with its text passed
            // through Common.ToPowerExpression.
            matrixRow.RowElements = matrixRowBody.Select(kvp => new EMRowElement(kvp.Key, Common.ToPowerExpression(kvp.Value.UnformattedValue))).ToList();

            return matrixRow;
        }

        private static GujerMatrix ToGujerMatrix(this List<CustomCell> source)
        {
            // Columns other than these five hold the matrix coefficients; SingleOrDefault returns
            // null when the Model sheet has no table and throws when it has more than one.
            var expectedHeaders = new HashSet<string>() { "j", StringConstants.Symbol, "Name", "Rate expression (rj)", "Reaction" };
            return
                source.CreateTableContentGroups(DefaultTableMarkers, CreateGujerMatrix, expectedHeaders).SingleOrDefault();
        }

        private static GujerMatrix CreateGujerMatrix(List<CustomCell> tableCells, CustomCell markerCell, HashSet<string> nonInnerHeaders)
        {
            return new GujerMatrix
            {
                Rows = tableCells.GetTableRowCells(true)
                    .Select(rowCells => CreateGujerMatrixRow(rowCells, nonInnerHeaders)).ToList()
            };
        }

        private static GMRow CreateGujerMatrixRow(IDictionary<string, CustomCell> tableRowCells, HashSet<string> nonInnerHeaders)
        {
            // The j column must parse as an integer, otherwise int.Parse throws FormatException;
            // square brackets in the rate expression become parentheses, so [S]/(K+[S]) becomes
            // (S)/(K+(S)).
            var matrixRow = new GMRow()
            {
                RowIndex = int.Parse(tableRowCells.GetContent("j")),
                Symbol = tableRowCells.GetContent(StringConstants.Symbol),
                Name = tableRowCells.GetContent(StringConstants.Name),
                RateExpression = tableRowCells.GetContent("Rate expression (rj)").Replace("[", "(").Replace("]", ")")
            };

            // Every column outside the five descriptive headers becomes an element keyed by its
            // header, with its coefficient passed through ToPowerExpression.
            matrixRow.RowElements = tableRowCells.Where(kvp => !nonInnerHeaders.Contains(kvp.Key))
                .Select(kvp => new GMRowElement(kvp.Key, Common.ToPowerExpression(kvp.Value.UnformattedValue))).ToList();
            return matrixRow;
        }
        #endregion
        #endregion

        #region Code structure methods

        public static CodeContainer ToCode(this List<CustomCell> source, INamespaceProvider parent)
        {
            var svGroups = new CodeContainer();
            // Tables are found with the Inputs/Outputs markers; each table yields a list of code
            // objects, flattened here. With a null parent the new container is the parent handed
            // to every group.
            var codeGroups = source.CreateTableContentGroups(CppTableMarkers, CreateCodeGroups, parent ?? svGroups).SelectMany(list => list, (list, obj) => obj).ToList();
            if (!codeGroups.Any()) return svGroups;
            // Objects are sorted into the container by runtime type; OfType skips null, so an
            // assignment table without rows, for which CreateAssignmentBlock returns null, leaves
            // no entry. Array groups arrive as sequences of tables and are flattened.
            svGroups.AssignmentBlocks.AddRange(codeGroups.OfType<AssignmentBlock>());
            svGroups.ArrayTables.AddRange(codeGroups.OfType<IEnumerable<CodeArrayTable>>().SelectMany(cats => cats, (cats, cat) => cat));
            svGroups.CppCodes.AddRange(codeGroups.OfType<CppCode>());
            svGroups.NRBlocks.AddRange(codeGroups.OfType<NRBlock>());
            svGroups.IfBlocks.AddRange(codeGroups.OfType<IfBlock>());
            return svGroups;
        }

        private static List<object> CreateCodeGroups(List<CustomCell> tableCells, CustomCell markerCell, INamespaceProvider parent)
        {
            var markerInfo = tableCells.GetTableGroupInfo(markerCell);
            var tableType = markerInfo.Item1;
            // Any table type containing Array is normalized to Array so the row and group switches
            // below recognise it.
            if (tableType.Contains("Array"))
            {
                tableType = "Array";
            }
            // Rows are converted once, by table type, and the resulting list is shared by every
            // group built from this context.
            var createContext = new TableEntityCreateContext
                                {
                                    TableType = tableType,
                                    GroupInfo = markerInfo.Item2,
                                    TypeInfo = markerInfo.Item3,
                                    Parent = parent,
                                    EntityRows = tableCells.GetTableRowCells(true)
                                    .Select(rowCells => CreateCodeGroupRow(rowCells, tableType)).ToList()
                                };

            // Item3 may name several code locations; with none, one group is built with
            // EntityCodeLocation left at its default, otherwise one group per location.
            var codeLocations = markerInfo.Item3.ToCodeLocations();
            var codes = new List<object>();
            if (!codeLocations.Any())
            {
                codes.Add(CreateGroup(createContext, tableType));
                return codes;
            }

            foreach (var entityCodeLocation in codeLocations)
            {
                // The context is reused and only its location changes, so groups share the same
                // row objects unless their builder copies them.
                createContext.EntityCodeLocation = entityCodeLocation;
                codes.Add(CreateGroup(createContext, tableType));
            }
            return codes;
        }

        /// <summary>
        /// Carries a table's type, group info, type text, parent and converted rows into the group
        /// builders; EntityCodeLocation is set per code location by CreateCodeGroups.
        /// </summary>
        [ComVisible(false)]
        public class TableEntityCreateContext
        {
            public string TableType { get; set; }
            public string TypeInfo { get; set; }
            public CodeLocation EntityCodeLocation { get; set; }
            public string GroupInfo { get; set; }
            public INamespaceProvider Parent { get; set; }
            public IEnumerable<object> EntityRows { get; set; }
        }

        /// <summary>
        /// Picks the group builder from the normalized table type; any type not listed, including
        /// Simple Code, becomes an assignment block. It has to agree with CreateCodeGroupRow,
        /// because each builder casts EntityRows to the row type produced there.
        /// </summary>
        private static object CreateGroup(TableEntityCreateContext createContext, string tableType)
        {
            switch (tableType)
            {
                case "Array":
                    return
                        CreateCodeArrayTables(createContext);
                case "Newton-Raphson":
                    return
                        CreateNRBlock(createContext);
                case "C++ Code":
                    return 
                        CreateCppCode(createContext);
                case "if block":
                    return CreateIfBlock(createContext);
                default:
                    return
                        CreateAssignmentBlock(createContext);
            }
        }

        /// <summary>
        /// Builds the row object each group builder expects: SimpleAssignment, CodeArrayRow,
        /// CppCodeInfo, NREntry or IfBlockInfo; a mismatch with CreateGroup would make the cast
        /// there throw InvalidCastException.
        /// </summary>
        private static object CreateCodeGroupRow(IDictionary<string, CustomCell> rowCells, string tableType)
        {
            switch (tableType)
            {
                case "Simple Code":
                    return
                        CreateAssignment(rowCells);
                case "Array":
                    return
                        CreateCodeArrayRow(rowCells);
                case "C++ Code":
                    return
                        CreateCppCodeInfo(rowCells);
                case "Newton-Raphson":
                    return
                        CreateNREntry(rowCells);
                case "if block":
                    return CreateIfBlockEntry(rowCells);
                default:
                    return
                        CreateAssignment(rowCells);
            }
        }

        public static IEnumerable<CodeArrayTable> CreateCodeArrayTables(TableEntityCreateContext createContext)
        {
            var codeTables = new List<CodeArrayTable>();
            var rows = new List<CodeArrayRow>();
            var sourceCodeRows = createContext.EntityRows.Cast<CodeArrayRow>().ToArray();
            // Rows without a symbol collect as the body of the next row that has one, which closes
            // a table under its symbol without joining its body. Rows B1, B2, K give table K with
            // rows B1 and B2; symbol-less rows after the last symbol row are dropped.
            foreach (var row in sourceCodeRows)
            {
                // Commas in symbols become underscores, so a,b is named a_b; the rows are shared
                // across code locations, so later runs see the already replaced symbol.
                row.Symbol = row.Symbol.Replace(",", "_");
                if (string.IsNullOrEmpty(row.Symbol))
                {
                    rows.Add(row);
                    continue;
                }

                var codeTable = new CodeArrayTable()
                {
                    Parent = createContext.Parent,
                    CodeArrayRows = rows,
                    CodeLocation = createContext.EntityCodeLocation,
                    GroupInfo = createContext.GroupInfo,
                    NestingId = GetNestingId(createContext.TableType),
                    Symbol = row.Symbol,
                    Rules = row.Rules.ToList()
                };
                codeTable.DetermineRowExpressions();
                codeTables.Add(codeTable);
                rows = new List<CodeArrayRow>();
            }

            // check for codetables with only one CodeArrayRow - they do not have symbol names on them
            foreach (var at in codeTables)
            {
                // A symbol row with no preceding body rows becomes a one-row table holding itself;
                // Single throws when two rows share that symbol.
                if (!at.CodeArrayRows.Any())
                {
                    at.CodeArrayRows = new List<CodeArrayRow>() {
                        sourceCodeRows.Single(r =>r.Symbol == at.Symbol)
                        };
                    at.DetermineRowExpressions();
                }
            }
            if (codeTables.Any()) return codeTables;
            // A group without any symbol row yields no tables and throws with the group info and
            // code location.
            throw new Exception($"Missing Array Symbol in group: {createContext.GroupInfo}, code location: {createContext.EntityCodeLocation.Block}.");
        }

        private static NRBlock CreateNRBlock(TableEntityCreateContext createContext)
        {
            var codeBlock = new NRBlock()
            {
                Parent = createContext.Parent,
                CodeLocation = createContext.EntityCodeLocation
            };

            // The group info is recorded on the entry list of the block.
            codeBlock.NREntries.GroupInfo = createContext.GroupInfo;

            var nrEntries = createContext.EntityRows.Cast<NREntry>();

            // Every NR entry is parented to this block; the entries are the shared row objects, so
            // when several code locations are built the last block becomes their parent.
            foreach (var nrEntry in nrEntries)
            {
                nrEntry.Parent = codeBlock;
            }
            codeBlock.NREntries.AddRange(nrEntries);
            return codeBlock;
        }

        /// <summary>
        /// One C++ code row: its code line and optional input and output identifiers.
        /// </summary>
        private class CppCodeInfo
        {
            public string Expression { get; set; }
            public TypedIdentifier Input { get; set; }
            public TypedIdentifier Output { get; set; }
        }

        private static CppCode CreateCppCode(TableEntityCreateContext createContext)
        {
            var cppCodeInfos = createContext.EntityRows.Cast<CppCodeInfo>().ToArray();
            // Code lines are joined with newlines and framed by one leading and two trailing
            // newlines: lines a=1 and b=2 give a newline, a=1, newline, b=2 and two newlines.
            // Outputs become left-hand identifiers and Inputs right-hand ones; rows without them
            // add nothing to those lists.
            var cppCode = new CppCode()
            {
                Parent = createContext.Parent,
                CodeLocation = createContext.EntityCodeLocation,
                Code = $"{"\n"}{string.Join("\n", (cppCodeInfos).Select(i => i.Expression))}{"\n"}{"\n"}",
                LHSIdentifiers = cppCodeInfos.Where(i => i.Output != null).Select(i => i.Output).ToList(),
                RHSIdentifiers = cppCodeInfos.Where(i => i.Input != null).Select(i => i.Input).ToList(),
            };

            // Both identifier lists are parented to the code object once it exists.
            cppCode.LHSIdentifiers.SetParent(cppCode);
            cppCode.RHSIdentifiers.SetParent(cppCode);
            return cppCode;
        }

        /// <summary>
        /// CreateIfBlockEntry sets one property per row: a branch header, an array row or a simple
        /// assignment.
        /// </summary>
        private class IfBlockInfo
        {
            public IfBlockEntry BranchHeader { get; set; }
            public SimpleAssignment BranchCode { get; set; }
            public CodeArrayRow BranchArrayCode { get; set; }
        }

        private static IfBlock CreateIfBlock(TableEntityCreateContext createContext)
        {
            var ifBlock = new IfBlock()
            {
                Parent = createContext.Parent,
                GroupInfo = createContext.GroupInfo,
                CodeLocation = createContext.EntityCodeLocation,
                NestingId = GetNestingId(createContext.TableType)
            };
            IfBlockEntry cachedIfBlockElement = null;
            // Header rows start a new branch and later code rows attach to the most recent header,
            // so rows H1, c1, c2, H2, c3 give H1 with c1 and c2, and H2 with c3.
            foreach (var ifInfo in createContext.EntityRows.Cast<IfBlockInfo>())
            {
                if (ifInfo.BranchHeader != null)
                {
                    ifBlock.IfBlockEntries.Add(ifInfo.BranchHeader);
                    cachedIfBlockElement = ifInfo.BranchHeader;
                }
                else if (ifInfo.BranchArrayCode != null)
                {
                    cachedIfBlockElement.ConditionalArrayCodes.Add(ifInfo.BranchArrayCode);
                }
                else if (ifInfo.BranchCode != null)
                {
                    cachedIfBlockElement.ConditionalCodes.Add(ifInfo.BranchCode);
                }
            }
            return ifBlock;
        }

        private static AssignmentBlock CreateAssignmentBlock(TableEntityCreateContext createContext)
        {
            var source = createContext.EntityRows.Cast<SimpleAssignment>();
            // Returns null for a table with no rows; ToCode drops the null.
            if (!source.Any()) return null;
            var ab = new AssignmentBlock() { Parent = createContext.Parent, CodeLocation = createContext.EntityCodeLocation };
            // keep track of group of assignments and its type as well
            ab.Assignments.GroupInfo = createContext.GroupInfo;
            // The Item3 type text of the marker becomes the parameter type of the assignments.
            ab.Assignments.Type = Common.GetParameterType(createContext.TypeInfo);
            // Assignments are cloned so each block built for a different code location owns its
            // copies, and each copy is parented to this block.
            ab.Assignments.AddRange(source.Select(a => a.Clone()));
            ab.Assignments.ForEach(a => a.Parent = ab);
            return ab;
        }

        private static SimpleAssignment CreateAssignment(IDictionary<string, CustomCell> tableRowCells)
        {
            var symbol = tableRowCells.GetContent("Symbol");
            var expression = tableRowCells.GetContent("Expression");
            var rule = tableRowCells.GetContent(StringConstants.Rule);

            // The expression is passed through Common.ToPowerExpression; the other columns are
            // copied as read.
            return new SimpleAssignment(symbol, Common.ToPowerExpression(expression))
            {
                Name = tableRowCells.GetContent(StringConstants.Name),
                Rules = Common.GetRulesFromCell(rule),
                Unit = tableRowCells.GetContent(StringConstants.Unit),
                Comment = tableRowCells.GetContent("Principle/comment")
            };
        }

        private static CodeArrayRow CreateCodeArrayRow(IDictionary<string, CustomCell> tableRowCells)
        {
            var rule = tableRowCells.GetContent(StringConstants.Rule);

            // Each column matched by GetContentLike for the Expression header is kept under its
            // header name, converted with Common.ToPowerExpression.
            return new CodeArrayRow()
            {
                Symbol = tableRowCells.GetContent(StringConstants.Symbol),
                Name = tableRowCells.GetContent(StringConstants.Name),
                Rules = Common.GetRulesFromCell(rule),
                Unit = tableRowCells.GetContent(StringConstants.Unit),
                Comment = tableRowCells.GetContent("Principle/comment"),
                ExpressionsWithColumn = tableRowCells.GetContentLike(StringConstants.Expression).ToDictionary(k => k.Key, v => Common.ToPowerExpression(v.Value.UnformattedValue))
            };
        }

        private static CppCodeInfo CreateCppCodeInfo(IDictionary<string, CustomCell> tableRowCells)
        {
            var inputExpr = Common.ToPowerExpression(tableRowCells.GetContent("Inputs"));
            var outputExpr = Common.ToPowerExpression(tableRowCells.GetContent("Outputs"));
            var rule = tableRowCells.GetContent(StringConstants.Rule);

            // The Rule cell applies to both identifiers; an empty Inputs or Outputs cell leaves
            // that side null, so CreateCppCode skips it.
            return new CppCodeInfo()
            {
                Expression = tableRowCells.GetContent(StringConstants.Expression),
                Input = string.IsNullOrEmpty(inputExpr) ? null : new TypedIdentifier(inputExpr, Common.GetRulesFromCell(rule)),
                Output = string.IsNullOrEmpty(outputExpr) ? null : new TypedIdentifier(outputExpr, Common.GetRulesFromCell(rule))
            };
        }

        private static NREntry CreateNREntry(IDictionary<string, CustomCell> tableRowCells)
        {
            var symbol = tableRowCells.GetContent(StringConstants.Symbol);
            var expression = tableRowCells.GetContent("Target");
            var lowerLimit = tableRowCells.GetContent(StringConstants.Minimum);
            var upperLimit = tableRowCells.GetContent(StringConstants.Maximum);
            var unit = tableRowCells.GetContent(StringConstants.Unit);
            var decimals = tableRowCells.GetContent(StringConstants.Decimals);
            var rule = tableRowCells.GetContent(StringConstants.Rule);
            var comment = tableRowCells.GetContent("Principle/comment");
            var value = tableRowCells.GetContent(StringConstants.Value);

            // The Target column supplies the expression, Minimum and Maximum the limits, and Value
            // goes to the constructor.
            return new NREntry(symbol, Common.ToPowerExpression(expression), value)
            {
                Name = tableRowCells.GetContent(StringConstants.Name),
                Minimum = lowerLimit,
                Maximum = upperLimit,
                Unit = unit,
                Decimals = decimals,
                Rules = Common.GetRulesFromCell(rule),
                Comment = comment
            };
        }

        private static IfBlockInfo CreateIfBlockEntry(IDictionary<string, CustomCell> tableRowCells)
        {
            var symbol = tableRowCells.GetContent(StringConstants.Symbol);

            // A row without a symbol is a branch header; its Level is the column number of its
            // Operator cell, so nesting follows how far right the operator sits.
            if (string.IsNullOrEmpty(symbol))
            {
                return new IfBlockInfo()
                {
                    BranchHeader = new IfBlockEntry()
                    {
                        Operator = tableRowCells.GetContent("Operator"),
                        Condition = Common.ToPowerExpression(tableRowCells.GetContent("Condition")),
                        Level = tableRowCells.GetCell("Operator").GetColumnNumber()
                    }
                };
            }
            // Symbols for which IsArray is true give array rows; every other symbol gives a simple
            // assignment.
            if (symbol.IsArray())
            {
                return new IfBlockInfo()
                {
                    BranchArrayCode = CreateCodeArrayRow(tableRowCells)
                };
            }
            return new IfBlockInfo()
            {
                BranchCode = CreateAssignment(tableRowCells)
            };

        }

        /// <summary>
        /// Returns the text after the last #: Array#2 gives 2, and an empty input or one without #
        /// gives an empty string.
        /// </summary>
        private static string GetNestingId(string codeTypeCell)
        {
            if (string.IsNullOrEmpty(codeTypeCell)) return "";
            var pos = codeTypeCell.LastIndexOf("#");
            if (pos != -1)
            {
                return codeTypeCell.Substring(pos + 1);
            }
            return "";
        }

        #endregion Code structure methods

        #region State variables structure methods

        private static ParentedList<StateVariable> ToStateVariables(this List<CustomCell> source, INamespaceProvider parent)
        {
            var svGroups = new ParentedList<StateVariable>(parent);
            // Only the first Symbol/Expression table of the sheet is used; a sheet without one
            // gives an empty list parented to parent.
            var sv = source.CreateTableContentGroups(DefaultTableMarkers, CreateStateVariables, parent).ToList();
            if (!sv.Any()) return svGroups;
            svGroups.AddRange(sv.First());
            return svGroups;
        }

        private static IEnumerable<StateVariable> CreateStateVariables(List<CustomCell> tableCells, CustomCell markerCell, INamespaceProvider parent)
        {
            return tableCells.GetTableRowCells(true).Select(rowCells => CreateStateVariable(rowCells, parent));
        }

        private static StateVariable CreateStateVariable(IDictionary<string, CustomCell> tableRowCells, INamespaceProvider parent)
        {
            var sv = new StateVariable()
            {
                Parent = parent
            };

            // Symbol, Name and Rule are set directly; every other column is passed to SetProperty
            // by header name and cell text.
            foreach (var kvp in tableRowCells)
            {
                switch (kvp.Key)
                {
                    case "Symbol":
                        sv.Symbol = kvp.Value.UnformattedValue;
                        break;
                    case "Name":
                        sv.Name = kvp.Value.UnformattedValue;
                        break;
                    case "Rule":
                        sv.Rules = Common.GetRulesFromCell(kvp.Value.UnformattedValue);
                        break;
                    default:
                        sv.SetProperty(kvp.Key, kvp.Value.UnformattedValue);
                        break;
                }
            }

            // Damp is true when any rule equals damping ignoring case; a rule such as Damping
            // factor does not match, because Contains compares whole strings.
            sv.Damp = sv.Rules.Select(r => r.ToLower()).Contains("Damping".ToLower());
            return sv;
        }

        #endregion State variables structure methods

        #region logging methods
        /// <summary>
        /// Set the logger and trace level.
        /// </summary>
        /// <param name="logger">The logger object.</param>
        /// <param name="tracelevel">The trace level.</param>
        public static void SetLogger(ISumoLogger logger, int tracelevel = 0)
        {
            // The trace level defaults to 0, at which messages at the default level 1 are
            // suppressed.
            Logger = logger;
            SmtTraceLevel = tracelevel;
        }

        /// <summary>
        /// Log trace messages at different levels.
        /// 0 - None, 1 - System files, models, 2 - plant, process unit and subclass instance level files, 3 - excel parse, 4 - details.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="level">The requested trace level.</param>
        internal static void Log(string message, int level = 1)
        {
            // Nothing is written until SetLogger has supplied a logger.
            if (Logger == null)
                return;
            // Messages above the trace level are dropped: with level 2, Log(m) and Log(m, 2) are
            // written and Log(m, 3) is not.
            if (level > SmtTraceLevel)
                return;

            Logger.LogInfo("SMT", message);
        }

        /// <summary>
        /// Same filtering as Log, but writes through Logger.LogError.
        /// </summary>
        internal static void LogError(string message, int level = 1)
        {
            if (Logger == null)
                return;
            if (level > SmtTraceLevel)
                return;

            Logger.LogError("SMT", message);
        }

        /// <summary>
        /// Writes an empty line, with the same logger and level checks as Log.
        /// </summary>
        internal static void Log(int level = 1)
        {
            if (Logger == null)
                return;
            if (level > SmtTraceLevel)
                return;

            Logger.NewLine();
        }

        #endregion logging methods
    }
}
