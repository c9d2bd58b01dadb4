/*
 * Builds a plant-level model and writes it as one XML file. The private FillIntegratedModelCode
 * applies state variable handling to the process-unit tree, merges the plant-wide code file, and
 * fills a ModelCodeContainer from instance code, system settings, parameters and every process
 * unit. It then translates, normalizes and optionally sorts that container, which sets
 * AlgebraicSolverSettings. StreamToXml reads ModelCodeContainer and AlgebraicSolverSettings, so
 * both must be set first. It writes variable definitions before code blocks because writing the
 * variables also inserts code into the container. Long loops check IsXmlGenerationCanceled and
 * return early when it is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SumoModelTranslator20.Utilities;
using SMT;
using System.Text.RegularExpressions;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using Utl;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public partial class IntegratedModel : ModelBase, INamespaceProvider, IModelCodeProvider
    {
        /// <summary>
        /// XML attribute names: the first two are written for arrays that carry a distribution
        /// rule, and the limit names only when an identifier has both limits.
        /// </summary>
        private const string ArrayDistributionRule = "array-rule";
        private const string ArrayDistributionHandling = "array-handling";
        private const string LowLimit = "llimit";
        private const string HighLimit = "hlimit";

        /// <summary>
        /// Kept in insertion order and searched linearly; AddInstanceAttribute refuses a second
        /// entry with the same name, so the first value stored for a name is the one that is read.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> instanceAttributes = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Maps a variable name either to its dimension text or to another name in this catalog;
        /// identifierAttributes follows such chains to the end.
        /// </summary>
        private readonly Dictionary<string, string> dimensionCatalog = new Dictionary<string, string>();

        /// <summary>
        /// Both setters below make this model the Parent of the assigned container, so replacing
        /// InstanceCode or Parameters re-parents the new object.
        /// </summary>
        private CodeContainer _instanceCode = new CodeContainer();
        private Parameters _parameters = new Parameters();

        /// <summary>
        /// These three fields are filled at the start of StreamCodeBlocks and read by
        /// StreamSolverSettings for each section written in that run.
        /// </summary>
        private string xmlIntegratedSolverCode;
        private bool xmlIsPhOn;
        /// <summary>
        /// Built lazily on the first IsFunction call and never rebuilt, so function definitions
        /// added to SystemSettings afterwards are not seen.
        /// </summary>
        private HashSet<string> FunctionNames; private HashSet<string> CPPFunctionNames;

        /// <summary>
        /// Section name to flattened C++ text of each AlgebraicLoop section, used to inline nested
        /// loop calls.
        /// </summary>
        private Dictionary<string, string> xmlAlgebraicSections;

        /// <summary>
        /// Create a compiler+project instance.
        /// </summary>
        public IntegratedModel()
        {
            // An empty array lets the methods that enumerate ProcessUnits run before any units are
            // assigned.
            ProcessUnits = new ProcessUnit[] { };
            SystemSettings = new SystemSettings(this);
            // Stays null until FillIntegratedModelCode creates a container; StreamToXml cannot run
            // before then.
            ModelCodeContainer = null;
        }

        public int ModelSVCount { get; set; }

        public bool IsXmlGenerationCanceled { get; set; }

        /// <summary>
        /// The "pH" instance attribute decides the result: missing or blank gives false, any text
        /// bool.TryParse accepts gives the parsed value (so "True" gives true), and anything else,
        /// such as "yes", throws with the property name and value attached.
        /// </summary>
        public bool GetPhCalculationEnabled()
        {
            var result = false;
            var phValue = GetInstanceAttribute("pH");
            if (string.IsNullOrWhiteSpace(phValue))
            {
                return false;
            }
            else if (bool.TryParse(phValue, out result))
            {
                return result;
            }

            throw new GUIFriendlyException(
                string.Format("Invalid pH value"), "@ERROR_SMT_INVALIDPHVALUE", ExceptionSource.ProcessCode)
            {
                Data =
                        {
                            {ExDataKey.PropertyName, "pH"},
                            {ExDataKey.PropertyValue, phValue}
                        }
            };
        }

        /// <summary>
        /// Yields an empty string when no "Gas phase" attribute was added, because
        /// GetInstanceAttribute returns "" for unknown names.
        /// </summary>
        public string GasPhase { get { return GetInstanceAttribute("Gas phase"); } }

        /// <summary>
        /// Per-model handling overrides that ApplyInstanceSVHandling applies to each process unit's
        /// model.
        /// </summary>
        private List<CustomStateVariable> svSubstitutions = new List<CustomStateVariable>();

        /// <summary>
        /// State variable handlings given per model in the plant's MODELS table.
        /// </summary>
        public void SetSvSubstitutions(IEnumerable<CustomStateVariable> substitutions)
        {
            // ToList takes a copy, so later changes to the caller's sequence do not reach this
            // list; each call replaces all earlier substitutions.
            svSubstitutions = substitutions.ToList();
        }

        private void ApplyInstanceSVHandling(ProcessUnit pUnit)
        {
            // Empty cells keep the model's own handling.
            if (pUnit.Model == null) return;

            // Only entries for this unit's model name that carry a handling are applied, matched
            // to state variables by symbol; a name with no matching variable is skipped, and if
            // two entries target the same symbol the later one wins.
            foreach (var csv in svSubstitutions.Where(c => c.ModelName == pUnit.Model.Name && !string.IsNullOrEmpty(c.SvHandling)))
            {
                var sv = pUnit.Model.StateVariables.FirstOrDefault(msv => msv.Symbol == csv.Name);
                if (sv != null) sv.SetProperty("Handling", csv.SvHandling);
            }
        }

        /// <summary>
        /// Returns false and keeps the stored value when the name already exists. Names are
        /// compared with ordinal, case-sensitive equality.
        /// </summary>
        public bool AddInstanceAttribute(string attrName, string attrValue)
        {
            if (InstanceAttributesContains(attrName))
            {
                return false;
            }

            instanceAttributes.Add(new KeyValuePair<string, string>(attrName, attrValue));
            return true;
        }

        public bool InstanceAttributesContains(string attrName)
        {
            foreach (var instanceAttribute in instanceAttributes)
            {
                if (instanceAttribute.Key == attrName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An unknown name and a stored empty value both return "", so callers cannot tell the two
        /// apart.
        /// </summary>
        public string GetInstanceAttribute(string attrName)
        {
            foreach (var instanceAttribute in instanceAttributes)
            {
                if (instanceAttribute.Key == attrName)
                {
                    return instanceAttribute.Value;
                }
            }

            return "";
        }

        /// <summary>
        /// Instance-level code helds the assignments found in the 'Attributes' sections of any instance that has a Spawn attribute.
        /// </summary>
        public CodeContainer InstanceCode { get { return _instanceCode; } set { _instanceCode = value; _instanceCode.Parent = this; } }

        public ModelCodeContainer ModelCodeContainer { get; set; }

        public SystemSettings SystemSettings { get; set; }

        public Dictionary<string, LoopSection> AlgebraicSolverSettings { get; set; }

        public IEnumerable<ProcessUnit> ProcessUnits { get; set; }

        public Parameters Parameters { get { return _parameters; } set { _parameters = value; _parameters.Parent = this; } }
        /// <summary>
        /// Tests whether the text after the last "__" in a symbol is a known function name or C++
        /// function name. When there is no such separator, the whole symbol is tested.
        /// </summary>
        internal bool IsFunction(string symbol)
        {
            if (FunctionNames == null)
            {
                FunctionNames = new HashSet<string>(SystemSettings.FunctionDefinitions.Values.Select((fnd) => { return fnd.FunctionName; }));
                CPPFunctionNames = new HashSet<string>(SystemSettings.CPPFunctions.Select((fn) => { return fn.CPPName; }));
            }
            // candidate starts as the whole symbol. It is narrowed only when a "__" is found with
            // at least one character after it.
            var ind = symbol.Length - 1;
            var candidate = symbol;
            var len = symbol.Length - 1;

            // Scans from the end so the last double underscore wins. For "a__fn", len is 4, the
            // match is at i = 2, ind = 4 - 2 = 2, and the candidate is Substring(3, 2) = "fn". For
            // "ab__" the only match leaves ind = 0, so the whole symbol is kept.
            for (var i = len; i > 0; i--)
            {
                if (symbol[i] == '_' && symbol[i - 1] == '_')
                {
                    ind = len - i;
                    if (ind > 0)
                    {
                        candidate = symbol.Substring(i + 1, ind);
                        break;
                    }
                }
            }
            if (FunctionNames.Contains(candidate))
                return true;
            if (CPPFunctionNames.Contains(candidate))
                return true;

            return false;
        }

        /// <summary>
        /// A later call for the same name overwrites the earlier value instead of failing.
        /// </summary>
        public void AddDimension(string variableName, string value)
        {
            dimensionCatalog[variableName] = value;
        }

        /// <summary>
        /// Changes the values of '_SmT_AlgebraicModel' and '_SmT_IntegratedModel' variables
        /// based on the presence of Algebraic and Integrated codeblocks
        /// respectively.
        /// </summary>
        private void SetAlgebraicIntegratedSettings()
        {
            // Expects the LoadBlock block with a setvalues section, and the Algebraic and
            // Integrated blocks, to exist in the container.
            var loadBlockInitCode = ModelCodeContainer.ModelCodeCont["LoadBlock"]["setvalues"];

            // Replaces the right-hand side of the first setvalues entry whose first left-hand
            // symbol contains the given text (a substring match, not equality), then stops. If no
            // entry matches, nothing changes.
            void replace_setvalue(string symbol, string value)
            {
                foreach (var mc in loadBlockInitCode)
                {
                    if (mc.GetLHSIdentifiers().FirstOrDefault().Symbol.Contains(symbol))
                    {
                        (mc as ModelCode).RightHandSide = new RightHandSide(value);
                        return;
                    }
                }
            }

            // A block counts as present only if at least one of its sections holds at least one
            // code entry; empty sections do not count.
            bool has_Algebraic_code() => ModelCodeContainer.ModelCodeCont["Algebraic"].Values.Any(codeSection => codeSection.Any());
            bool has_Integrated_code() => ModelCodeContainer.ModelCodeCont["Integrated"].Values.Any(codeSection => codeSection.Any());
            replace_setvalue("AlgebraicModel", has_Algebraic_code() ? "true" : "false");
            replace_setvalue("IntegratedModel", has_Integrated_code() ? "true" : "false");
        }

        /// <summary>
        /// Expands nested algebraic loop calls in place. Each pass finds the first
        /// "call_AlgebraicLoop_" marker, reads the name up to the next "(", and replaces the exact
        /// text "call_AlgebraicLoop_&lt;name&gt;();" with that section's code. For example, section
        /// "1" holding "a=1;call_AlgebraicLoop_2();" and section "2" holding "b=2;" gives
        /// "a=1;b=2;". Calls brought in by an expansion are handled by later passes. Every called
        /// name must be a key of the dictionary.
        /// </summary>
        private string InlineAlgebraicLoopFunctionCall(Dictionary<string, string> algebraicLoopSections, string section)
        {
            var code = algebraicLoopSections[section];
            while (code.Contains($"call_AlgebraicLoop_"))
            {
                var startIndex = code.IndexOf($"call_AlgebraicLoop_") + $"call_AlgebraicLoop_".Length;
                var length = code.IndexOf("(", startIndex) - startIndex;

                var callName = code.Substring(startIndex, length);
                code = code.Replace($"call_AlgebraicLoop_{callName}();", algebraicLoopSections[callName]);

            }

            return code;
        }
        /// <summary>
        /// Replace [ with ( and ] with ) for the cpp code sections as they cause failures otherwise 
        /// </summary>
        /// <param name="sb">StringBuilder object to modify</param>
        /// <returns>The same StringBuilder object as the parameter</returns>
        private static StringBuilder BracketsToParens(StringBuilder sb)
        {
            // Works in place character by character, so the returned builder is the one passed in
            // and any other holder of it sees the change.
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] == '[') sb[i] = '(';
                if (sb[i] == ']') sb[i] = ')';
            }
            return sb;
        }
        /// <summary>
        /// Transforms the parent child structure of AlgebraicLoop code sections into sections
        /// with each containing the code from the child sections, making the subsequent processing
        /// easier.
        /// </summary>
        /// <param name="modelCodeContainer"></param>
        /// <returns></returns>
        private Dictionary<string, string> CreateAlgebraicSections(ModelCodeContainer modelCodeContainer)
        {
            // Returns an empty dictionary when the container has no AlgebraicLoop block, so later
            // lookups find no sections.
            var newAlgerbraicLoopSections = new Dictionary<string, string>();

            if (!modelCodeContainer.ModelCodeCont.ContainsKey("AlgebraicLoop"))
            {
                return newAlgerbraicLoopSections;
            }

            foreach (var section in modelCodeContainer.ModelCodeCont["AlgebraicLoop"].Keys)
            {
                var elements = modelCodeContainer.ModelCodeCont["AlgebraicLoop"][section];
                var sb = new StringBuilder();
                foreach (var code in elements)
                {
                    // Aliases are applied from the ModelCodeContainer property, not from the
                    // parameter. The only caller passes that same container.
                    if (code is IAlias aliasCode) aliasCode.RhsReplace(ModelCodeContainer.ReverseAliases);
                    code.ToCPPString(ref sb);
                }

                newAlgerbraicLoopSections.Add(section, BracketsToParens(sb).ToString());
            }

            return newAlgerbraicLoopSections;
        }

        /// <summary>
        /// THIS IS A WORKAROUND FOR THE EXISTING UNIT SUBSTITUTION BUG!
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <returns>Unit without '..' prefix needed for unit substitution, eg:  KPaa</returns>
        private static string UnitWorkaround(TypedIdentifier id)
        {
            // Starts from the identifier's own unit, or "" if it has none.
            var ret = string.IsNullOrEmpty(id.Unit) ? "" : id.Unit;
            if (id.Parent == null)
                return ret;
            var asTarget = id.Parent as SimpleAssignment;

            // When the identifier is the target of a SimpleAssignment that has its own unit, that
            // unit wins unless it contains "MODEL.". For example, identifier unit "kPa" with
            // assignment unit "bar" gives "bar", and with assignment unit "MODEL.x" gives "kPa".
            if (asTarget != null && !string.IsNullOrEmpty(asTarget.Unit))
            {
                return asTarget.Unit.Contains("MODEL.") ? ret : asTarget.Unit;
            }

            return ret;
        }

        /// <summary>
        /// Appends one systemparameter element per parameter to the given DOM node. Does nothing
        /// when SystemSettings has no parameter set.
        /// </summary>
        private void CreateSystemParameters(XmlDocument xmldoc, XmlNode systemsettings)
        {
            if (SystemSettings.SystemParameters == null) return;
            ExcelParser.Log("IntegratedModel.CreateSystemParameters(...) started.", 1);
            foreach (var paramList in SystemSettings.SystemParameters.ParameterEntries)
            {
                foreach (var par in paramList)
                {
                    var systemparameter = xmldoc.CreateElement("systemparameter");

                    var cname = xmldoc.CreateAttribute("cname");
                    // Leading dots are stripped from the symbol and every dot becomes an
                    // underscore. For symbol ".T", "Sumo.." + "T" gives "Sumo__T".
                    cname.Value = (GetNamespace() + par.Symbol.TrimStart(".".ToCharArray())).Replace(".", "_");
                    if (systemparameter.Attributes != null)
                        systemparameter.Attributes.Append(cname);

                    var nspace = xmldoc.CreateAttribute("namespace");
                    // "Sumo.." becomes "Sumo__" and then "Sumo" once the trailing underscores are
                    // trimmed.
                    nspace.Value = GetNamespace().Replace(".", "_").TrimEnd("_".ToCharArray());
                    if (systemparameter.Attributes != null)
                        systemparameter.Attributes.Append(nspace);

                    var name = xmldoc.CreateAttribute("name");
                    name.Value = par.Symbol.TrimStart(".".ToCharArray()).Replace(".", "_");
                    if (systemparameter.Attributes != null)
                        systemparameter.Attributes.Append(name);

                    var datatype = xmldoc.CreateAttribute("datatype");
                    datatype.Value = par.DataType.ToString();
                    // Array parameters get the ARRAY enum name appended directly to the data type
                    // text, the same convention the variable definitions use.
                    if (par.ValueType == ValueType.ARRAY)
                        datatype.Value = datatype.Value + ValueType.ARRAY;
                    if (systemparameter.Attributes != null)
                        systemparameter.Attributes.Append(datatype);

                    var value = xmldoc.CreateAttribute("value");
                    value.Value = par.Value;
                    if (systemparameter.Attributes != null)
                        systemparameter.Attributes.Append(value);

                    systemsettings.AppendChild(systemparameter);
                }
            }
            ExcelParser.Log("IntegratedModel.CreateSystemParameters(...) end.", 1);
        }


        // -------------------------------------------------------------------


        public void StreamToXml(string fileName)
        {
            // Clears any cancel request left over from an earlier run before writing starts.
            IsXmlGenerationCanceled = false;

            // CloseOutput makes disposing the writer also close the file; Indent and newline
            // replacement only affect layout.
            var settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Document,
                OmitXmlDeclaration = false,
                CloseOutput = true,
                Indent = true,
                NewLineHandling = NewLineHandling.Replace
            };

            // The stopwatch is stopped and restarted between phases, so each log line reports only
            // its own phase.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            using (var xml = XmlWriter.Create(fileName, settings))
            {
                xml.WriteComment(string.Format("Translator settings: sort = {0}", SystemSettings.Sort));
                xml.WriteStartElement("model");

                // Must run before AddCodeBlocks. Writing the variables inserts parameter-alias
                // calls, debug counters and logging, and the ModelSVCount assignment into the
                // container, and the code blocks written next must include them.
                AddVariables(xml);
                stopwatch.Stop();
                ExcelParser.Log("Xml variables created - " + stopwatch.ElapsedMilliseconds + "ms.", 1);

                stopwatch.Restart();
                AddCodeBlocks(xml);
                stopwatch.Stop();
                ExcelParser.Log("Xml Code blocks created - " + stopwatch.ElapsedMilliseconds + "ms.", 1);

                xml.WriteEndElement();
            }
        }

        private void StreamSystemParameters(XmlWriter xml)
        {
            // Unlike CreateSystemParameters, this uses the symbol unchanged in cname and name,
            // without stripping dots or converting them. The namespace becomes "Sumo__" and "Sumo"
            // when trimmed.
            string nspace = GetNamespace().Replace(".", "_");
            string nspaceTrimmed = nspace.TrimEnd(new char[] { '_' });

            foreach (var paramList in SystemSettings.SystemParameters.ParameterEntries)
            {
                foreach (var par in paramList)
                {
                    SumoXmlStream.WriteNode(xml, "systemparameter",
                        new KeyValuePair<string, string>("cname", nspace + par.Symbol),
                        new KeyValuePair<string, string>("namespace", nspaceTrimmed),
                        new KeyValuePair<string, string>("name", par.Symbol),
                        new KeyValuePair<string, string>("datatype", par.ValueType == ValueType.ARRAY ? par.DataType.ToString() + ValueType.ARRAY : par.DataType.ToString()),
                        new KeyValuePair<string, string>("value", par.Value));
                }
            }
        }

        private void AddVariables(XmlWriter xml)
        {
            xml.WriteStartElement("variabledefinitions");
            StreamVariableDefinitions(ModelCodeContainer, xml);
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes one variable element per distinct C++ variable name, with its alias elements
        /// nested inside. It also adds setup code to the container before the identifiers are
        /// collected. The attribute list and string builder are shared and refilled by the local
        /// functions below.
        /// </summary>
        private void StreamVariableDefinitions(ModelCodeContainer codeContainer, XmlWriter xml)
        {
            // Keyed by CPPVariableName, so an identifier seen again under the same C++ name is
            // written only once.
            HashSet<string> done = new HashSet<string>();
            var attributes = new List<KeyValuePair<string, string>>();
            var strBuilder = new StringBuilder();

            string target;

            // Adds the parameter-update plumbing. Integrated/1 and ZeroTime/1 must already exist;
            // DataIn/1 is created when missing.
            void streamSystemSettingsCode()
            {
                var code = new StreamedCode("if (updateParameters) call_DataIn_1();", new CodeLocation("Integrated", "1"));
                codeContainer.ModelCodeCont["Integrated"]["1"].Insert(0, code);

                code = new StreamedCode("updateParameters = false;", new CodeLocation("DataIn", "1"));
                if (!codeContainer.ModelCodeCont.ContainsKey("DataIn"))
                {
                    codeContainer.ModelCodeCont["DataIn"] = new Dictionary<string, List<ISortableModelCode>>();
                    codeContainer.ModelCodeCont["DataIn"]["1"] = new List<ISortableModelCode>();
                }
                else if (!codeContainer.ModelCodeCont["DataIn"].ContainsKey("1"))
                {
                    codeContainer.ModelCodeCont["DataIn"]["1"] = new List<ISortableModelCode>();
                }
                codeContainer.ModelCodeCont["DataIn"]["1"].Insert(0, code);

                var code1 = new StreamedCode("call_ParameterAlias_1();", new CodeLocation("DataIn", "1"));
                // Both DataIn inserts go to index 0, so the section ends up starting with
                // call_ParameterAlias_1(); then updateParameters = false;, followed by its earlier
                // code.
                codeContainer.ModelCodeCont["DataIn"]["1"].Insert(0, code1);

                var code2 = new StreamedCode("call_ParameterAlias_1();", new CodeLocation("ZeroTime", "1"));
                codeContainer.ModelCodeCont["ZeroTime"]["1"].Insert(0, code2);

                // The position of the Sumo__SystemSize assignment is found here and used at the
                // end, where its right-hand side becomes the counted state variables. A result of
                // -1 means it is absent and is left alone.
                target = "Sumo__SystemSize";
                var index = codeContainer.ModelCodeCont["LoadBlock"]["setvalues"].FindIndex(0, delegate (ISortableModelCode mc) {
                    return mc.GetLHSIdentifiers().First().Symbol == target;
                });

                // Sumo__ModelSVCount is set from ModelSVCount in LoadBlock setvalues. It is added
                // before PrepareAllIdentifiers runs.
                LeftHandSide lhs = new LeftHandSide("Sumo__ModelSVCount", typeHints: new[] { "Integer" },
                    parent: new EmptyParentOld(), role: VariableRole.SystemState);
                var mcs = new ModelCode(lhs, ModelSVCount.ToString(), "", "LoadBlock", "setvalues", lhs.TypedId.Parent);
                codeContainer.ModelCodeCont["LoadBlock"]["setvalues"].Add(mcs);

                codeContainer.PrepareAllIdentifiers();

                // Counts only state and accumulated state variables that are actually written. For
                // example, three state variables and two accumulated ones give a Sumo__SystemSize
                // of "5". Names skipped as duplicates or aliased system states are not counted.
                var dimensionCounter = 0;
                foreach (var entry in codeContainer.AllIdentifiers.Values)
                {
                    // Returning here on cancel leaves the Sumo__SystemSize assignment unchanged.
                    if (IsXmlGenerationCanceled) return;
                    var myId = entry.Id;

                    if (!done.Contains(myId.CPPVariableName))
                    {
                        // avoid dupes in the XML, could cause errors in the XML loader.
                        if (SystemSettings.Aliasing && myId.Role == VariableRole.SystemState)
                        {
                            // exclude system state variables that are substituted by system parameter variables (aliasing to a system parameter) --
                            if (entry.Container is ICheckParameter aicp && aicp.IsParamRole)
                            {
                                // do not emit to xml this item
                                continue;
                            }
                        }
                        if (myId.Role == VariableRole.StateVariable || myId.Role == VariableRole.AccumulatedStateVariable)
                        {
                            dimensionCounter++;
                        }
                        done.Add(myId.CPPVariableName);
                        // identifierAttributes refills the shared attribute list, which is used
                        // for the variable's start tag. identifierAliasAttributes then writes
                        // alias children before the element is closed.
                        identifierAttributes(myId);
                        SumoXmlStream.WriteStartNode(xml, "variable", attributes);
                        identifierAliasAttributes(myId);
                        xml.WriteEndElement();
                    }
                }

                if (index > -1)
                {
                    ((ModelCode)codeContainer.ModelCodeCont["LoadBlock"]["setvalues"][index]).RightHandSide = new RightHandSide(dimensionCounter.ToString());
                }
            }
            // prepareDebugCode must run first because it creates ZeroTime/1, which
            // streamSystemSettingsCode inserts into without checking.
            prepareDebugCode();
            streamSystemSettingsCode();

            // For each alias of the variable, it first recurses into that alias's own aliases and
            // only then fills and writes the alias. The recursion clears and refills the shared
            // attribute list, so the reverse order would overwrite the attributes before
            // WriteNode. Aliases of aliases therefore appear as sibling alias elements, before the
            // alias they belong to.
            void identifierAliasAttributes(TypedIdentifier myId)
            {
                Identifier alias;
                HashSet<Identifier> aliases;

                if (ModelCodeContainer.Aliases.TryGetValue(myId.CPPVariableName, out aliases))
                {
                    foreach (var parIdent in aliases)
                    {
                        alias = parIdent;

                        var aliasIdentifier = alias as TypedIdentifier;
                        // Aliases that are not TypedIdentifier are skipped and produce no element.
                        if (aliasIdentifier != null)
                        {
                            // The Dimension role is copied onto the alias object itself, so it
                            // stays changed after writing.
                            if (myId.Role == VariableRole.Dimension)
                            {
                                // Dimensions need to propagate!
                                aliasIdentifier.Role = myId.Role;
                            }
                            identifierAliasAttributes(aliasIdentifier);
                            identifierAttributes(aliasIdentifier);
                            SumoXmlStream.WriteNode(xml, "alias", attributes);
                        }
                    }
                }
            }

            // Clears and refills the shared attribute list for one identifier. The caller must
            // write that list before the next call.
            void identifierAttributes(TypedIdentifier identifier)
            {
                attributes.Clear();

                attributes.Add(SumoXmlStream.CreateAttribute("cname", identifier.CPPVariableName));

                // An identifier without a parent gets an empty namespace, and its full C++ name
                // becomes the name.
                string nspace = identifier.Parent?.GetNamespace() ?? "";
                string name;
                if (string.IsNullOrEmpty(nspace))
                {
                    name = identifier.CPPVariableName;
                }
                else
                {
                    // Every occurrence of the namespace text is removed from the C++ name, not
                    // only a leading one; the namespace is then trimmed of trailing underscores.
                    // For example, namespace "A_" with C++ name "A_x" gives name "x" and namespace
                    // "A".
                    name = identifier.CPPVariableName.Replace(nspace, "");
                    nspace = nspace.TrimEnd(new char[] { '_' });
                }

                attributes.Add(SumoXmlStream.CreateAttribute("namespace", nspace));
                attributes.Add(SumoXmlStream.CreateAttribute("name", name));

                if (identifier.ValueType == ValueType.ARRAY)
                {
                    var arrayDimensionVariable = identifier.ArrayDimensionVariables.FirstOrDefault();
                    // Arrays must name at least one dimension variable, otherwise translation
                    // stops with an error that carries the C++ name.
                    if (String.IsNullOrEmpty(arrayDimensionVariable))
                    {
                        throw new GUIFriendlyException(
                            "Missing array dimension of identifier", "@ERROR_SMT_MISSINGARRAYDIMENSIONIDENTIFIER", ExceptionSource.ProcessCode)
                        {
                            Data =
                                {
                                    {ExDataKey.Symbol, identifier.CPPVariableName}
                                }
                        };
                    }
                    // Follows the catalog from the first dimension variable until the value is no
                    // longer a key. With {n → m, m → "10"}, "n" leads to "m" and then "10", so
                    // "10" is written.
                    dimensionCatalog.TryGetValue(arrayDimensionVariable, out string dimOrIndex);

                    while (dimOrIndex != null && dimensionCatalog.TryGetValue(dimOrIndex, out string nextDimOrIndex))
                    {
                        dimOrIndex = nextDimOrIndex;
                    }

                    // When the first dimension variable is not in the catalog, the identifier's
                    // initial dimensions are used as a comma-separated list instead.
                    var dimensions = string.IsNullOrEmpty(dimOrIndex) ? Common.GetCommaSeparatedList(identifier.InitialDimensions) : dimOrIndex;

                    attributes.Add(SumoXmlStream.CreateAttribute("dimensions", dimensions));
                    attributes.Add(SumoXmlStream.CreateAttribute("arrayDimensionVariables", Common.GetCommaSeparatedList(identifier.ArrayDimensionVariables)));
                    attributes.Add(SumoXmlStream.CreateAttribute("datatype", identifier.DataType + ValueType.ARRAY.ToString()));

                    // The distribution rule and handling are written together, and only when a
                    // SumN rule is set.
                    if (!string.IsNullOrEmpty(identifier.ArrayDistribution.SumN))
                    {
                        attributes.Add(SumoXmlStream.CreateAttribute(ArrayDistributionRule, identifier.ArrayDistribution.SumN));
                        attributes.Add(SumoXmlStream.CreateAttribute(ArrayDistributionHandling, identifier.ArrayDistribution.Handling));
                    }
                }
                else
                {
                    attributes.Add(SumoXmlStream.CreateAttribute("datatype", identifier.DataType.ToString()));
                }

                attributes.Add(SumoXmlStream.CreateAttribute("role", identifier.Role.ToString()));

                // System parameters get neither sumosymbol nor dependsOn. For the others,
                // sumosymbol falls back to the bare name.
                if (identifier.Role != VariableRole.SystemParameter)
                {
                    attributes.Add(SumoXmlStream.CreateAttribute("sumosymbol", string.IsNullOrEmpty(identifier.SumoSymbol) ? name : identifier.SumoSymbol));
                    if (identifier.Role == VariableRole.StateVariable || identifier.Role == VariableRole.AccumulatedStateVariable)
                    {
                        // The derivative name is built from the trimmed namespace and the name.
                        // Namespace "A" with name "x" gives "A__dx_dt", and an empty namespace
                        // gives "__dx_dt".
                        strBuilder.Clear().Append(nspace).Append("__").Append('d').Append(name).Append("_dt");
                        attributes.Add(SumoXmlStream.CreateAttribute("dependsOn", strBuilder.ToString()));
                    }
                }

                attributes.Add(SumoXmlStream.CreateAttribute("formatstring", ""));
                attributes.Add(SumoXmlStream.CreateAttribute("unit", UnitWorkaround(identifier)));

                // Limits are written as a pair, and only when both are present; a single limit is
                // dropped.
                if (!string.IsNullOrEmpty(identifier.LowLimit) && !string.IsNullOrEmpty(identifier.HighLimit))
                {
                    attributes.Add(SumoXmlStream.CreateAttribute(LowLimit, identifier.LowLimit));
                    attributes.Add(SumoXmlStream.CreateAttribute(HighLimit, identifier.HighLimit));
                }
            }

            // Always replaces SteadyState/1 with an empty list and makes sure ZeroTime/1 exists,
            // even with both debug options off; whatever SteadyState/1 held before is discarded.
            // Any other missing key among SteadyState, ZeroTime and LoadBlock is not created here.
            void prepareDebugCode()
            {
                codeContainer.ModelCodeCont["SteadyState"]["1"] = new List<ISortableModelCode>();
                if (!codeContainer.ModelCodeCont["ZeroTime"].ContainsKey("1"))
                {
                    codeContainer.ModelCodeCont["ZeroTime"]["1"] = new List<ISortableModelCode>();
                }

                if (!SystemSettings.EmitBlockCount && !SystemSettings.EmitCoreLogging) return;

                // These blocks get logging where enabled but never an execution counter.
                var blocksWithoutCounter = new HashSet<string> { "LoadBlock", "Final", "RuleBase" };
                IList<string> integerTypeHints = new[] { "Integer" };
                IList<string> stringTypeHints = new[] { "String" };
                var emptyParent = new EmptyParentOld();

                foreach (var block in codeContainer.ModelCodeCont.Keys)
                {
                    foreach (var section in codeContainer.ModelCodeCont[block].Keys)
                    {
                        // Sections that are not streamed, such as child algebraic loops, get no
                        // counters or logging. This needs AlgebraicSolverSettings to be set
                        // whenever an AlgebraicLoop block exists.
                        if (SkipAlgebraicLoopSection(block, section))
                        {
                            continue;
                        }

                        if (SystemSettings.EmitBlockCount && !blocksWithoutCounter.Contains(block))
                        {
                            // Each counted section gets an integer named from its block and
                            // section. It is reset to 0 in ZeroTime/1 and increased by one at the
                            // end of that section. For example, block Integrated, section 1 gives
                            // Sumo__Debug__Counter_Integrated_1.
                            var counterLhs = new LeftHandSide("Sumo__Debug__Counter_" + block + "_" + section, typeHints: integerTypeHints,
                                parent: emptyParent, role: VariableRole.SystemParameter);
                            var resetCounter = new ModelCode(counterLhs, "0", "", "ZeroTime", "1", counterLhs.TypedId.Parent);
                            codeContainer.ModelCodeCont["ZeroTime"]["1"].Add(resetCounter);
                            var incrementCounter = new ModelCode(counterLhs, counterLhs.TypedId.CPPVariableName + " + 1", "", block, section, counterLhs.TypedId.Parent);
                            codeContainer.ModelCodeCont[block][section].Add(incrementCounter);
                        }

                        if (SystemSettings.EmitCoreLogging && block != "LoadBlock")
                        {
                            var logName = "Sumo__Debug__Log_" + block + "_" + section;
                            var valueArg = "val";
                            var derivativeArg = "tmpderivative";
                            // Only the Integrated, AlgebraicLoop and Equilibrium blocks pass their
                            // value and derivative arrays to the logger; all others pass nullptr
                            // for both.
                            if (block != "Integrated" && block != "AlgebraicLoop" && block != "Equilibrium")
                            {
                                valueArg = derivativeArg = "nullptr";
                            }

                            // The begin call goes to index 0 and the end call is appended, so they
                            // wrap the section's code and any counter increment added just before.
                            var logCall = new FunctionCall("debugLogVariables", new[] { "this", string.Format("\"{0}/{1} begins\"", block, section), logName + "_Begin", block + "_" + section, valueArg, derivativeArg });
                            codeContainer.ModelCodeCont[block][section].Insert(0, logCall);
                            logCall = new FunctionCall("debugLogVariables", new[] { "this", string.Format("\"{0}/{1} ends\"", block, section), logName + "_End", block + "_" + section, valueArg, derivativeArg });
                            codeContainer.ModelCodeCont[block][section].Add(logCall);

                            // The two string variables the logging calls receive are declared by
                            // initialising them to "" in LoadBlock setvalues.
                            var logLhs = new LeftHandSide(logName + "_Begin", typeHints: stringTypeHints,
                                parent: emptyParent, role: VariableRole.SystemParameter);
                            var logInit = new ModelCode(logLhs, "\"\"", "", block, section, logLhs.TypedId.Parent);
                            codeContainer.ModelCodeCont["LoadBlock"]["setvalues"].Add(logInit);
                            logLhs = new LeftHandSide(logName + "_End", typeHints: stringTypeHints,
                                parent: emptyParent, role: VariableRole.SystemParameter);
                            logInit = new ModelCode(logLhs, "\"\"", "", block, section, logLhs.TypedId.Parent);
                            codeContainer.ModelCodeCont["LoadBlock"]["setvalues"].Add(logInit);
                        }
                    }
                }
            }

        }

        private void AddCodeBlocks(XmlWriter xml)
        {
            // Function definitions are written as their own Functions block, before the
            // container's blocks.
            xml.WriteStartElement("codeblocks");
            StreamFunctionDefinitions(xml);
            StreamCodeBlocks(xml);
            xml.WriteEndElement();
        }

        private void StreamFunctionDefinitions(XmlWriter xml)
        {
            // Each function becomes a blocksection keyed by its C++ symbol, holding parameter and
            // return nodes and its code in CDATA.
            SumoXmlStream.WriteStartNode(xml, "block", SumoXmlStream.CreateAttribute("name", "Functions"));

            var argMetadataList = new List<KeyValuePair<string, string>>();

            foreach (var meta in SystemSettings.FunctionDefinitions)
            {
                // Returning on cancel leaves the block and the open blocksection to the caller's
                // final WriteEndElement and the writer's disposal.
                if (IsXmlGenerationCanceled) return;

                SumoXmlStream.WriteStartNode(xml, "blocksection", SumoXmlStream.CreateAttribute("id", meta.Value.CPPSymbol));

                argMetadataList.Clear();
                foreach (var arg in meta.Value.Args)
                {
                    ArgInfo argInfoCopy = arg;
                    SumoXmlStream.WriteNode(xml, "parameter",
                        SumoXmlStream.CreateAttribute("name", argInfoCopy.Name),
                        SumoXmlStream.CreateAttribute("valuetype", argInfoCopy.ValueType.ToString()),
                        SumoXmlStream.CreateAttribute("datatype", argInfoCopy.DataType.ToString()));

                }
                SumoXmlStream.WriteNode(xml, "return",
                    SumoXmlStream.CreateAttribute("valuetype", meta.Value.ReturnValueType.ToString()),
                    SumoXmlStream.CreateAttribute("datatype", meta.Value.ReturnDataType.ToString()));

                xml.WriteStartElement("code", "");
                var code = Common.ExtendSecondParameter(meta.Value.GetCPPExpression(), '/', Common.SmallNumReplace, true);
                xml.WriteCData(Environment.NewLine + code);
                xml.WriteEndElement();  // code
                xml.WriteEndElement();  // blocksection
            }

            xml.WriteEndElement(); // block
        }
        /// <summary>
        /// Writes one block element per container block, in the container's key order.
        /// </summary>
        private void StreamCodeBlocks(XmlWriter xml)
        {
            // The flattened algebraic sections must exist before any AlgebraicLoop section is
            // written, because the inlining reads them.
            xmlAlgebraicSections = CreateAlgebraicSections(ModelCodeContainer);
            SetAlgebraicIntegratedSettings(); // change the Algebraic_Integrated controller variables based on the presence of the respective sections
            // Unlike CreateSystemParameters, this does not check SystemSettings.SystemParameters
            // for null. A missing SolverAlg parameter gives an empty solver code string.
            var solverAlgParameter = SystemSettings.SystemParameters.ParameterEntries
                .SelectMany(paramList => paramList)
                .ToList()
                .FirstOrDefault(p => p.Symbol.Equals("SolverAlg"));
            xmlIntegratedSolverCode = solverAlgParameter == null ? "" : solverAlgParameter.Value;
            // Read once per run. An invalid pH attribute throws here, before any code block is
            // written.
            xmlIsPhOn = GetPhCalculationEnabled();

            foreach (var block in ModelCodeContainer.ModelCodeCont.Keys)
            {
                if (IsXmlGenerationCanceled) return;
                SumoXmlStream.WriteStartNode(xml, "block", SumoXmlStream.CreateAttribute("name", block));

                // SteadyState goes through the steady-state solver writer. Nothing inside the
                // block is written when that writer reports no values.
                if (block == "SteadyState")
                {
                    var writer = new SumoXmlStreamSteadyStateSolver(ModelCodeContainer, "", xml);
                    if (writer.HasValues)
                    {
                        SumoXmlStream.WriteStartNode(xml, "blocksection", SumoXmlStream.CreateAttribute("id", "1"));
                        writer.StartXml();

                        var mcSteady = ModelCodeContainer.ModelCodeCont["SteadyState"]["1"];
                        // With more than one entry, the first entry is written before the
                        // ode_Integrated_1 call and the rest after it. For example, [start, a, b]
                        // gives start, call, a, b. With one entry or none, the call comes first.
                        if (mcSteady.Count > 1)
                        {
                            var scCalcStart = mcSteady.First();
                            writer.StreamToXml(scCalcStart.ToString());
                            writer.StreamToXml("ode_Integrated_1(0, val, tmpderivative);\n");

                            foreach (var mc in mcSteady.Skip(1))
                                writer.StreamToXml(mc.ToString());
                        }
                        else
                        {
                            writer.StreamToXml("ode_Integrated_1(0, val, tmpderivative);\n");
                            foreach (var mc in mcSteady)
                                writer.StreamToXml(mc.ToString());
                        }
                        writer.EndXml();

                        xml.WriteEndElement();
                    }

                }
                else
                {
                    foreach (var blockSection in ModelCodeContainer.ModelCodeCont[block].Keys)
                    {
                        StreamBlockSection(xml, block, blockSection);
                    }
                }

                // </block>
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Checks if section should be skipped due to not having algebraic solver settings, or if is a solver settings of a child section. 
        /// This is used becase the parent loop is inlined in this scenario
        /// </summary>
        /// <param name="block"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        private bool SkipAlgebraicLoopSection(string block, string section)
        {
            // Only AlgebraicLoop sections can be skipped. One is skipped when it has no solver
            // settings, null settings, or a parent loop, because a child loop's code is inlined
            // into its parent. When sorting is off, AlgebraicSolverSettings is empty, so every
            // AlgebraicLoop section is skipped.
            return block == "AlgebraicLoop" && ((!AlgebraicSolverSettings.ContainsKey(section) || AlgebraicSolverSettings[section] == null || AlgebraicSolverSettings[section].ParentLoop != null));
        }

        private void StreamBlockSection(XmlWriter xml, string block, string section)
        {
            // A skipped section produces no blocksection element at all.
            if (SkipAlgebraicLoopSection(block, section))
            {
                return;
            }
            
            SumoXmlStream.WriteStartNode(xml, "blocksection", SumoXmlStream.CreateAttribute("id", section));

            StreamSolverSettings(xml, block, section);

            xml.WriteEndElement(); // blocksection
        }
        private void StreamSolverSettings(XmlWriter xml, string block, string section)
        {
            switch (block)
            {
                // The code was already alias-replaced and bracket-converted by
                // CreateAlgebraicSections. It is wrapped in start and end comment lines and
                // written through the solver writer configured for this section.
                case "AlgebraicLoop":
                    var code = new StringBuilder();

                    code.Append("// algebraic loop start");
                    code.Append("\n");
                    code.Append(InlineAlgebraicLoopFunctionCall(xmlAlgebraicSections, section));
                    code.Append("// algebraic loop end");
                    code.Append("\n");

                    var xmlAlgebraicLoopWriter = new SumoXmlStreamAlgebraicSolver(AlgebraicSolverSettings, section, "", xml);
                    xmlAlgebraicLoopWriter.StartXml();
                    xmlAlgebraicLoopWriter.StreamToXml(code.ToString());
                    xmlAlgebraicLoopWriter.EndXml();
                    break;

                case "Integrated":

                    var xmlSolverWriter = new SumoXmlStreamIntegratedSolver(xmlIntegratedSolverCode, "", xml);
                    xmlSolverWriter.StartXml();

                    // Each entry gets reverse aliases applied to its right-hand side and is
                    // converted on its own, with square brackets turned into parentheses.
                    foreach (var code2 in ModelCodeContainer.ModelCodeCont[block][section])
                    {
                        var sb = new StringBuilder();
                        if (code2 is IAlias aliasCode) aliasCode.RhsReplace(ModelCodeContainer.ReverseAliases);
                        code2.ToCPPString(ref sb);
                        xmlSolverWriter.StreamToXml(BracketsToParens(sb).ToString());
                    }
                    xmlSolverWriter.EndXml();
                    break;
                case "Equilibrium":
                    // With pH calculation off, the section's code is not written. The caller has
                    // already opened the blocksection, so it stays empty.
                    if (!xmlIsPhOn)
                    {
                        break;
                    }

                    // With pH on, every Equilibrium section needs a matching solver configuration,
                    // otherwise translation stops with an error naming the block and section.
                    if (!ModelCodeContainer.SolverConfig.ContainsKey("Equilibrium") || !ModelCodeContainer.SolverConfig["Equilibrium"].ContainsKey(section))
                        throw new GUIFriendlyException(
                                "Equilibrium code without solver config!", "@ERROR_SMT_EQUCODEWITHOUTCONFIG", ExceptionSource.ProcessCode)
                        {
                            Data =
                            {
                                {ExDataKey.Block , block},
                                {ExDataKey.Section , section}
                            }
                        };

                    var xmlEquilibriumSolver = new SumoXmlStreamEquSolver(ModelCodeContainer, section, "", xml);
                    xmlEquilibriumSolver.StartXml();

                    foreach (var code2 in ModelCodeContainer.ModelCodeCont[block][section])
                    {
                        var sb = new StringBuilder();
                        if (code2 is IAlias aliasCode) aliasCode.RhsReplace(ModelCodeContainer.ReverseAliases);
                        code2.ToCPPString(ref sb);
                        xmlEquilibriumSolver.StreamToXml(BracketsToParens(sb).ToString());
                    }

                    xmlEquilibriumSolver.EndXml();

                    break;

                default:
                    // Other blocks are written as raw text inside a hand-built CDATA section, so
                    // the C++ code is not escaped by the writer.
                    xml.WriteStartElement("code", "");
                    xml.WriteRaw("<![CDATA[\n");
                    foreach (var code2 in ModelCodeContainer.ModelCodeCont[block][section])
                    {
                        var sb = new StringBuilder();

                        if(code2 is IAlias aliasCode) aliasCode.RhsReplace(ModelCodeContainer.ReverseAliases);
                        code2.ToCPPString(ref sb);
                        xml.WriteRaw(BracketsToParens(sb).ToString());
                    }
                    xml.WriteRaw("]]>");
                    xml.WriteEndElement(); // code
                    break;
            }
        }

        /// <summary>
        /// The order of steps matters. Handling is applied to state variables and the plant-wide
        /// code is merged into the first unit, and only then is the container filled. Ports are
        /// checked after the model's own code but before any process unit fills its code.
        /// </summary>
        private void FillIntegratedModelCode()
        {
            if (IsXmlGenerationCanceled) return;
            ExcelParser.PlantInstance = this;
            var iGasPhaseHandling = Common.GetHandlingFromString(GasPhase);

            ApplyInstanceLevelSVHandlingRec(ProcessUnits, iGasPhaseHandling);

            IncludePlantWideCode();

            ExcelParser.Log("IntegratedModel.FillIntegratedModelCode() started", 1);

            var modelCodeContainer = new ModelCodeContainer(this);
            // Assigned before the fill, so code that reads ModelCodeContainer during filling sees
            // the new container.
            ModelCodeContainer = modelCodeContainer;
            FillIntegratedModelCode(ref modelCodeContainer);

            CheckPortsOfProcessUnits(ProcessUnits);

            foreach (var pu in ProcessUnits)
            {
                pu.FillIntegratedModelCode(ref modelCodeContainer);
            }
            ModelCodeHandler.TranslateToCPP(ref modelCodeContainer, SystemSettings.FunctionDefinitions, SystemSettings);
            ModelCodeHandler.NormalizeCodeEntries(ref modelCodeContainer);
            // Reassigned because the ref calls may replace the container;
            // RemoveIdentityAssignments works on the property.
            ModelCodeContainer = modelCodeContainer;
            RemoveIdentityAssignments();
            // With sorting, the sorter also returns the algebraic loop settings. Without it, an
            // empty dictionary is used, so no AlgebraicLoop section is streamed.
            AlgebraicSolverSettings = SystemSettings.Sort
                ? new ModelCodeSorter.Sorter().ModelCodeSort(modelCodeContainer, SystemSettings)
                : new Dictionary<string, LoopSection>();

            FillMissingConnectionUnits(modelCodeContainer);


            ModelCodeContainer = modelCodeContainer;

            ExcelParser.Log("IntegratedModel.FillIntegratedModelCode() ended", 1);
        }

        /// <summary>
        /// Walks the whole process-unit tree. An input port with no connection name stops
        /// translation, while an unnamed output port is named from the unit's C++ name and its
        /// internal name; for example, "P1" and "out" give "P1out".
        /// </summary>
        private void CheckPortsOfProcessUnits(IEnumerable<ProcessUnit> source)
        {
            foreach (var pu in source)
            {
                foreach (var port in pu.Ports)
                {
                    if (port.Direction == ConnectionDirection.Input && string.IsNullOrEmpty(port.RenamedTo))
                    {
                        throw new GUIFriendlyException(
                        "Unconnected input port", "@ERROR_SMT_UNCONNECTEDINPUTPORT", ExceptionSource.ProcessCode)
                        {
                            Data =
                        {
                            {ExDataKey.ProcessUnit, pu.Name},
                            {ExDataKey.Code, port.InternalName}
                        }
                        };
                    }
                    if (port.Direction == ConnectionDirection.Output && string.IsNullOrEmpty(port.RenamedTo))
                    {
                        port.SetRenamedTo(pu.CPPName + port.InternalName);
                    }
                }
                CheckPortsOfProcessUnits(pu.ProcessUnits);
            }
        }

        /// <summary>
        /// Per unit, gas-phase handling is applied before the per-model substitutions, so a
        /// substitution for the same state variable overrides the gas-phase value. Both happen
        /// before the model takes over the unit's handling and before the children are processed.
        /// </summary>
        private void ApplyInstanceLevelSVHandlingRec(IEnumerable<ProcessUnit> pUnits, Handling instanceGasPhaseHandling)
        {
            foreach (var pu in pUnits)
            {
                ApplyInstanceGasPhaseHandling(pu, instanceGasPhaseHandling);
                ApplyInstanceSVHandling(pu);

                // Kind of a workaround: ProcessUnit does not know if it is an N-level PU or N+1-level PU.
                //                       Therefore UnitOperation needs to propagate the knowledge about its PU-level.
                if (pu.Model != null)
                {
                    pu.Model.OverrideSVHandlingFrom(pu);
                }
                ApplyInstanceLevelSVHandlingRec(pu.ProcessUnits, instanceGasPhaseHandling);
            }
        }

        private void ApplyInstanceGasPhaseHandling(ProcessUnit pUnit, Handling instanceGasPhaseHandling)
        {
            // A gas phase handling of Default (also for an empty value) leaves each state variable's own handling unchanged.
            if (pUnit.Model == null || instanceGasPhaseHandling == Handling.Default) return;

            // Only gas-phase state variables are changed.
            foreach (var sv in pUnit.Model.StateVariables.Where(sv => sv.Phase == Phase.G))
            {
                sv.SetProperty("Handling", instanceGasPhaseHandling.ToString());
            }
        }

        private void FillMissingConnectionUnits(ModelCodeContainer codeContainer)
        {
        }

        /// <summary>
        /// Remove assignments that are made to itself (i.e.: a = a;), except for the case when rhs is a
        /// specific CppCode code.
        /// </summary>
        private void RemoveIdentityAssignments()
        {
            // ToList is needed before ForEach, because removing entries from the section lists
            // while they are being enumerated would throw.
            ModelCodeContainer.ModelCodeCont
            .SelectMany(block => block.Value)
            .SelectMany(section => section.Value)
            .Where(modelCode => !(modelCode is CppCode) && modelCode.GetLHSIdentifiers().Count == 1 &&
            modelCode.GetLHSIdentifiers().Count == modelCode.GetRHSIdentifiers().Count && modelCode.GetLHSIdentifiers().First().Symbol == modelCode.GetRHSIdentifiers().First().Symbol &&
            IsSelfAssignmentText(modelCode))
            .Select(modelCode => modelCode)
             .ToList()
             .ForEach(modelCode => ModelCodeContainer.ModelCodeCont[modelCode.CodeLocation.Block][modelCode.CodeLocation.Section].Remove(modelCode));
        }

        /// <summary>
        /// Anything that is not a ModelCode is never treated as a self-assignment. Whitespace is
        /// removed from the right-hand side and a null one counts as "".
        /// </summary>
        private static bool IsSelfAssignmentText(ISortableModelCode modelCode)
        {
            // Compares the two sides without ToCPPString, which marks a surrounded code's loop as
            // written.
            return modelCode is ModelCode mc && Regex.Replace(mc.RightHandSide.CPPRightHandSide ?? "", @"\s+", "") == mc.CPPLeftHandSide;
        }

        /// <summary>
        /// Does nothing when no plant-wide code file is configured or when there are no process
        /// units. A configured but missing file throws before the try block, so that error is not
        /// rewrapped.
        /// </summary>
        private void IncludePlantWideCode()
        {
            var instanceCodeFileName = FolderConfiguration.PlantWideCodeFilePath;
            if (string.IsNullOrEmpty(instanceCodeFileName)) return;
            if (!File.Exists(instanceCodeFileName)) throw new Exception("Can't find the plant wide code file: " + instanceCodeFileName);
            // No parallel units?
            if (!ProcessUnits.Any()) return;

            try
            {
                var plantWideCode = ExcelParser.GetCodeFromFile(instanceCodeFileName);
                var firstProcessUnit = ProcessUnits.First();

                // The file's code becomes the base. The first unit's assignment blocks are
                // appended to it as clones and its if blocks as the same objects, and the result
                // replaces that unit's code.
                foreach (var assignmentBlock in firstProcessUnit.ProcessUnitCode.AssignmentBlocks)
                {
                    plantWideCode.AssignmentBlocks.Add(assignmentBlock.Clone());
                }

                foreach (var ifBlockap in firstProcessUnit.ProcessUnitCode.IfBlocks)
                {
                    plantWideCode.IfBlocks.Add(ifBlockap);
                }

                firstProcessUnit.ProcessUnitCode = plantWideCode;
                // Parameters read from the same file are appended to the first unit's parameters,
                // so only that unit receives them.
                firstProcessUnit.Parameters.ParameterEntries.AddRange(ExcelParser.GetParametersFromFile(instanceCodeFileName).ParameterEntries);
            }
            catch (Exception e)
            {
                // Any failure while merging is rethrown as a new exception carrying only the
                // original message.
                throw new Exception(
                    $"Can't create code entries from the plant class file {instanceCodeFileName} sheet {"Code"}. Detailed exception is: {e.Message}");
            }
        }

        private void ApplyConnections()
        {
            // Every unit maps its external connections before any unit applies internal ones.
            foreach (var pu in ProcessUnits)
            {
                pu.MapExternalConnections();
            }
            foreach (var pu in ProcessUnits)
            {
                pu.ApplyInternalConnections();
            }
        }

        // ------------------------
        // --- Common interface ---
        // ------------------------

        #region Common interface

        public INamespaceProvider Parent { get { return this; } set { } }

        /// <summary>
        /// Returned with dots; callers turn it into "Sumo__" by replacing dots with underscores,
        /// and into "Sumo" when they also trim trailing underscores.
        /// </summary>
        public string GetNamespace()
        {
            return "Sumo..";
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return this;
        }

        /// <summary>
        /// The plant model is the top of the hierarchy, so it has no containing process unit.
        /// </summary>
        public ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }

        /// <summary>
        /// Adds instance code first, then system settings, then parameters, to the given container.
        /// </summary>
        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            InstanceCode.FillIntegratedModelCode(ref codeContainer);
            SystemSettings.FillIntegratedModelCode(ref codeContainer);
            Parameters.FillIntegratedModelCode(ref codeContainer);
        }

        #endregion


        /// <summary>
        /// Accepts an optional minus, digits, an optional point with more digits, and an optional
        /// exponent with a lowercase e. For example, "-1.5e+3" and "2." match, while ".5" and "1E5"
        /// do not.
        /// </summary>
        private static Regex regexRealNum = new Regex(@"^-?\d+\.?\d*((e[+-]?)?\d+)?$", RegexOptions.Compiled);

    }
}
