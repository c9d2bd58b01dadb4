/*
 * File containing the definition of class that represents a process unit in Excel sheet
 *
 */

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Utl;
using ProcessCodeLexer;
using ProcessCodeReader;
using SMT.ProcessCodeTranslator;

using ProcessCodeTranslator.Events;

namespace ProcessCodeTranslator
{
    /// <summary>
    /// Lists the unit's sheet rows and connections. Children are loaded as ProcessUnit components
    /// that point back through Parent. That tree is used for recursive expansion, symbol and
    /// connection lookup, and diagram building.
    /// </summary>
    public sealed class ProcessUnit
    {
        readonly ProcessCodeReader.SourceCode sourceCode;

        IList<SumoCode> unitModels;
        IList<SumoCode> unitAttributes;
        IList<SumoCode> unitPorts;
        IList<SumoCode> unitStateVariables;
        /// <summary>
        /// Handling rows are kept grouped by their $info value. AddModel, SetHandlings and
        /// AddComponent reassign or regroup this field, so its contents depend on the order of
        /// those calls.
        /// </summary>
        GroupedList<SumoCode> unitHandlings;
        IList<SumoCode> structure;
        IList<SumoCode> internalConnections;
        IList<SumoCode> externalConnections;
        IList<SumoCode> code;
        IList<SumoCode> parameters;
        /// <summary>
        /// Collects SumTo entries found while expanding the Code sheet, plus every entry gathered
        /// from child components after they expand.
        /// </summary>
        public List<PlantwideExpression> PlantwideExpressions { get; private set; } = new List<PlantwideExpression>();

        readonly Translator translator;

        /// <summary>
        /// Maps a model name to the set of parameter symbols that model defines. The same
        /// dictionary instance is passed to every child created in LoadComponents, so the whole
        /// unit tree shares it.
        /// </summary>
        readonly Dictionary<string, HashSet<string>> modelParameterCache;

        /// <summary>
        /// Holds the models attached through AddModel. It supplies the default model, model names
        /// and ids, state variables and lexer cache hits.
        /// </summary>
        readonly ExpansionSource modelController = new ExpansionSource();

        /// <summary>
        /// The child list is created on first access to Value, so a unit without components only
        /// allocates an empty list when something enumerates it.
        /// </summary>
        readonly Lazy<List<ProcessUnit>> components = new Lazy<List<ProcessUnit>>();
        /// <summary>
        /// Replaced at the start of each Expand(expansionCache, ...) call and then extended with
        /// Code symbols. ExpandedSymbolsContains answers from whatever the last such call left
        /// here.
        /// </summary>
        HashSet<string> expandedSymbols = new HashSet<string>();

        public ProcessUnit(ProcessCodeReader.SourceCode source,
                           Dictionary<string, HashSet<string>> modelParameterCache,
                           Translator tr)
        {
            translator = tr;
            sourceCode = source;
            this.modelParameterCache = modelParameterCache;

            // One filter object is reused, and only $type is changed between queries. The Model,
            // Attribute, Port, connection and Handling rows are each selected from the Unit or
            // Structure sheet by that value.
            var filter = new CodeQueryFilter();
            filter.SetProperty("$type", "Model");
            unitModels = sourceCode.GetFilteredCode<SumoCode>("Unit", filter);
            filter.SetProperty("$type", "Attribute");
            unitAttributes = sourceCode.GetTaggedCode<SumoCode>("Unit", filter);

            filter.SetProperty("$type", "AttributeGroup");
            var attr_g = sourceCode.GetGroupedCode<SumoCode>("Unit", "$name", filter);
            // Rows of every attribute group are validated together and then appended to the plain
            // attribute list. The cast assumes GetTaggedCode returned a List<SumoCode>.
            if (attr_g.GroupCount > 0)
            {
                UnitSheetChecks.CheckAttributeGroup(attr_g);
                foreach (var n in attr_g.GroupNames)
                {
                    ((List<SumoCode>)unitAttributes).AddRange(attr_g.GetRange(n));
                }
            }

            filter.SetProperty("$type", "Port");
            unitPorts = sourceCode.GetFilteredCode<SumoCode>("Unit", filter);
            filter.SetProperty("$type", "Internal connection");
            internalConnections = sourceCode.GetFilteredCode<SumoCode>("Structure", filter);
            filter.SetProperty("$type", "External connection");
            externalConnections = sourceCode.GetFilteredCode<SumoCode>("Structure", filter);
            filter.SetProperty("$type", "Handling");
            unitHandlings = sourceCode.GetGroupedCode<SumoCode>("Unit", "$info", filter);

            // Setting $type to null before querying Structure gives the rows used later for
            // component names and per-component model rows.
            filter.SetProperty("$type", null);
            structure = sourceCode.GetFilteredCode<SumoCode>("Structure", filter);

            // Fresh filters are used so that $type no longer applies. Code rows are selected by a
            // NotEqual comparison on $info against null, and Parameters and Components rows by the
            // same comparison on $name.
            filter = new CodeQueryFilter();
            filter.SetProperty("$info", null);
            code = sourceCode.GetTaggedCode<SumoCode>("Code", filter, SourceCodeExtension.NotEqual);
            filter = new CodeQueryFilter();
            filter.SetProperty("$name", null);
            parameters = sourceCode.GetTaggedCode<SumoCode>("Parameters", filter, SourceCodeExtension.NotEqual);
            unitStateVariables = sourceCode.GetTaggedCode<SumoCode>("Components", filter, SourceCodeExtension.NotEqual);
        }

        /// <summary>
        /// Builds an empty unit with no source rows. Every collection is a List&lt;SumoCode&gt;, so
        /// the Add* methods that cast to List succeed before any Set* call.
        /// </summary>
        public ProcessUnit(Dictionary<string, HashSet<string>> parameterCache,
                           Translator tr)
        {
            sourceCode = new ProcessCodeReader.SourceCode("");
            modelParameterCache = parameterCache;
            translator = tr;

            unitModels = new List<SumoCode>();
            unitAttributes = new List<SumoCode>();
            unitStateVariables = new List<SumoCode>();
            unitPorts = new List<SumoCode>();
            internalConnections = new List<SumoCode>();
            externalConnections = new List<SumoCode>();
            unitHandlings = new GroupedList<SumoCode>();
            structure = new List<SumoCode>();
            code = new List<SumoCode>();
            parameters = new List<SumoCode>();
        }

        public ProcessUnit Parent { get; private set; }

        public int LexerCacheHits { get; private set; }
        public int SymbolCacheHits { get; private set; }

        public string Name { get; set; }

        public string FileName => sourceCode.FileName;

        /// <summary>
        /// Returns the name of the model that modelController.Get() yields without an argument, or
        /// an empty string when no model has been added.
        /// </summary>
        public string DefaultModelName => modelController.Count != 0 ? modelController.Get().Name : "";
        /// <summary>
        /// Returns a new set, so callers can change it without affecting the controller.
        /// </summary>
        public ISet<string> ModelNames => new HashSet<string>(modelController.ModelNames);

        public override string ToString()
        {
            return Messages.ProcessUnit + ": " + Name;
        }

        /// <summary>
        /// Builds a prefix from parentName plus this unit's Name plus "__", sets each function
        /// row's Symbol to prefix+Symbol, and appends the rows to accumulator. It then recurses
        /// into components with the longer prefix. For example, root "Plant" called with "" renames
        /// "f" to "Plant__f", and its child "R1" renames "f" to "Plant__R1__f".
        /// </summary>
        public void ExtractFunctionsTo(List<SumoCode> accumulator, string parentName)
        {
            var filter = new CodeQueryFilter();
            filter.SetProperty("$name", null);
            var funcs = sourceCode.GetFilteredCode<SumoCode>("Functions", filter, SourceCodeExtension.NotEqual);
            var newSymbolPrefixToken = parentName + Name + "__";
            foreach (var f in funcs)
            {
                var origName = f.GetProperty("Symbol");
                f.SetProperty("Symbol", newSymbolPrefixToken + origName);
            }
            accumulator.AddRange(funcs);

            foreach (var pu in components.Value)
            {
                pu.ExtractFunctionsTo(accumulator, newSymbolPrefixToken);
            }
        }

        /// <summary>
        /// Returns a new list, so callers can add or remove rows without changing unitAttributes.
        /// </summary>
        public IList<SumoCode> GetAttributes() { return unitAttributes.ToList(); }

        /// <summary>
        /// Builds a new GroupedList group by group with the same group names, so the returned
        /// container is separate from unitHandlings.
        /// </summary>
        public GroupedList<SumoCode> GetHandlings()
        {
            var copy = new GroupedList<SumoCode>();
            foreach (var n in unitHandlings.GroupNames)
            {
                copy.AddRange(n, unitHandlings.GetRange(n));
            }
            return copy;
        }

        /// <summary>
        /// Expands the rows of an arbitrary sheet, selected by a NotEqual comparison on $name
        /// against null. The steps run in order: line expansion, deferred expansion, state variable
        /// calculation on the accumulated result, then publishing an ExpansionEvent.
        /// </summary>
        public void Expand(string sheetName, List<SumoCode> accumulator, IPreProcess preprocessor)
        {
            var svc = new StateVariableCalculator(unitStateVariables, modelController);
            var ex = new Expander(modelController, svc, preprocessor);

            var filter = new CodeQueryFilter();
            filter.SetProperty("$name", null);
            var codeLines = sourceCode.GetTaggedCode<SumoCode>(sheetName, filter, SourceCodeExtension.NotEqual);
            
            // Both the Expander and the StateVariableCalculator share modelController. The
            // calculator runs after deferred expansion so that it sees the complete accumulator.
            try
            {
                ex.ExpandCodeLines(preprocessor, codeLines, sheetName, accumulator, unitAttributes, unitHandlings);
                ex.ExpandDeferred(accumulator, unitAttributes, unitHandlings);
                svc.Execute(accumulator);
                EventAggregator.Instance.Publish(new ExpansionEvent { SheetName = sheetName, Expandable = this, Expansion = accumulator });
            } 
            catch (GUIFriendlyException gfe)
            {
                gfe.Data[ExDataKey.ProcessUnit] = Name;
                throw;
            }
            catch (Exception e)
            {
                var ex2 = new GUIFriendlyException(e.Message, "@ERROR_SMT_EXPANDPROCESSUNIT", ExceptionSource.Sumo, e);
                ex2.Data[Utl.ExDataKey.ProcessUnit] = Name;
                ex2.Data[Utl.ExDataKey.ExceptionMessage] = e.Message;
                throw ex2;
            }
        }
        /// <summary>
        /// Same sequence as the sheet-based Expand, but over the code rows gathered in the
        /// constructor or by SetCode/AddCode. Error data here records FileName rather than Name,
        /// together with the Sheet "Code".
        /// </summary>
        public void ExpandCode(List<SumoCode> accumulator, IPreProcess preprocessor)
        {
            var svc = new StateVariableCalculator(unitStateVariables, modelController);
            var ex = new Expander(modelController, svc, preprocessor);
            try
            {
                ex.ExpandCodeLines(preprocessor, code, "Code", accumulator, unitAttributes, unitHandlings);
                ex.ExpandDeferred(accumulator, unitAttributes, unitHandlings);
                svc.Execute(accumulator);
                EventAggregator.Instance.Publish(new Events.ExpansionEvent { SheetName = "Code", Expandable = this, Expansion = accumulator });
            }
            catch (GUIFriendlyException gfe)
            {
                gfe.Data[ExDataKey.ProcessUnit] = FileName;
                gfe.Data[ExDataKey.Sheet] = "Code";
                throw;
            }
            catch (Exception e)
            {
                var ex2 = new GUIFriendlyException(e.Message, "@ERROR_SMT_EXPANDPROCESSUNIT", ExceptionSource.Sumo, e);
                ex2.Data[Utl.ExDataKey.ProcessUnit] = FileName;
                ex2.Data[Utl.ExDataKey.Sheet] = "Code";
                throw ex2;
            }
        }
        /// <summary>
        /// Expands parameter rows without a state variable calculator. When a parent exists, first
        /// flags each parameter that the parent overrides.
        /// </summary>
        public void ExpandParameters(List<SumoCode> accumulator, IPreProcess preprocessor)
        {
            var ex = new Expander(modelController, null, preprocessor);

            // Parent parameters named "<child>..<symbol>" override the child's own. For example,
            // if unit "R1" has parameter "V" and its parent lists "R1..V", then R1's V row gets
            // OverwrittenParam set to "1" before expansion.
            if (Parent != null)
            {
                var pLocal = Parent.parameters.Select(p => p.GetProperty("Symbol")).ToList();
                foreach (var p in parameters)
                {
                    var pname = Name + ".." + p.GetProperty("Symbol");
                    if (pLocal.Contains(pname))
                    {
                        p.SetProperty(Constants.Translation.OverwrittenParam, "1");
                    }
                }
            }
            try
            {
                ex.ExpandCodeLines(preprocessor, parameters, "Parameters", accumulator, unitAttributes, unitHandlings);
                ex.ExpandDeferred(accumulator, unitAttributes, unitHandlings);
                EventAggregator.Instance.Publish(new Events.ExpansionEvent { SheetName = "Parameters", Expandable = this, Expansion = accumulator });
            }
            catch (GUIFriendlyException gfe)
            {
                gfe.Data[ExDataKey.ProcessUnit] = Name;
                gfe.Data[ExDataKey.Sheet] = "Parameters";
                throw;
            }
            catch (Exception e)
            {
                var gfe = new GUIFriendlyException(e.Message, "@ERROR_SMT_EXPANDPROCESSUNIT", ExceptionSource.Sumo, e);
                gfe.Data[ExDataKey.Sheet] = "Parameters";
                gfe.Data[ExDataKey.ProcessUnit] = Name;
                gfe.Data[ExDataKey.ExceptionMessage] = e.Message;
                throw gfe;
            }
        }

        //adds expansion results to cache parameter

        public void Expand(GroupedList<SumoCode> expansionCache, IPreProcess preprocessor, Decorator decorator)
        {
            // A canceled generation returns before any work, so nothing is added to the cache for
            // this unit or its children.
            if (translator.IsXmlGenerationCanceled) { return; }

            var sw = new System.Diagnostics.Stopwatch();
            translator.logger.LogInfo("SMT", Name + " expansion:");
            sw.Start();

            // A full collection is forced before each unit, which also makes the timings logged
            // below less affected by earlier garbage.
            System.GC.Collect();

            var parameterCodes = new List<SumoCode>();
            ExpandParameters(parameterCodes, preprocessor);
            sw.Stop();
            var tlog = "\tParameters, exp: " + sw.ElapsedMilliseconds;

            sw.Restart();
            // expandedSymbols starts from the parameter symbols only. The Code symbols are added
            // once Code is expanded.
            expandedSymbols = new HashSet<string>(parameterCodes.Select(p => p.GetProperty("Symbol")));

            // Rows with $role "dim" become dimension symbols. ToArrayTags checks every
            // array-tagged parameter row against them and throws if a dimension cannot be
            // resolved.
            var dimensionSymbols = ToDimensionSymbols(parameterCodes);
            var paramAT = ToArrayTags(parameterCodes, dimensionSymbols, "Parameters");

            var parameterCodesNS = Empty<SumoCode>.Elements;
            try
            {
                // The decorator gets the expanded rows, this unit, the array tag map and the
                // columns it may rewrite. Its output is the namespaced form of the rows.
                parameterCodesNS = decorator.ExecuteOn(parameterCodes, this, paramAT, ExpandableColumns);
            }
            catch (GUIFriendlyException gfe)
            {
                gfe.Data[ExDataKey.Sheet] = "Parameters";
                throw;
            }
            catch (Exception e)
            {
                var gfe = new GUIFriendlyException(e.Message, "@ERROR_SMT_EXPANDPROCESSUNIT", ExceptionSource.Sumo, e);
                gfe.Data.Add(ExDataKey.ProcessUnit, Name);
                gfe.Data.Add(ExDataKey.Sheet, "Parameters");
                gfe.Data.Add(ExDataKey.ExceptionMessage, e.Message);
                throw gfe;
            }
            EventAggregator.Instance.Publish(new NamespacingEvent { SheetName = "Parameters", Expandable = this, Expansion = parameterCodesNS });

            sw.Stop();
            tlog = tlog + "ms NS: " + sw.ElapsedMilliseconds + "ms";
            translator.logger.LogInfo("SMT", tlog);

            sw.Restart();

            var codeLines = new List<SumoCode>();
            ExpandCode(codeLines, preprocessor);
            sw.Stop();

            tlog = "\tCode, exp: " + sw.ElapsedMilliseconds;
            sw.Restart();

            expandedSymbols.UnionWith(codeLines.Select(c => c.GetProperty("Symbol")));

            // Code rows may use dimensions from either sheet, so the lookup is the union of
            // parameter and code dimension symbols. The code array tags are combined with the
            // parameter tags through MergeLeft.
            var dimensionSymbols2 = ToDimensionSymbols(codeLines);
            var allSymbolLookup = dimensionSymbols.Union(dimensionSymbols2);
            var codeAT = ToArrayTags(codeLines, allSymbolLookup, "Code").MergeLeft(paramAT);

            var codeLinesNS = Empty<SumoCode>.Elements;
            try
            {
                codeLinesNS = decorator.ExecuteOn(codeLines, this, codeAT, ExpandableColumns);
            }
            catch (GUIFriendlyException gfe)
            {
                gfe.Data[ExDataKey.Sheet] = "Code";
                throw;
            }
            catch (Exception e)
            {
                var gfe = new GUIFriendlyException(e.Message, "@ERROR_SMT_EXPANDPROCESSUNIT", ExceptionSource.Sumo, e);
                gfe.Data.Add(ExDataKey.ProcessUnit, Name);
                gfe.Data.Add(ExDataKey.Sheet, "Code");
                gfe.Data.Add(ExDataKey.ExceptionMessage, e.Message);
                throw gfe;
            }
            // Pairs each expanded row with the namespaced row at the same index. This relies on
            // the decorator returning one row per input, in the same order.
            for (var i = 0; i < codeLines.Count; i++)
            {
                var cline = codeLines[i];
                var cline_ns = codeLinesNS[i];
                var expr = cline.GetProperty("Rule") ?? "";
                // Only rules containing "SumTo" are parsed. For each rule part, the first function
                // name and first argument are read from a RuleFunctionCatalog.
                if (expr.Contains("SumTo"))
                {
                    var rule = new Rule(expr, null, null);
                    foreach (var r in rule.Parts)
                    {
                        var rfc = new RuleFunctionCatalog(r);
                        var funcname = rfc.FunctionNames.First();
                        var args = rfc.Args.Any() ? rfc.Args.First() : "";
                        // An argument of "Plant" or empty gives no infix, and any other argument
                        // gets a "__" suffix. For example, argument "Zone" and a replaced symbol
                        // "Q" give "Sumo__Plant__Zone__Q", and a SumTo entry then targets
                        // "Sumo__Plant__Zone__Q_sum".
                        args = args == "Plant" || args == "" ? "" : args + "__";
                        var name = string.Format("Sumo__Plant__{0}{1}", args, preprocessor.Replace(cline.GetProperty("Symbol")));
                        if (funcname == "SumTo")
                        {
                            // The entry records the namespaced symbol of the row as the source,
                            // the plant-level sum name as the target, and the row's Unit property.
                            PlantwideExpressions.Add(
                                new PlantwideExpression(
                                    cline_ns.GetProperty("Symbol"),
                                    name + "_sum",
                                    PlantwideExpressionType.Sum,
                                    cline.GetProperty("Unit")));
                        }
                    }
                }
            }
            EventAggregator.Instance.Publish(new NamespacingEvent { SheetName = "Code", Expandable = this, Expansion = codeLinesNS });

            sw.Stop();
            tlog = tlog + "ms NS: " + sw.ElapsedMilliseconds + "ms";
            translator.logger.LogInfo("SMT", tlog);

            // Lexer cache hits from this unit's model controller are added before the children's
            // counts are folded in below.
            LexerCacheHits += modelController.CacheHits;

            // The cached list for this unit holds the namespaced Code rows first and the
            // namespaced Parameter rows after them.
            var expansionResult = new List<SumoCode>(codeLinesNS);
            expansionResult.AddRange(parameterCodesNS);
            expansionCache.AddRange(CreateKey(), expansionResult);
            EventAggregator.Instance.Publish(new FullExpansionEvent { Expandable = this, Expansion = expansionResult });

            // Children expand after this unit has been cached, into the same cache. Their counters
            // and plantwide expressions are added to this unit's once each child finishes.
            foreach (var component in components.Value)
            {
                component.Expand(expansionCache, preprocessor, decorator);
                LexerCacheHits += component.LexerCacheHits;
                SymbolCacheHits += component.SymbolCacheHits;
                PlantwideExpressions.AddRange(component.PlantwideExpressions);
            }
        }

        /// <summary>
        /// Connects components of process structure.
        /// Expands the inner state variables of components.
        /// </summary>
        internal void LoadComponents(ProcessCodeReader.ProcessCode project, Configuration config)
        {
            // Each tuple is (unit name, unit file). Rows with no file are skipped, and a file that
            // the configuration cannot resolve raises a file error naming the unit and the file.
            var unitNameToFileNames = GetComponentNames();
            foreach (var nameAndFile in unitNameToFileNames)
            {
                if (string.IsNullOrEmpty(nameAndFile.Item2)) { continue; }
                var fileName = config.GetFullFileName(nameAndFile.Item2, Configuration.SumoFileType.ProcessUnit);
                if (fileName == null)
                {
                    var e = new GUIFriendlyException(Messages.FileError, "@ERROR_SMT_FILEERROR", ExceptionSource.ProcessCode);
                    e.Data.Add(ExDataKey.ProcessUnit, Name);
                    e.Data.Add(ExDataKey.File, nameAndFile.Item2);
                    throw e;
                }
                ProcessUnit pu;
                // If the child cannot be built, the error records the full path of unit names
                // joined by "..", for example "Plant..R1..Pump" for a child "Pump" of "R1" under
                // root "Plant".
                try
                {
                    pu = new ProcessUnit(project.GetSourceCode(fileName), modelParameterCache, translator) { Name = nameAndFile.Item1 };
                }
                catch (GUIFriendlyException e)
                {
                    var path_ = GetParents();
                    path_.Add(this);
                    var path = string.Join("..", path_.Select(p => p.Name));
                    e.Data.Add(ExDataKey.ProcessUnit, path + ".." + nameAndFile.Item1);
                    throw;
                }
                // The child is attached first, which sets its Parent, attributes, handlings and
                // models. Only then are the child's own components loaded, so the tree is built
                // depth-first.
                AddComponent(pu);
                pu.LoadComponents(project, config);
            }
        }

        /// <summary>
        /// Finds component object in the structure defined by this object and recursively all of its components.
        /// </summary>
        internal ProcessUnit FindProcessUnit(string name)
        {
            // Depth-first search that checks this unit first and returns the first unit anywhere
            // in the subtree whose Name matches, or null.
            if (Name == name) { return this; }

            foreach (var component in components.Value)
            {
                var pu = component.FindProcessUnit(name);
                if (pu != null) { return pu; }
            }
            return null;
        }

        internal bool ExpandedSymbolsContains(string symbol) { return expandedSymbols.Contains(symbol); }

        /// <summary>
        /// Looks only at the direct children, unlike FindProcessUnit, which searches the whole
        /// subtree.
        /// </summary>
        internal ProcessUnit FindProcessUnitLocal(string name)
        {
            return components.Value.FirstOrDefault(pu => pu.Name == name);
        }

        /// <summary>
        /// Returns this unit when one of its own internal connections has the given Symbol, and
        /// null otherwise. No children are searched.
        /// </summary>
        internal ProcessUnit FindInternalConnectionLocal(string name)
        {
            if (!internalConnections.Any(c => c.GetProperty("Symbol") == name)) { return null; }
            return this;
        }

        /// <summary>
        /// Checks this unit's internal connections first, then each child's subtree in order, and
        /// returns the first unit owning the connection.
        /// </summary>
        internal ProcessUnit FindInternalConnection(string name)
        {
            if (internalConnections.FirstOrDefault(c => c.GetProperty("Symbol") == name) != null) { return this; }
            foreach (var sub_pu in components.Value)
            {
                var fpu = sub_pu.FindInternalConnection(name);
                if (fpu != null) { return fpu; }
            }
            return null;
        }

        /// <summary>
        /// Only the "Parameters" and "Code" sheets are recognised. Any other sheet name yields
        /// false.
        /// </summary>
        internal bool IsSheetSymbol(string sheetName, string symbol)
        {
            if (sheetName == "Parameters")
            {
                return parameters.Any(p => p.GetProperty("Symbol") == symbol);
            }

            return (sheetName == "Code") && code.Any(c => c.GetProperty("Symbol") == symbol);
        }

        /// <summary>
        /// With no model name, a namespace that names one of this unit's model ids or names makes
        /// the symbol a non-parameter, and the lookup does not fall back to the default. Otherwise
        /// the default model is used.
        /// </summary>
        internal bool IsModelParameter(string modelName, string symbolNamespace, string symbol)
        {
            if (string.IsNullOrEmpty(modelName))
            {
                if (!string.IsNullOrEmpty(symbolNamespace))
                {
                    var modelId = symbolNamespace.TrimEnd(new[] { '.' });
                    if (modelController.ModelIds.Contains(modelId) ||
                        modelController.ModelNames.Contains(modelId))
                    { return false; }
                }

                modelName = DefaultModelName;
            }

            // The index part of an array symbol is dropped before the lookup. For example, "k[2]"
            // is looked up as "k". An unknown model name yields false.
            if (modelParameterCache.ContainsKey(modelName))
            {
                int i = symbol.IndexOf('[');
                symbol = (i < 0) ? symbol : symbol.Substring(0, i);
                return modelParameterCache[modelName].Contains(symbol);
            }
            return false;
        }

        /// <summary>
        /// Splits a symbol into its namespace and bare name using RegexNamespace. Every occurrence
        /// of the matched text is removed from the symbol, and trailing dots are trimmed from the
        /// namespace. modelHit is true when the namespace resolves to a model of this unit.
        /// </summary>
        internal (string ns, string symbol, bool modelHit) SplitByNSseparator(string source)
        {
            var nsResMatch = ProcessCodeLexer.Constants.Expansion.RegexNamespace.Match(source);
            if (!nsResMatch.Success) { return ("", source, false); }

            var symbol = source.Replace(nsResMatch.Value, "");
            var resolution = nsResMatch.Value.TrimEnd(new[] { '.' });

            // expanded SV has valid symbol name and assigned model
            var model = modelController.Get(resolution);
            if (model != null) { return (model.Name, symbol, true); }

            // expanded SV has valid symbol name but unassigned model
            // possibly points to case unassigned model that was namespaced according to model name
            model = modelController.GetByName(resolution);
            if (model != null)
            {
                // A model found only by name is checked against the Valid/Invalid lists of every
                // unit model row. It throws when a non-empty valid list lacks it, or when an
                // invalid list contains it.
                var validModels = unitModels.SelectMany(um => {return GetValidModelNames(um);}, (um, name) => name);
                var invalidModels = unitModels.SelectMany(um => { return GetInvalidModelNames(um); }, (um, name) => name);
                if (validModels.Any() && !validModels.Contains(model.Name) ||
                    invalidModels.Any() && invalidModels.Contains(model.Name))
                {
                    var ex = new GUIFriendlyException(Messages.ModelInvalid, "@ERROR_SMT_MODELINVALID", ExceptionSource.ProcessCode);
                    ex.Data.Add(ExDataKey.Model, model.Name);
                    ex.Data.Add(ExDataKey.CodeAlternative, string.Join(','.ToString(), validModels));
                    ex.Data.Add(ExDataKey.ProcessUnit, Name);
                    throw ex;
                }

                return (model.Name, symbol, true);
            }

            // expanded SV has invalid symbol name and unassigned model
            return (resolution, symbol, false);
        }

        /// <summary>
        /// Like IsModelParameter but with no default-model fallback and no namespace check. The
        /// caller must give the model name.
        /// </summary>
        internal bool IsModelParam(string modelName, string symbol)
        {
            if (modelParameterCache.ContainsKey(modelName))
            {
                int i = symbol.IndexOf('[');
                symbol = (i < 0) ? symbol : symbol.Substring(0, i);
                return modelParameterCache[modelName].Contains(symbol);
            }
            return false;
        }

        /// <summary>
        /// Models are paired with unit model rows by position: the n-th added model uses the n-th
        /// row's Symbol as its sheet id. Adding more models than there are rows throws a count
        /// error with the current count.
        /// </summary>
        public void AddModel(ProcessCodeReader.SourceCode model)
        {
            var unitModelIndex = modelController.Count;
            if (unitModelIndex >= unitModels.Count) { throw new GUIFriendlyException(Messages.ModelCountError, "@ERROR_SMT_MODELCOUNTERROR", ExceptionSource.ProcessCode) { Data = { [Utl.ExDataKey.Count] = unitModelIndex, [Utl.ExDataKey.ProcessUnit] = FileName } }; }

            var unitModel = unitModels[unitModelIndex];
            ValidateModel(unitModel, model.Name);

            var modelSheetName = unitModel.GetProperty("Symbol");
            modelController.Add(modelSheetName, model);

            // Handlings are re-expanded against the controller after every added model, replacing
            // the previous grouping.
            unitHandlings = ExpandHandlings(model); //expand ids
        }

        /// <summary>
        /// Expands each handling group separately with the model's preprocessor, keeping the group
        /// names, so ids in handling rows resolve against the models now known.
        /// </summary>
        private GroupedList<SumoCode> ExpandHandlings(ProcessCodeReader.SourceCode model)
        {
            var res = new GroupedList<SumoCode>();
            var ex = new Expander(modelController);
            foreach (var grp in unitHandlings.GroupNames)
            {
                var cres = new List<SumoCode>();
                ex.ExpandCodeLines(model.PreProcessor, unitHandlings.GetRange(grp), "Unit", cres);
                res.AddRange(grp, cres);
            }
            return res;
        }

        /// <summary>
        /// Returns early when the row has no Valid list, or when the name is in it. Past that, it
        /// throws only if the row's Invalid list is non-empty and contains the name.
        /// </summary>
        private void ValidateModel(SumoCode unitModel, string modelNameToValidate)
        {
            var validModels = GetValidModelNames(unitModel);
            if (!validModels.Any() || validModels.Contains(modelNameToValidate)) { return; }

            var invalidModels = GetInvalidModelNames(unitModel);
            if (!invalidModels.Any() || !invalidModels.Contains(modelNameToValidate)) { return; }

            var ex = new GUIFriendlyException(Messages.ModelInvalid, "@ERROR_SMT_MODELINVALID", ExceptionSource.ProcessCode);
            ex.Data.Add(ExDataKey.Model, modelNameToValidate);
            ex.Data.Add(ExDataKey.CodeAlternative, string.Join(','.ToString(), validModels));
            ex.Data.Add(ExDataKey.ProcessUnit, Name);
            throw ex;
        }

        /// <summary>
        /// Splits the Valid property on ';', trims each name and replaces spaces with underscores.
        /// For example, "Model A; B" gives ["Model_A", "B"]. A missing or empty property gives an
        /// empty sequence.
        /// </summary>
        private IEnumerable<string> GetValidModelNames(SumoCode unitModel)
        {
            var valid = unitModel.GetProperty("Valid");
            if (string.IsNullOrEmpty(valid)) { return Enumerable.Empty<string>(); }

            return valid.Split(';').Select(mn => mn.Trim().Replace(" ", "_")).ToList();
        }

        /// <summary>
        /// Same parsing as GetValidModelNames, applied to the Invalid property.
        /// </summary>
        private IEnumerable<string> GetInvalidModelNames(SumoCode unitModel)
        {
            var valid = unitModel.GetProperty("Invalid");
            if (string.IsNullOrEmpty(valid)) { return Enumerable.Empty<string>(); }

            return valid.Split(';').Select(mn => mn.Trim().Replace(" ", "_")).ToList();
        }

        /// <summary>
        /// The unit's own attribute defaults are checked before anything else, even when source is
        /// null. Then the Default values in source are copied onto attribute rows with matching
        /// symbols.
        /// </summary>
        public void SetAttributes(IEnumerable<SumoCode> source)
        {
            try
            {
                UnitSheetChecks.CheckDefaultProperty(unitAttributes);
            }
            catch (GUIFriendlyException gfe)
            {
                gfe.Data.Add(Messages.ProcessUnit, Name);
                throw;
            }

            if (source == null) { return; }
            Substitution.MatchPropertyBySymbol(source, unitAttributes, new[] { "Default" });
        }

        /// <summary>
        /// A null source leaves the current model rows unchanged. Otherwise the rows are replaced,
        /// which changes the positions AddModel pairs models with.
        /// </summary>
        public void SetModels(IEnumerable<SumoCode> source)
        {
            if (source == null) { return; }
            unitModels = source.ToList();
        }

        /// <summary>
        /// Group names on both sides are renamed by the model controller before matching. That way,
        /// groups keyed by model id line up with groups keyed the same way in source, and Default
        /// values are copied between them by symbol.
        /// </summary>
        public void SetHandlings(GroupedList<SumoCode> source)
        {
            try
            {
                UnitSheetChecks.CheckDefaultProperty(unitHandlings);
            }
            catch (GUIFriendlyException gfe)
            {
                gfe.Data[ExDataKey.ProcessUnit] = Name;
                throw;
            }

            if (source == null) { return; }

            unitHandlings = modelController.RenameModelIdGroups(unitHandlings);
            source = modelController.RenameModelIdGroups(source);

            Substitution.MatchGroupedPropertyBySymbol(source, unitHandlings, new[] { "Default" });
        }

        /// <summary>
        /// The Set* methods replace the list with a new List&lt;SumoCode&gt;. That is also what
        /// lets the Add* casts below succeed afterwards.
        /// </summary>
        public void SetPorts(IEnumerable<SumoCode> source)
        {
            unitPorts = source.ToList();
        }
        public void SetStructure(IEnumerable<SumoCode> source)
        {
            structure = source.ToList();
        }
        public void SetInternalConnections(IEnumerable<SumoCode> source)
        {
            internalConnections = source.ToList();
        }
        public void SetExternalConnections(IEnumerable<SumoCode> source)
        {
            externalConnections = source.ToList();
        }
        public void SetCode(IEnumerable<SumoCode> source)
        {
            code = source.ToList();
        }
        /// <summary>
        /// The Add* methods cast the current list to List&lt;SumoCode&gt; and append to it in
        /// place.
        /// </summary>
        public void AddCode(IEnumerable<SumoCode> source)
        {
            ((List<SumoCode>)code).AddRange(source);
        }
        public void SetParameters(IEnumerable<SumoCode> source)
        {
            parameters = source.ToList();
        }
        public void AddParameters(IEnumerable<SumoCode> source)
        {
            ((List<SumoCode>)parameters).AddRange(source);
        }
        public void AddSVs(IEnumerable<SumoCode> source)
        {
            ((List<SumoCode>)unitStateVariables).AddRange(source);
        }

        /// <summary>
        /// Returns (Unit name, Unit component) for every Structure row with a non-empty unit name.
        /// The file may be null or empty, and LoadComponents skips those entries.
        /// </summary>
        public IList<Tuple<string, string>> GetComponentNames()
        {
            return (from pair in (from structureLine in structure
                                  select new { codeLine = structureLine, unitName = structureLine.GetProperty("Unit name") }
                                 )
                    let unitFile = pair.codeLine.GetProperty("Unit component")
                    where !string.IsNullOrEmpty(pair.unitName)
                    select Tuple.Create(pair.unitName, unitFile)).ToList();
        }

        /// <summary>
        /// Counts all descendants recursively, not including this unit itself.
        /// </summary>
        public int GetUnitCount()
        {
            var count = components.Value.Count;
            foreach (var component_pu in components.Value)
            {
                count += component_pu.GetUnitCount();
            }
            return count;
        }

        //for plot diagram
        internal void ProcessUnitsRec(ISet<string> puNames, ISet<string> pipeNames, IList<ConnectionNode> from, IList<ConnectionNode> to)
        {
            puNames.Add(Name);

            // Records the endpoints that leave from this unit's connections, so that child output
            // ports already wired are not reported again as open.
            var thisNodeCo = new List<ConnectionNode>(10);
            foreach (var p in internalConnections)
            {
                var ps = p.GetProperty("Symbol");
                pipeNames.Add(ps);

                var ps1 = p.GetProperty("From").Split(NsSeparator, StringSplitOptions.RemoveEmptyEntries);
                if (ps1.Length > 1)
                {
                    var pc1 = new ConnectionNode { Pipe = ps, Pu = ps1[0], Port = ps1[1] };
                    thisNodeCo.Add(pc1);
                    from.Add(pc1);
                }

                var ps2 = p.GetProperty("To").Split(NsSeparator, StringSplitOptions.RemoveEmptyEntries);
                if (ps2.Length > 1)
                {
                    var pc1 = new ConnectionNode { Pipe = ps, Pu = ps2[0], Port = ps2[1] };
                    to.Add(pc1);
                }
            }

            // External connections only mark their source endpoints as used. They are not added to
            // from.
            foreach (var p in externalConnections)
            {
                var ps1 = p.GetProperty("From").Split(NsSeparator, StringSplitOptions.RemoveEmptyEntries);
                if (ps1.Length > 1)
                {
                    var pc1 = new ConnectionNode { Pipe = null, Pu = ps1[0], Port = ps1[1] };
                    thisNodeCo.Add(pc1);
                }
            }

            // Each child output port not used as a From endpoint here gets a pipe named
            // child+port, for example "R1Q" for port "Q" of "R1". A blank node is added to to for
            // it.
            foreach (var cu in components.Value)
            {
                foreach (var cup in cu.unitPorts)
                {
                    if (cup.GetProperty("Direction") == "out")
                    {
                        var cupn = cup.GetProperty("Symbol");

                        var connect = false;
                        foreach (var tnc in thisNodeCo)
                        {
                            if (tnc.Pu == cu.Name && tnc.Port == cupn)
                            {
                                connect = true;
                                break;
                            }
                        }
                        if (!connect)
                        {
                            var cnode = new ConnectionNode { Pu = cu.Name, Port = cupn, Pipe = cu.Name + cupn };
                            from.Add(cnode);
                            pipeNames.Add(cnode.Pipe);
                            to.Add(new ConnectionNode());
                        }
                    }
                }
            }

            foreach (var pu in components.Value)
            {
                pu.ProcessUnitsRec(puNames, pipeNames, from, to);
            }
        }

        /// <summary>
        /// Walks up through Parent and reverses the result, so the list runs from the root down to
        /// the direct parent. It is empty for a root unit.
        /// </summary>
        public IList<ProcessUnit> GetParents()
        {
            var res = new List<ProcessUnit>();
            var pu = this;
            while (pu.Parent != null)
            {
                res.Add(pu.Parent);
                pu = pu.Parent;
            }
            res.Reverse();
            return res;
        }

        /// <summary>
        /// Returns the topmost ancestor, or null when this unit has no parent.
        /// </summary>
        public ProcessUnit GetRoot()
        {
            return GetParents().FirstOrDefault();
        }

        public SumoCode GetPort(string portName)
        {
            return unitPorts.FirstOrDefault(p => p.GetProperty("Symbol") == portName);
        }

        /// <summary>
        /// Returns the first Structure row whose Unit name equals puName, then the rows directly
        /// after it that have a blank $type. The scan continues only while the Unit name read from
        /// the last row is null. A row with a non-empty Unit name stops the scan and is not added.
        /// </summary>
        public IList<SumoCode> GetComponentModelCodes(string puName)
        {
            var result = new List<SumoCode>();
            for (var i = 0; i < structure.Count; i++)
            {
                var unitName = structure[i].GetProperty("Unit name");
                if (puName != unitName) { continue; }

                result.Add(structure[i]);
                unitName = null;
                for (int j = i + 1; j < structure.Count && unitName == null; j++)
                {
                    if (!string.IsNullOrWhiteSpace(structure[j].GetProperty("$type"))) { break; }
                    unitName = structure[j].GetProperty("Unit name");
                    if (string.IsNullOrEmpty(unitName)) { result.Add(structure[j]); }
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// These four lookups search the parent's connection rows for "&lt;Name&gt;..&lt;port&gt;"
        /// and need a non-null Parent. For example, unit "R1" port "in" matches "R1..in". Each
        /// returns the connection Symbol and the opposite endpoint, or (null, null).
        /// </summary>
        public (string, string) InternalConnectionByFrom(string portName)
        {
            var fromValue = Name + ".." + portName;
            var prop = Parent.internalConnections.FirstOrDefault(c => c.GetProperty("From") == fromValue);
            return (prop != null) ? (prop.GetProperty("Symbol"), prop.GetProperty("To")) : (null, null);
        }

        public (string, string) ExternalConnectionByFrom(string portName)
        {
            var fromValue = Name + ".." + portName;
            var prop = Parent.externalConnections.FirstOrDefault(c => c.GetProperty("From") == fromValue);
            return (prop != null) ? (prop.GetProperty("Symbol"), prop.GetProperty("To")) : (null, null);
        }

        public (string, string) InternalConnectionByTo(string portName)
        {
            var toValue = Name + ".." + portName;
            var prop = Parent.internalConnections.FirstOrDefault(c => c.GetProperty("To") == toValue);
            return (prop != null) ? (prop.GetProperty("Symbol"), prop.GetProperty("From")) : (null, null);
        }

        public (string, string) ExternalConnectionByTo(string portName)
        {
            var toValue = Name + ".." + portName;
            var prop = Parent.externalConnections.FirstOrDefault(c => c.GetProperty("To") == toValue);
            return (prop != null) ? (prop.GetProperty("Symbol"), prop.GetProperty("From")) : (null, null);
        }

        /// <summary>
        /// Joins the names from root to this unit with "__", for example "Plant__R1__Pump". Expand
        /// uses this as the cache group name.
        /// </summary>
        public string CreateKey()
        {
            var res = GetParents().Select(p => p.Name).ToList();
            res.Add(Name);
            return string.Join("__", res);
        }

        /// <summary>
        /// Parent is set before anything else so that the child can walk its ancestors. The child
        /// first inherits all of this unit's attributes and handlings, and then per-model overrides
        /// from its Structure rows are applied on top.
        /// </summary>
        private void AddComponent(ProcessUnit pu)
        {
            pu.Parent = this;
            components.Value.Add(pu);
            pu.SetAttributes(unitAttributes);
            pu.SetHandlings(unitHandlings);

            var attrSymbols = pu.GetAttributeNames();

            foreach (var unitModelCode in GetComponentModelCodes(pu.Name))
            {
                //give values from parent pu to children
                var unitModel = unitModelCode.GetProperty("Models");
                try
                {
                    // The model named in the row's Models property is looked up in this unit's
                    // controller and added to the child, so the child's models come in Structure
                    // row order.
                    var svar = modelController.GetStateVariables(unitModel);
                    pu.AddModel(modelController.Get(unitModel));

                    var filteredProps = new List<SumoCode>();
                    var filteredPropChildGroup = new GroupedList<SumoCode>();
                    // Non-empty properties of the row become overrides. A key naming a child
                    // attribute becomes an attribute Default. A key naming a state variable of the
                    // model goes into a "Scope(<model>)" handling group. For example, model "m1"
                    // gives the group "Scope(m1)".
                    foreach (var key in unitModelCode.PropertyNames)
                    {
                        var pval = unitModelCode.GetProperty(key);
                        if (string.IsNullOrEmpty(pval)) { continue; }
                        if (attrSymbols.Contains(key)) //is attribute
                        {
                            var codeLine = new SumoCode();
                            codeLine.SetProperty("Symbol", key);
                            codeLine.SetProperty("Default", pval);
                            filteredProps.Add(codeLine);
                        }
                        if (svar.Contains(key)) //is state variable
                        {
                            var codeLine = new SumoCode();
                            codeLine.SetProperty("Symbol", key);
                            codeLine.SetProperty("Default", pval);
                            var scope = "Scope" + 
                                "(" + 
                                unitModel + 
                                ")";
                            codeLine.SetProperty("$info", scope);
                            filteredPropChildGroup.Add(scope, codeLine);
                        }
                    }

                    pu.SetAttributes(filteredProps);
                    pu.SetHandlings(filteredPropChildGroup);
                }
                catch (GUIFriendlyException gfe)
                {
                    gfe.Data[ExDataKey.ParentProcessUnit] = FileName;
                    throw;
                }
            }
        }

        /// <summary>
        /// Taken from the child's attribute rows after they inherit from the parent, so inherited
        /// attribute names count too.
        /// </summary>
        private ISet<string> GetAttributeNames()
        {
            return new HashSet<string>(unitAttributes.Select(codeLine => codeLine.GetProperty("Symbol")));
        }

        /// <summary>
        /// Maps each symbol to whether its row carries an array tag ($[]), and checks that each
        /// tagged row's dimension resolves. A symbol seen both with and without a tag throws a
        /// duplicate error. Repeats with the same tag state are accepted.
        /// </summary>
        private Dictionary<string, bool> ToArrayTags(List<SumoCode> codeLines, IEnumerable<string> dimensionSymbolLookup, string sheetName)
        {
            var result = new Dictionary<string, bool>();
            var childDimensionCache = new HashSet<string>();
            foreach (var codeLine in codeLines)
            {
                // Reads the first array rule of the row and trims the array notation characters. A
                // dimension already confirmed for a child is accepted. A namespaced dimension is
                // accepted when its namespace is "Parent", or when it names a direct child whose
                // parameters contain the bare name. An unnamespaced one must be in the lookup.
                string Validate_dimenion()
                {
                    var n = new Rule(codeLine.GetProperty("Rule"), null, null).PeekFirstArrayRule();
                    var ndim = n.Trim(ProcessCodeLexer.Constants.Expansion.ArrayNotationChars);
                    if (childDimensionCache.Contains(ndim))
                    {
                        return ndim;
                    }
                    else
                    {
                        var nsm = ProcessCodeLexer.Constants.Expansion.RegexNamespace.Match(ndim);
                        if (nsm.Success)
                        {
                            var ns = nsm.Value.Trim(new[] { '.' });
                            if (ns == "Parent") { return ndim; }
                            var match_cpu = components.Value.FirstOrDefault(s => s.Name == ns);
                            if (match_cpu != null)
                            {
                                var ndimns = ndim.Replace(nsm.Value, "");
                                var child_ps = new HashSet<string>(match_cpu.parameters.Select(p => p.GetProperty("Symbol")));
                                if (child_ps.Contains(ndimns))
                                {
                                    childDimensionCache.Add(ndim);
                                    return ndim;
                                }
                            }
                        }
                        else 
                        { 
                            return dimensionSymbolLookup.Contains(ndim) ? ndim : null; 
                        }
                    }
                    return null;
                }

                var symbol = codeLine.GetProperty("Symbol");
                var hasArrayTag = !string.IsNullOrEmpty(codeLine.GetProperty("$[]"));
                if (hasArrayTag)
                {
                    // Tagged rows without a Symbol fall back to Inputs, then Outputs, for the
                    // duplicate check.
                    if (string.IsNullOrEmpty(symbol)) { symbol = codeLine.GetProperty("Inputs"); }
                    if (string.IsNullOrEmpty(symbol)) { symbol = codeLine.GetProperty("Outputs"); }

                    if (Validate_dimenion() == null)
                    {
                        throw new GUIFriendlyException(Messages.DimensionNotFound, "@ERROR_SMT_DIMENSIONNOTFOUND", ExceptionSource.ProcessCode)
                        { Data = { { Utl.ExDataKey.Row, codeLine.GetProperty("$row") }, { ExDataKey.ProcessUnit, Name }, { ExDataKey.Sheet, sheetName } } };
                    }
                }
                
                if (!string.IsNullOrEmpty(symbol))
                {
                    if (result.ContainsKey(symbol) && result[symbol] != hasArrayTag)
                    {
                        throw new GUIFriendlyException(Messages.Duplicate, "@ERROR_SMT_DUPLICATE", ExceptionSource.ProcessCode)
                        { Data = { [Utl.ExDataKey.Row] = codeLine.GetProperty("$row"), [Utl.ExDataKey.Symbol] = symbol, [Utl.ExDataKey.Code] = codeLine.GetProperty("Expression"), [ExDataKey.ProcessUnit] = Name, [ExDataKey.Sheet] = sheetName } };
                    }
                    else
                    {
                        result[symbol] = hasArrayTag;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Rows with $role "dim" give their Symbol. A missing symbol is stored as an empty string.
        /// </summary>
        private HashSet<string> ToDimensionSymbols(IEnumerable<SumoCode> codeLines)
        {
            return new HashSet<string>(codeLines.Where(cl => cl.GetProperty("$role") == "dim").Select(cl => cl.GetProperty("Symbol") ?? ""));
        }

        /// <summary>
        /// The columns that the decorator is allowed to rewrite when namespacing expanded rows.
        /// </summary>
        private static readonly string[] ExpandableColumns = { "Symbol", "Expression", "Condition",
            "Inputs", "Outputs", "Default", "Target", "High limit", "Low limit" };

        /// <summary>
        /// The ".." separator used in From and To connection values between a unit name and a port.
        /// </summary>
        static string[] NsSeparator = new[] { ".." };
    }
}
