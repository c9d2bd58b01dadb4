/*
 * Loads a plant's process code and translates it into an XML model file. The process code consists
 * of a plant instance file, a shared systemcode file, model files and process-unit files, all read
 * through a ProcessCodeReader.ProcessCode reader. CreateFromExe or Init reads configuration and
 * systemcode; the systemcode step installs a PreProcessor built from systemcode's replacement
 * table. CreateRoot then builds the ProcessUnit tree and attaches the registered models, global
 * attributes and handlings. SerializeToXml expands that tree into a grouped cache and hands it to
 * smtMediator, which builds, sorts and streams the XML. Calls share the registered models, a
 * per-model parameter cache, the current preprocessor and the plant-instance attributes and
 * handlings; other members expand single lines or sheets on demand or dump expansions as Gremlin
 * scripts or plain XML listings.
 */
using ProcessCodeLexer;
using ProcessCodeReader;
using ProcessCodeTranslator.Events;
using SMT.ProcessCodeTranslator;
using SumoModelTranslator20;
using Utl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ExcelParser = SumoModelTranslator20.ExcelParser;
using IO = System.IO;
using Math = System.Math;

namespace ProcessCodeTranslator {
    /// <summary>
    /// Instances come from CreateFromExe, from CreateWithoutSystemCode, or from the public
    /// constructor followed by Init. The public constructor leaves logger and project null, and
    /// most members read files through project.
    /// </summary>
    public sealed class Translator : ITranslateProcessCode {
        /// <summary>
        /// Resolves names to full file paths over its search paths; it is initialised from the
        /// plant file only in CreateFromExe.
        /// </summary>
        private readonly Configuration config = new Configuration();
        public ISumoLogger logger;

        /// <summary>
        /// Maps a model name to the set of its parameter symbols after preprocessing. It is filled
        /// once per name by InitModelParameterCache and handed to every ProcessUnit that CreateRoot
        /// creates.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> modelParameterCache =
            new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Models registered by id. AddModelWithCheck can replace this with a fresh, empty source,
        /// which drops every model registered before.
        /// </summary>
        private ExpansionSource modelController = new ExpansionSource();
        /// <summary>
        /// Starts as a DefaultPreProcessor until ParseSystemCode or SetPreprocessor installs
        /// another one; AddModel verifies species only after that swap.
        /// </summary>
        private IPreProcess preproc = new DefaultPreProcessor();
        private ProcessCodeReader.ProcessCode project;
        /// <summary>
        /// Global attributes that SerializeToXml passes to StreamXmlDoc; starts as the shared empty
        /// list from Empty.
        /// </summary>
        private IList<SumoCode> plantInstanceAttributes = Empty<SumoCode>.Elements;

        /// <summary>
        /// Ungrouped handling rows keyed by group; GetGlobalHandlings overwrites this from the
        /// plant instance when one is loaded.
        /// </summary>
        private GroupedList<SumoCode> plantInstanceHandlings =
            new GroupedList<SumoCode>();

        /// <summary>
        /// Set only by CreateFromExe. When it is null, GetGlobalAttributes and GetGlobalHandlings
        /// fall back on the values given through the setters.
        /// </summary>
        private SourceCode plantInstance;
        private ProcessUnit root;
        /// <summary>
        /// Builds and writes the XML, and holds the cancel flag exposed by IsXmlGenerationCanceled.
        /// </summary>
        public SMTMediator smtMediator = new SMTMediator();
        private SourceCode systemCode;

        /// <summary>
        /// Creates the reader up front so the factory methods can read files at once, and gives
        /// ExcelParser the same logger.
        /// </summary>
        private Translator(ISumoLogger logger, bool includeBalancing, string cacheDir, string installCacheDir) {
            this.logger = logger;
            ExcelParser.SetLogger(logger);
            project = new ProcessCodeReader.ProcessCode(logger, includeBalancing, cacheDir, installCacheDir);
        }

        /// <summary>
        /// Leaves logger and project null, so Init must run before anything that reads files.
        /// </summary>
        public Translator() {
        }

        public string PlantFileName { get; private set; }

        /// <summary>
        /// Empty string until CreateRoot has set root.
        /// </summary>
        public string PlantName => root != null ? root.Name : "";

        public ProcessUnit PlantClass => root;

        /// <summary>
        /// SerializeToXml checks this flag before starting and again after streaming, and deletes
        /// the output file when it is set by then.
        /// </summary>
        public bool IsXmlGenerationCanceled {
            get => smtMediator.plant.IsXmlGenerationCanceled;
            set => smtMediator.plant.IsXmlGenerationCanceled = value;
        }

        /// <summary>
        /// The order of steps matters: plant configuration first, then search paths, then
        /// systemcode (which installs the preprocessor used for later reads), then the plant
        /// instance. An error tuple is returned only for configuration failures. A
        /// GUIFriendlyException raised inside the try gets the plant name attached before it is
        /// rethrown; exceptions from ParseSystemCode and the instance read are not tagged.
        /// </summary>
        public static (ITranslateProcessCode ProcessCode, IError Error) CreateFromExe(string plantFileName,
            ISet<string> searchPathEntries, ISumoLogger logger, bool includeBalancing, string cacheDir, string installCacheDir) {
            var it = new Translator(logger, includeBalancing, cacheDir, installCacheDir) { PlantFileName = plantFileName };
            IError error = it.config.InitFrom(plantFileName);
            if (error != null) {
                return (null, error);
            }

            it.config.AddSearchPaths(searchPathEntries);
            it.ParseSystemCode();
            it.plantInstance = it.project.GetSourceCode(plantFileName);
            try {
                // Item1 becomes the root's name and Item2 the unit file name given to CreateRoot.
                Tuple<string, string> unitDetails = it.ParseUnit(it.plantInstance);
                var root = it.CreateRoot(unitDetails.Item1, unitDetails.Item2, null);

                // A $name filter set to null, combined with NotEqual, keeps only rows that carry a
                // name. The instance's named Code and Parameters rows are added after CreateRoot
                // has already loaded components.
                var fltr = new CodeQueryFilter();
                fltr.SetProperty("$name", null);
                root.AddCode(it.plantInstance.GetTaggedCode<SumoCode>("Code", fltr, SourceCodeExtension.NotEqual));
                root.AddParameters(it.plantInstance.GetTaggedCode<SumoCode>("Parameters", fltr, SourceCodeExtension.NotEqual));
                return (it, null);
            } catch (GUIFriendlyException e) {
                e.Data[ExDataKey.PlantInstance] = it.PlantName;
                throw e;
            }
        }

        /// <summary>
        /// Performs the private constructor's setup plus CreateFromExe's search-path and systemcode
        /// steps, but skips the plant configuration; returns this so calls can chain.
        /// </summary>
        public ITranslateProcessCode Init(ISet<string> searchPathEntries, ISumoLogger logger, bool includeBalancing,
            string cacheDir, string installCacheDir) {
            this.logger = logger;
            ExcelParser.SetLogger(logger);
            project = new ProcessCodeReader.ProcessCode(logger, includeBalancing, cacheDir, installCacheDir);
            config.AddSearchPaths(searchPathEntries);
            ParseSystemCode();
            return this;
        }

        /// <summary>
        /// Reuses an existing reader in place of the one the constructor built, and rejects a
        /// reader with no cache directory. Systemcode is not parsed here, so preproc stays the
        /// DefaultPreProcessor and systemCode stays null until GetSystemCode parses it on demand.
        /// </summary>
        public static ITranslateProcessCode CreateWithoutSystemCode(ISet<string> searchPathEntries,
            ProcessCodeReader.ProcessCode processCode) {
            var it = new Translator(processCode.Logger, false, "", "");
            if (string.IsNullOrEmpty(processCode.CacheDirectory)) {
                throw new GUIFriendlyException(Messages.FileError, "@ERROR_SMT_FILEERROR",
                    ExceptionSource.ProcessCode) {
                    Data = { [ExDataKey.File] = "Cache directory" }
                };
            }

            it.project = processCode;
            it.config.AddSearchPaths(searchPathEntries);
            return it;
        }

        public override string ToString() {
            return $"{Messages.Instance}: {PlantName}";
        }

        /// <summary>
        /// Resolves systemcode as a process-unit file, reads it and installs a PreProcessor built
        /// from its replacement table; throws a file error when the name cannot be resolved.
        /// </summary>
        private void ParseSystemCode() {
            string fileName = config.GetFullFileName("systemcode", Configuration.SumoFileType.ProcessUnit);
            if (string.IsNullOrEmpty(fileName)) {
                throw new GUIFriendlyException(Messages.FileError, "@ERROR_SMT_FILEERROR",
                    ExceptionSource.ProcessCode) {
                    Data = { [ExDataKey.File] = "systemcode" }
                };
            }

            systemCode = project.GetSourceCode(fileName);
            Dictionary<string, string> replacements = TranslatorExtension.CreateReplacements(systemCode);
            //LEXERHACK--GremlinQueryGenerator currently might be using just pure SumoCode.Properties.Symbol
            //So let's hack the comma away from the units until GremlinQueryGenerator uses tokens.
            replacements[","] = "_";
            // SetPreprocessor also hands the new preprocessor to project, so the translator and
            // the reader work with the same replacements.
            SetPreprocessor(new PreProcessor(replacements));
        }

        /// <summary>
        /// Splits systemcode's Functions sheet on $info. Rows marked Pure become CPPFunction
        /// entries, with Symbol as the C++ name and Name as the description. The remaining rows
        /// become FunctionDefinition objects built from Symbol and Expression. The Constants and
        /// System settings sheets go through GetSysParameters.
        /// </summary>
        public static TranslatorSettings GetSystemSettings(SourceCode systemCode, IPreProcess preprocessor) {
            var settings = new TranslatorSettings();

            var fltrPure = new CodeQueryFilter();
            fltrPure.SetProperty("$info", "Pure");
            IList<SumoCode> pureFunctions =
                systemCode.GetTaggedCode<SumoCode>("Functions", fltrPure);
            settings.PureFunctions = pureFunctions.Select(pf => new CPPFunction {
                CPPName = pf.GetProperty("Symbol"),
                Description = pf.GetProperty("Name")
            }).ToList();

            // The same filter object is used with NotEqual, selecting the Functions rows whose
            // $info is not Pure.
            IList<SumoCode> allFunctions =
                systemCode.GetTaggedCode<SumoCode>("Functions", fltrPure, SourceCodeExtension.NotEqual);
            settings.Functions = allFunctions.Select(fn => new FunctionDefinition(fn.GetProperty("Symbol"),
                fn.GetProperty("Expression"), new SMT.EmptyParent(""))).ToList();
            settings.Constants = GetSysParameters(systemCode, preprocessor, "Constants");
            settings.SysParameters = GetSysParameters(systemCode, preprocessor, "System settings");
            return settings;
        }

        /// <summary>
        /// Rewrites each row's Symbol through the preprocessor in place and tags the row with a
        /// role and a namespace prefix. Rows from the Constants sheet get const and
        /// Sumo__Constant__; rows from any other sheet get par and Sumo__.
        /// </summary>
        private static IList<SumoCode> GetSysParameters(SourceCode systemCode, IPreProcess preprocessor,
            string sheetName) {
            IList<SumoCode> parameters = systemCode.GetCode(sheetName);
            var isConst = sheetName == "Constants";
            foreach (SumoCode codeLine in parameters) {
                string sym = codeLine.GetProperty("Symbol");
                codeLine.SetProperty("Symbol", preprocessor.Replace(sym));
                if (isConst) {
                    codeLine.SetProperty("$role", "const");
                    codeLine.SetProperty("$ns", "Sumo__Constant__");
                } else {
                    codeLine.SetProperty("$role", "par");
                    codeLine.SetProperty("$ns", "Sumo__");
                }
            }

            return parameters;
        }

        /// <summary>
        /// An empty unitName gives a root without source code; otherwise the unit file is resolved
        /// and read. The name defaults to Root and has spaces replaced by underscores, so "Main
        /// plant" becomes Main_plant. The optional setup callback runs before models, attributes
        /// and handlings are attached, and components load last.
        /// </summary>
        public ProcessUnit CreateRoot(string name, string unitName, Action<ProcessUnit> processUnitSetup) {
            if (string.IsNullOrEmpty(unitName)) {
                root = new ProcessUnit(modelParameterCache, this);
            } else {
                string fileName = config.GetFullFileName(unitName, Configuration.SumoFileType.ProcessUnit);
                if (string.IsNullOrEmpty(fileName)) {
                    fileName = config.GetFullFileName(unitName, Configuration.SumoFileType.ProcessUnit);
                }

                if (string.IsNullOrEmpty(fileName)) {
                    throw new GUIFriendlyException(Messages.FileError, "@ERROR_SMT_FILEERROR",
                        ExceptionSource.ProcessCode) {
                        Data = { [ExDataKey.File] = unitName }
                    };
                }

                var code = project.GetSourceCode(fileName);
                root = new ProcessUnit(code, modelParameterCache, this);
            }

            root.Name = string.IsNullOrEmpty(name) ? "Root" : name.Replace(" ", "_");
            processUnitSetup?.Invoke(root);

            // The cache that is shared with the new root must hold each registered model's
            // parameter names before AddModel runs on it.
            InitModelParameterCache();
            foreach (string id in modelController.ModelIds)
                try {
                    root.AddModel(modelController.Get(id));
                } catch (GUIFriendlyException e) {
                    e.Data[ExDataKey.ParentProcessUnit] = PlantFileName;
                    throw;
                }

            // Both getters read the plant instance when one is loaded and otherwise return what
            // the setters stored.
            root.SetAttributes(GetGlobalAttributes());
            root.SetHandlings(GetGlobalHandlings());

            LoadProcessUnit(root);

            return root;
        }

        /// <summary>
        /// Needs CreateRoot to have run, since root is null before that.
        /// </summary>
        public ProcessUnit FindProcessUnit(string name) {
            return root.FindProcessUnit(name);
        }

        public void LoadProcessUnit(ProcessUnit pu) {
            pu.LoadComponents(project, config);
        }

        /// <summary>
        /// Parses systemcode lazily for translators made by CreateWithoutSystemCode, which also
        /// installs the PreProcessor. Only rows that have a $name are returned.
        /// </summary>
        public IList<SumoCode> GetSystemCode(string sheetName) {
            if (systemCode == null) {
                ParseSystemCode();
            }
            var fltr = new CodeQueryFilter();
            fltr.SetProperty("$name", null); // filter out "nameless code"
            return systemCode.GetTaggedCode<SumoCode>(sheetName, fltr, SourceCodeExtension.NotEqual);
        }

        public IPreProcess GetPreprocessor() {
            return preproc;
        }

        /// <summary>
        /// Keeps the translator and the reader on the same preprocessor; project must already be
        /// set.
        /// </summary>
        public void SetPreprocessor(IPreProcess prep) {
            preproc = prep;
            project.SetPreprocessor(prep);
        }

        /// <summary>
        /// Ensures the named model is the one loaded, which may replace modelController. It then
        /// expands one line, using a state-variable calculator that starts from no lines. The
        /// status describes the outcome, and expansion receives the produced lines.
        /// </summary>
        public ExpansionStatus ExpandSymbol(SumoCode codeLine, string modelId, string modelName, Rule rule,
            out IList<SumoCode> expansion) {
            AddModelWithCheck(modelId, modelName);
            SymbolExpander expander = new SymbolExpander(codeLine, modelController,
                new StateVariableCalculator(Enumerable.Empty<SumoCode>(), modelController), rule);

            return expander.Expand(out expansion);
        }

        /// <summary>
        /// Uses a fresh DefaultPreProcessor instead of preproc, so the systemcode replacements are
        /// not applied to this expansion. One line goes in and its expanded lines come out.
        /// </summary>
        public IList<SumoCode> ExpandProperties(SumoCode codeLine, string modelId, string modelName, Rule rule,
            HashSet<string> symbols) {
            AddModelWithCheck(modelId, modelName);
            PropertyExpander expander = new PropertyExpander(modelController,
                new DefaultPreProcessor(), rule, symbols);
            return expander.ExpandAll(new List<SumoCode> { codeLine });
        }

        /// <summary>
        /// modelName must match the name under which modelController holds the model; only named
        /// rows of the sheet are returned.
        /// </summary>
        public IList<SumoCode> GetModelCode(string modelName, string sheetName) {
            var fltr = new CodeQueryFilter();
            fltr.SetProperty("$name", null);
            return modelController.GetByName(modelName).GetTaggedCode<SumoCode>(sheetName, fltr, SourceCodeExtension.NotEqual);
        }

        /// <summary>
        /// Resolves the model file, reads it, optionally verifies its species, sanitises its name
        /// and registers it under modelId; an unresolvable name raises a file error.
        /// </summary>
        public void AddModel(string modelId, string modelName) {
            string fileName = config.GetFullFileName(modelName, Configuration.SumoFileType.Model);
            if (string.IsNullOrEmpty(fileName)) {
                throw new GUIFriendlyException(Messages.FileError, "@ERROR_SMT_FILEERROR", ExceptionSource.ProcessCode) {
                    Data = { [ExDataKey.File] = modelName }
                };
            }
            var model = project.GetSourceCode(fileName);
            // Species are verified only when a preprocessor other than DefaultPreProcessor is
            // installed, that is after ParseSystemCode or SetPreprocessor.
            if (!(preproc is DefaultPreProcessor)) { VerifyModelSpecies(model); }
            //LEXERHACK--GremlinQueryGenerator currently might be using just pure SumoCode.Properties.Symbol
            //So let's hack the comma away from the symbol names until GremlinQueryGenerator uses tokens.
            var chars = modelName.ToCharArray();
            // Space and each listed punctuation character become an underscore, so "Tank
            // model-1.v2" becomes Tank_model_1_v2; letters, digits and other characters are kept.
            for (int i = 0; i < chars.Length; i++)
                if (chars[i] == ' ' || chars[i] == '-' || chars[i] == '.' || chars[i] == ',' || chars[i] == ';' || chars[i] == '+' || chars[i] == '=' || chars[i] == '!' || chars[i] == '%' || chars[i] == '#' || chars[i] == '\'' ) { chars[i] = '_'; }

            model.Name = new string(chars);
            modelController.Add(modelId, model);
        }

        /// <summary>
        /// Every Symbol on the model's Species sheet must be known to the preprocessor. The first
        /// unknown symbol raises a species error carrying the symbol, file, sheet and row. A
        /// missing symbol is checked as an empty string.
        /// </summary>
        private void VerifyModelSpecies(SourceCode model) {
            var codeLines = model.GetCode("Species");
            foreach (SumoCode codeLine in codeLines) {
                string symbol = codeLine.GetProperty("Symbol") ?? "";
                if (!preproc.Contains(symbol)) {
                    throw new GUIFriendlyException(Messages.SpeciesError, "@ERROR_SMT_SPECIESERROR",
                        ExceptionSource.ProcessCode) {
                        Data = {
                            [ExDataKey.Symbol] = symbol,
                            [ExDataKey.File] = model.FileName,
                            [ExDataKey.Sheet] = "Species",
                            [ExDataKey.Row] = codeLine.GetProperty("$row")
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Does nothing when the name is already loaded. Otherwise it replaces the whole
        /// ExpansionSource before adding the model, so only the one model added here is held
        /// afterwards and earlier registrations are dropped.
        /// </summary>
        public void AddModelWithCheck(string modelId, string modelName) {
            if (modelController.ModelNames.Contains(modelName)) {
                return;
            }

            modelController = new ExpansionSource();
            AddModel(modelId, modelName);
        }

        /// <summary>
        /// Used when no plant instance is loaded; CreateRoot reads the stored list through
        /// GetGlobalAttributes.
        /// </summary>
        public void SetGlobalAttributes(IList<SumoCode> attributes) {
            plantInstanceAttributes = attributes;
        }

        /// <summary>
        /// Stored unexpanded; GetGlobalHandlings expands it when CreateRoot runs without a plant
        /// instance.
        /// </summary>
        public void SetGlobalHandlings(GroupedList<SumoCode> handlings) {
            plantInstanceHandlings = handlings;
        }

        /// <summary>
        /// Drops the reader's entry for the file before reading it again. It then adds the file's
        /// named Code, Parameters and Components rows to root, each marked as plantwide under the
        /// root's name. Does nothing for an empty name, and needs root.
        /// </summary>
        public void SetPlantwideCode(string fileName) {
            if (string.IsNullOrEmpty(fileName)) {
                return;
            }

            project.RemoveSourceCode(fileName);
            SourceCode sourceCode = project.GetSourceCode(fileName);
            CodeQueryFilter fltr = new CodeQueryFilter();
            fltr.SetProperty("$name", null);
            root.AddCode(sourceCode.GetTaggedCode<SumoCode>("Code", fltr, SourceCodeExtension.NotEqual)
                .MarkPlantwideCode(root.Name));
            root.AddParameters(sourceCode.GetTaggedCode<SumoCode>("Parameters", fltr, SourceCodeExtension.NotEqual)
                .MarkPlantwideCode(root.Name));
            root.AddSVs(sourceCode.GetTaggedCode<SumoCode>("Components", fltr, SourceCodeExtension.NotEqual)
                .MarkPlantwideCode(root.Name));
        }

        public SourceCode GetSourceCode(string fileName) {
            return project.GetSourceCode(fileName);
        }

        public SourceCode PeekSourceCode(string fileName) {
            return project.PeekSourceCode(fileName);
        }

        public void RemoveSourceCode(string fileName) {
            project.RemoveSourceCode(fileName);
        }

        /// <summary>
        /// Runs the translation in stages: expand the tree into expansionCache, build model code
        /// from it in smtMediator, then sort and stream the XML. It returns at once when already
        /// cancelled and deletes the output file when cancellation is flagged during the run. An
        /// empty fileName falls back to the configuration's default output file.
        /// </summary>
        public void SerializeToXml(string fileName, SerializeOptions optionCode,
            Dictionary<string, ISet<string>> controlledCVARs) {
            if (IsXmlGenerationCanceled) {
                return;
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            GroupedList<SumoCode> expansionCache = new GroupedList<SumoCode>();
            // Upper bound for the progress count reported below.
            int totalUnitCount = PlantClass.GetUnitCount();

            #region Expansion

            // Settings are rebuilt from systemcode on each call and then extended with model
            // functions keyed by model and with functions collected from the tree.
            TranslatorSettings settings = GetSystemSettings(systemCode, preproc);
            settings.Root = root;
            settings.Mediator = smtMediator;
            settings.ModelController = modelController;
            settings.ModelFunctions = new Dictionary<string, List<FunctionDefinition>>();

            Dictionary<string, List<SumoCode>> funcs = modelController.GetFunctions();
            foreach (string key in funcs.Keys)
                settings.ModelFunctions[key] = funcs[key].Select(fn => new FunctionDefinition(fn.GetProperty("Symbol"),
                    fn.GetProperty("Expression"), new SMT.EmptyParent(""))).ToList();

            List<SumoCode> functions = new List<SumoCode>();
            // The tree's functions, collected from an empty prefix, join the system functions in
            // one list.
            PlantClass.ExtractFunctionsTo(functions, "");
            settings.Functions.AddRange(functions.Select(fn => new FunctionDefinition(fn.GetProperty("Symbol"),
                fn.GetProperty("Expression"), new SMT.EmptyParent(""))));

            // Each FullExpansionEvent publishes a ProgressEvent whose count starts at 1 and is
            // capped at totalUnitCount; with 4 units, successive events report 1, 2, 3, 4, 4 and
            // so on.
            var progress = 1;
            Action<FullExpansionEvent> onTranslatorEvent = e => {
                EventAggregator.Instance.Publish(new ProgressEvent {
                    TotalCount = totalUnitCount,
                    Progress = Math.Min(progress++, totalUnitCount)
                });
            };

            // The handler is subscribed only around tree expansion and equation creation.
            EventAggregator.Instance.Subscribe(onTranslatorEvent);
            root.Expand(expansionCache, preproc, new Decorator(settings));
            // Plantwide expressions become equations in the same cache, keyed by the root's key,
            // after all units are expanded.
            global::SMT.ProcessCodeTranslator.PlantwideExpression.CreateEquations(root.PlantwideExpressions, expansionCache, root.CreateKey());
            EventAggregator.Instance.Unsubscribe(onTranslatorEvent);
            stopwatch.Stop();
            #endregion

            #region Debugging
            // Reports lexer and symbol cache hits, the number of expanded groups and lines, and
            // the expansion time.
            logger.LogInfo("SMT",
                $"Cache hits, Lexer: {root.LexerCacheHits.ToString()}, pu symbol: {root.SymbolCacheHits.ToString()}");
            logger.LogInfo("SMT",
                $"Expanded code count: {expansionCache.GroupCount.ToString()}, total code lines {expansionCache.TotalListCount.ToString()}, time: {stopwatch.ElapsedMilliseconds.ToString()}ms");
            #endregion

            // Forced collections between stages release large intermediate structures; the cache
            // is cleared and dropped once smtMediator has built model code from it.
            GC.Collect();
            #region XML

            // The mediator is initialised with the settings, builds model code, sorts using
            // controlledCVARs and then streams, in that order.
            smtMediator.Init(settings, optionCode);
            smtMediator.CreateModelCode(expansionCache);
            expansionCache.Clear(); expansionCache = null;

            GC.Collect();
            smtMediator.Sort(controlledCVARs);
            GC.Collect();
            smtMediator.StreamXmlDoc(plantInstanceAttributes, string.IsNullOrEmpty(fileName)
                ? config.DefaultOutputFile
                : fileName);
            #endregion

            // A cancel flagged during streaming removes the partly written file at the same path
            // chosen above.
            if (IsXmlGenerationCanceled) {
                IO.File.Delete(string.IsNullOrEmpty(fileName) ? config.DefaultOutputFile : fileName);
            }

            GC.Collect();
        }

        /// <summary>
        /// Expands one sheet of the whole tree into a flat list with the current preprocessor.
        /// </summary>
        internal IList<SumoCode> Expand(string sheetName) {
            var expanded = new List<SumoCode>();
            root.Expand(sheetName, expanded, preproc);
            return expanded;
        }

        /// <summary>
        /// Expands Code and Parameters separately and stores them under groups with the same names.
        /// </summary>
        internal GroupedList<SumoCode> Expand() {
            GroupedList<SumoCode> glist = new GroupedList<SumoCode>();
            List<SumoCode> codeLines = new List<SumoCode>();
            root.ExpandCode(codeLines, preproc);
            glist.AddRange("Code", codeLines);
            codeLines = new List<SumoCode>();
            root.ExpandParameters(codeLines, preproc);
            glist.AddRange("Parameters", codeLines);

            return glist;
        }

        /// <summary>
        /// Same as Expand() for the Code sheet only.
        /// </summary>
        internal GroupedList<SumoCode> ExpandCode() {
            var glist = new GroupedList<SumoCode>();
            List<SumoCode> codeLines = new List<SumoCode>();
            root.ExpandCode(codeLines, preproc);
            glist.AddRange("Code", codeLines);
            return glist;
        }

        /// <summary>
        /// Same as Expand() for the Parameters sheet only.
        /// </summary>
        internal GroupedList<SumoCode> ExpandParameters() {
            var glist = new GroupedList<SumoCode>();
            List<SumoCode> codeLines = new List<SumoCode>();
            root.ExpandParameters(codeLines, preproc);
            glist.AddRange("Parameters", codeLines);
            return glist;
        }

        /// <summary>
        /// Collects the plant instance's Unit rows whose $type is Attribute. It then appends rows
        /// whose $type is AttributeGroup, grouped by $name, after checking them, one group at a
        /// time. The filter object is reused, so changing $type turns the second query from
        /// attributes to groups. Without a plant instance, the list stored by SetGlobalAttributes
        /// is returned unchanged.
        /// </summary>
        private IList<SumoCode> GetGlobalAttributes() {
            if (plantInstance != null) {
                var fltr = new CodeQueryFilter();
                fltr.SetProperty("$type", "Attribute");
                plantInstanceAttributes = plantInstance.GetTaggedCode<SumoCode>("Unit", fltr);
                fltr.SetProperty("$type", "AttributeGroup");
                var groupedAttributes = plantInstance.GetGroupedCode<SumoCode>("Unit", "$name", fltr);
                if (groupedAttributes.GroupCount > 0) {
                    UnitSheetChecks.CheckAttributeGroup(groupedAttributes);
                    foreach (string group in groupedAttributes.GroupNames)
                        ((List<SumoCode>)plantInstanceAttributes).AddRange(groupedAttributes.GetRange(group));
                }
            }

            return plantInstanceAttributes;
        }

        /// <summary>
        /// Reads Handling rows from the Unit sheet grouped by $info, from the plant instance when
        /// one is loaded and otherwise from SetGlobalHandlings. It expands each group against the
        /// current models and preprocessor into a new list with the same group names. The
        /// unexpanded rows stay in plantInstanceHandlings.
        /// </summary>
        private GroupedList<SumoCode> GetGlobalHandlings() {
            GroupedList<SumoCode> handlings = new GroupedList<SumoCode>();

            if (plantInstance != null) {
                var fltr = new CodeQueryFilter();
                fltr.SetProperty("$type", "Handling");
                plantInstanceHandlings = plantInstance.GetGroupedCode<SumoCode>("Unit", "$info",
                    fltr);
            }

            var expander = new Expander(modelController, null, preproc);

            foreach (string infoGroup in plantInstanceHandlings.GroupNames) {
                List<SumoCode> expanded = new List<SumoCode>();
                expander.ExpandCodeLines(preproc, plantInstanceHandlings.GetRange(infoGroup), "Unit", expanded);
                handlings.AddRange(infoGroup, expanded);
            }

            return handlings;
        }

        /// <summary>
        /// Loads the model if needed and expands the sheet's named systemcode rows against it,
        /// using the caller's attributes and handlings.
        /// </summary>
        public IEnumerable<SumoCode> GetSystemCodeExpanded(string sheetName, string modelId, string model,
            IList<SumoCode> attributes, GroupedList<SumoCode> handlings) {
            AddModelWithCheck(modelId, model);
            Expander expander = new Expander(modelController, null, preproc);

            var expanded = new List<SumoCode>();
            expander.ExpandCodeLines(preproc, GetSystemCode(sheetName), sheetName, expanded, attributes, handlings);
            return expanded;
        }

        /// <summary>
        /// Adds one entry per model name not yet cached; names already cached are never refreshed.
        /// Parameters rows have their Symbol rewritten by preproc in place before names are
        /// collected, so the cached names match preprocessed symbols. Duplicate symbols collapse in
        /// the set.
        /// </summary>
        private void InitModelParameterCache() {
            foreach (string modelName in modelController.ModelNames) {
                if (modelParameterCache.Keys.Contains(modelName)) {
                    continue;
                }

                IList<SumoCode> parameterCode = modelController.GetByName(modelName).GetCode("Parameters");
                preproc.ExecuteOn(parameterCode, "Symbol");
                var names = parameterCode.Select(codeLine => codeLine.GetProperty("Symbol")).ToList();
                modelParameterCache.Add(modelName, new HashSet<string>(names));
            }
        }

        /// <summary>
        /// Writes a Gremlin script that builds a TinkerGraph. It creates a PU vertex per process
        /// unit, a P vertex per pipe, out and in edges for connections, and an S vertex per
        /// distinct expanded symbol, joined by a contains edge to its innermost unit or pipe.
        /// </summary>
        public void ToGraphDb(GroupedList<SumoCode> expansionCache, ProcessUnit root) {
            void parse_cache(IO.StreamWriter sw) {
                var units = new HashSet<string>();
                var pipes = new HashSet<string>();
                var startNodes = new List<ConnectionNode>(10);
                var endNodes = new List<ConnectionNode>(10);
                _ = root.DefaultModelName;
                // Fills the unit and pipe name sets and two parallel lists, where entry i of
                // startNodes and endNodes describe the two ends of one connection.
                root.ProcessUnitsRec(units, pipes, startNodes, endNodes);
                foreach (string unit in units) {
                    var sb = SumoStringBuilderCache.Acquire();
                    // Each vertex is bound to a script variable named after the unit, so later
                    // edge lines can refer to it by that name.
                    sb.Append(unit).Append("=g.addV('PU').property('name', '").Append(unit).Append("').next()");
                    sw.WriteLine(SumoStringBuilderCache.GetStringAndRelease(sb));
                }

                foreach (string pipe in pipes) {
                    var sb = SumoStringBuilderCache.Acquire();
                    sb.Append(pipe).Append("=g.addV('P').property('name', '").Append(pipe).Append("').next()");
                    sw.WriteLine(SumoStringBuilderCache.GetStringAndRelease(sb));
                }

                for (int i = 0; i < startNodes.Count; i++) {
                    ConnectionNode start = startNodes[i];
                    ConnectionNode end = endNodes[i];
                    var sb = SumoStringBuilderCache.Acquire();
                    // The out edge runs from the start unit's variable to the pipe's variable and
                    // is named after the start port.
                    sb.Append("g.addE('out').from(").Append(start.Pu).Append(").to(").Append(start.Pipe).Append(")");
                    sb.Append(".property('name', '").Append(start.Port).Append("')\n");
                    // The in edge is written only when the connection's far end names a unit.
                    if (!string.IsNullOrEmpty(end.Pu)) {
                        sb.Append("g.addE('in').from(").Append(end.Pipe).Append(").to(").Append(end.Pu).Append(")");
                        sb.Append(".property('name', '").Append(end.Port).Append("')\n");
                    }

                    sw.Write(SumoStringBuilderCache.GetStringAndRelease(sb));
                }

                var terms = new[] { "__" };
                var symbols = new HashSet<string>();
                foreach (string grpId in expansionCache.GroupNames) {
                    foreach (SumoCode sc in expansionCache.GetRange(grpId)) {
                        // After every Sumo__ is removed, the symbol is split on __. Leading parts
                        // that name a unit or pipe set the parent, and everything from the first
                        // other part onward becomes the vertex name. With unit Tank1 and pipe P2,
                        // Sumo__Tank1__P2__flow gives parent P2 and name flow.
                        string sym = sc.GetProperty("Symbol").Replace("Sumo__", "");
                        string[] tmp = sym.Split(terms, StringSplitOptions.RemoveEmptyEntries);
                        string ns = "";
                        string parent = "";
                        for (int i = 0; i < tmp.Length; i++) {
                            string t = tmp[i];
                            if (units.Contains(t)) {
                                parent = t;
                                continue;
                            }

                            if (pipes.Contains(t)) {
                                parent = t;
                                continue;
                            }

                            ns = string.Join("__", tmp.Skip(i));
                            break;
                        }

                        // A symbol seen in an earlier group is not written again; the vertex
                        // variable is the stripped symbol itself.
                        if (!symbols.Contains(sym)) {
                            symbols.Add(sym);
                            var sb = SumoStringBuilderCache.Acquire();
                            sb.Append(sym).Append("=g.addV('S').property('name','").Append(ns).Append("').next()\n");
                            sb.Append("g.addE('contains').from(").Append(parent).Append(").to(").Append(sym).Append(")\n");
                            sw.Write(SumoStringBuilderCache.GetStringAndRelease(sb));
                        }
                    }
                }
            }

            // The script is named after the plant file with a .groovy extension, placed in the
            // process code path, or in c:\ when that path is null.
            string path = IO.Path.Combine(config.GetProcessCodePath() ?? @"c:\", IO.Path.GetFileNameWithoutExtension(PlantFileName) + ".groovy");
            using (var fs = IO.File.Create(path))
            using (var sw = new IO.StreamWriter(fs)) {
                Stopwatch sw_loop = new Stopwatch();
                sw_loop.Start();
                // Header that opens an in-memory TinkerGraph with long ids and binds g as its
                // traversal source before the generated lines.
                string infra =
                    "conf = new BaseConfiguration()\r\nconf.setProperty('gremlin.tinkergraph.vertexIdManager', 'LONG')\r\nconf.setProperty('gremlin.tinkergraph.edgeIdManager', 'LONG')\r\nconf.setProperty('gremlin.tinkergraph.vertexPropertyIdManager', 'LONG')\r\ngraph = TinkerGraph.open(conf)\r\ng = graph.traversal()\r\n:set max-iteration 1000";
                sw.WriteLine(infra);
                parse_cache(sw);
                sw_loop.Stop();
                logger.LogInfo("SMT", $"{fs.Name} written in {sw_loop.ElapsedMilliseconds}ms.");
            }
        }

        /// <summary>
        /// Writes one processunit element per group, named by the group id, holding the group's
        /// lines rendered by LinesToXml with $info; the output is indented.
        /// </summary>
        public static void ToXml(string fileName, GroupedList<SumoCode> expansionCache) {
            XElement modelElem = new XElement("model");
            XDocument doc = new XDocument(new XComment("Code listing"),
                modelElem);
            foreach (string grpId in expansionCache.GroupNames) {
                XElement puElem = new XElement("processunit");
                puElem.Add(new XAttribute("name", grpId));
                modelElem.Add(puElem);
                SourceCodeExtension.LinesToXml(expansionCache.GetRange(grpId), "$info", puElem);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(fileName, settings)) {
                doc.WriteTo(writer);
            }
        }

        /// <summary>
        /// Same listing without grouping: the lines go directly under the model element.
        /// </summary>
        public static void ToXml(string fileName, IList<SumoCode> codeLines) {
            XElement modelElem = new XElement("model");
            XDocument doc = new XDocument(new XComment("Code listing"),
                modelElem);
            SourceCodeExtension.LinesToXml(codeLines, "$info", modelElem);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(fileName, settings)) {
                doc.WriteTo(writer);
            }
        }

        /// <summary>
        /// Writes an existing XmlDocument indented, falling back to the configured default output
        /// file for an empty name.
        /// </summary>
        private void ToXml(string fileName, XmlDocument doc) {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            if (string.IsNullOrEmpty(fileName)) {
                fileName = config.DefaultOutputFile;
            }

            using (XmlWriter writer = XmlWriter.Create(fileName, settings)) {
                doc.WriteTo(writer);
            }
        }
    }
}
