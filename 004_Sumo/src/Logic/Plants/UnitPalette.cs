/*
 * Builds one shared palette of process-unit definitions from a list of library directories.
 * LoadPalette walks four fixed category folders in each directory and registers every unit
 * workbook as a lightweight proxy through LoadProxyUnit. It also groups units into
 * MultiProcessUnit entries via CreateMultiPU and records port images and pipe styles found in
 * "ports" folders. A second pass fully parses each proxy through EnsureLoad, LoadUnit and
 * HandleXlsxSource, then keeps only the groups whose SetupMultiPU succeeds. ProxyForFile holds the
 * state of each unit: a path means not yet parsed, "" means loaded, and "_FAILED_" means parsing
 * failed, so EnsureLoad parses each proxy at most once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.DataManipulation.BinaryLogic;
using Utl;
using Sumo.Logic.Projects;
using Sumo.Support.Initialization;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Only one instance exists: the private constructor runs once for the static field, and
    /// Instance() returns that object.
    /// </summary>
    internal class UnitPalette
    {
        public const string ExternalPortsCategory = "EXTERNALPORTS";
        public const string ControllersCategory = "Controllers";
        public const string CalculationsCategory = "Statistics";

        /// <summary>
        /// Keyed by CompName, the workbook file name without its extension; LoadProxyUnit refuses a
        /// second unit with a name already present.
        /// </summary>
        public CaselessDictionary<ProcUnit> Units { get { return _units; } }
        /// <summary>
        /// At the end of LoadPalette this dictionary is replaced by one that holds only the groups
        /// whose SetupMultiPU returned true.
        /// </summary>
        public CaselessDictionary<MultiProcessUnit> MultiPUs { get { return _multipus; } }
        /// <summary>
        /// The condition factories below read this property when they are invoked, not when the
        /// constructor runs, so a value set after the singleton exists still reaches every
        /// condition parsed later.
        /// </summary>
        public BasicEnvironment Environment { get; set; }

        CaselessDictionary<ProcUnit> _units = new CaselessDictionary<ProcUnit>();
        CaselessDictionary<MultiProcessUnit> _multipus = new CaselessDictionary<MultiProcessUnit>();
        CaselessDictionary<System.Drawing.Image> _loadedImages = new CaselessDictionary<System.Drawing.Image>();
        /// <summary>
        /// Maps each image-condition pattern to a factory that builds the logic object from the
        /// regex match; ParseImageCondition uses the first pattern that succeeds in enumeration
        /// order.
        /// </summary>
        Dictionary<Regex, Func<Match, ILogicMethod>> _conditionTypes = new Dictionary<Regex, Func<Match, ILogicMethod>>();
        static UnitPalette _instance = new UnitPalette();

        private UnitPalette()
        {
            // Each factory captures this instance, so Environment is read at parse time; the two
            // state conditions differ only in the boolean they pass.
            _conditionTypes[Constants.ImageConditions.Simulating] = m => new PUImageEntryConditionLoadedState(Environment, true);
            _conditionTypes[Constants.ImageConditions.Modelling] = m => new PUImageEntryConditionLoadedState(Environment, false);
            // For these three conditions, capture group 1 supplies the single argument the
            // condition needs.
            _conditionTypes[Constants.ImageConditions.RunningInMode] = m => new PUImageEntryConditionRunningMode(Environment, m.Groups[1].Value);
            _conditionTypes[Constants.ImageConditions.ParameterCheck] = m => new PUImageEntryConditionParameterCheck(Environment, m.Groups[1].Value);
            _conditionTypes[Constants.ImageConditions.VariableCheck] = m => new PUImageEntryConditionVariableCheck(Environment, m.Groups[1].Value);
            // Value checks need three groups: group 1 is the left operand and group 3 the right
            // operand, both trimmed, and group 2 is turned into an operator by
            // BinaryOperatorExpander.
            _conditionTypes[Constants.ImageConditions.ValueCheck] = m => new PUImageEntryCondition(Environment, m.Groups[1].Value.Trim(), BinaryOperatorExpander.FromString(m.Groups[2].Value), m.Groups[3].Value.Trim());
        }

        #region Loading
        /// <summary>
        /// Returns the group already registered under compname if there is one; otherwise it tries
        /// the paths from last to first and registers the first one that yields a group. A path
        /// ending in .xlsx or .epc becomes a placeholder that holds only its name and directory and
        /// loads nothing. LoadProxyUnit relies on this for single-file units. Any other path is
        /// loaded with LoadMultiProcessUnit from path plus mainDir. If no path yields a group, the
        /// result is null.
        /// </summary>
        MultiProcessUnit CreateMultiPU(List<string> paths, string mainDir, string category, string compname, ProcUnitType put)
        {
            MultiProcessUnit res = null;
            if (!MultiPUs.ContainsKey(compname))
            {
                for (int i = paths.Count - 1; i >= 0; i--) // backwards so if there are multiple MultiPUs, the new source always overrules the old one
                {
                    string directory = Path.Combine(paths[i], mainDir);
                    string lowerpath = paths[i].ToLowerInvariant();
                    // A fresh object is made on every pass, so a failed LoadMultiProcessUnit
                    // leaves nothing behind for the next path.
                    res = new MultiProcessUnit();
                    res.ProcUnitType = put;

                    if (lowerpath.EndsWith(".xlsx") || lowerpath.EndsWith(".epc")) //Handle prototype Multi PU stuff
                    {
                        res.CompName = compname;
                        res.Directory = directory;
                        MultiPUs[compname] = res;
                        return res;
                    }
                    else if (res.LoadMultiProcessUnit(directory, category, compname))
                    {
                        MultiPUs[compname] = res;
                        return res;
                    }
                }
                return null;
            }
            else return MultiPUs[compname];
        }

        /// <summary>
        /// An empty or whitespace rule gives LogicTrue, so the image applies in every state.
        /// Otherwise every '&amp;'-separated part must match one of the registered patterns, and
        /// the results are ANDed. For example, "A &amp; B" yields the trimmed parts "A" and "B",
        /// and both become arguments of one LogicAnd.
        /// </summary>
        ILogicMethod ParseImageCondition(string rule)
        {
            if (string.IsNullOrWhiteSpace(rule)) return new LogicTrue();

            var condition = new LogicAnd();
            // Splitting only on '&' means "A&&B" produces an empty part, which must also match a
            // pattern or the method throws.
            foreach (string s in rule.Split("&".ToCharArray()))
            {
                string conditionblah = s.Trim();
                bool found = false;
                foreach (var kvp in _conditionTypes)
                {
                    var match = kvp.Key.Match(conditionblah);
                    if (match != null && match.Success)
                    {
                        condition.Arguments.Add(kvp.Value(match));
                        found = true;
                        break;
                    }
                }

                // The exception escapes to HandleXlsxSource's general catch, so one unreadable
                // rule makes the whole unit fail to load.
                if (!found) throw new Exception("Unknown condition: " + conditionblah); ;
            }
            return condition;
        }

        public static UnitPalette Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Gets called by ResourceLibrary to allow us to parallelize this large chunk of work
        /// </summary>
        public void LoadPalette(List<string> directories, Action<double> progress)
        {
            // These are the only category folders searched in each library directory, each paired
            // with the unit type its contents receive.
            var topdirs = new[]
            {
                new KeyValuePair<string, ProcUnitType>("Process units", ProcUnitType.Regular),
                new KeyValuePair<string, ProcUnitType>("Hidden units", ProcUnitType.Hidden),
                new KeyValuePair<string, ProcUnitType>("Energy units", ProcUnitType.Energy),
                new KeyValuePair<string, ProcUnitType>("Plantwide units", ProcUnitType.Plantwide),
            };

            // Only Units is cleared. MultiPUs keeps entries from an earlier call, and
            // CreateMultiPU returns those instead of loading them again.
            Units.Clear();
            // Directories are visited in list order, so with two units of the same name the first
            // one registered stays and the later one is reported as a duplicate. Groups work the
            // other way round: CreateMultiPU scans its paths from last to first.
            foreach (string dir in directories)
                {
                    foreach (KeyValuePair<string, ProcUnitType> s in topdirs)
                    {
                        string mainroot = Path.Combine(dir, s.Key);

                        // A missing category folder is skipped silently; only exceptions raised
                        // while reading an existing one are reported.
                        if (Directory.Exists(mainroot))
                        {
                            try
                            {
                                //First load everything that is not a MultiPU.
                                DirectoryInfo dirinfo = new DirectoryInfo(mainroot);

                                // Workbooks directly under the category folder get an empty
                                // category and no parent, so each becomes its own single-unit
                                // group. Only *.xlsx files are picked up at this level.
                                foreach (FileInfo f in dirinfo.GetFiles("*.xlsx"))
                                {
                                    if (SumoFileHandler.IgnoreFile(f)) continue;
                                    LoadProxyUnit(f.FullName, s.Key, "", null, s.Value);
                                }

                                // diroffset lets Substring(diroffset + 1) turn a subfolder's full
                                // path into a path relative to the category folder. For example, a
                                // root of "D:\Lib\Process units" has length 20, so "D:\Lib\Process
                                // units\Mixers" becomes "Mixers".
                                int diroffset = dirinfo.FullName.Length;
                                //Now play hota with the MultiPUs and remaining.
                                foreach (DirectoryInfo dirinfo2 in dirinfo.GetDirectories())
                                {
                                    // Every subfolder of a category subfolder is treated as a
                                    // candidate group named after that subfolder, except "ports",
                                    // which is checked case-insensitively.
                                    foreach (DirectoryInfo subdirinfo in dirinfo2.EnumerateDirectories())
                                    {
                                        // We allow for picture subfolders in the library. Those are not units, so ignore them.
                                        // For the port images to load correctly, the Ports folder should be located on the unit library layer
                                        if (subdirinfo.Name.ToLowerInvariant() == "ports")
                                        {
                                            foreach (FileInfo file in subdirinfo.GetFiles())
                                            {
                                                // Images and styles are keyed by file name without
                                                // extension, so a later file with the same name
                                                // replaces an earlier one. The extension checks are
                                                // case-sensitive.
                                                if (file.Extension == ".emf" || file.Extension == ".png" /* LEGACY SUPPORT*/) ImageCache.PortImages[Path.GetFileNameWithoutExtension(file.Name)] = SumoFileHandler.ImageFromFile(file.FullName);
                                                else if (file.Extension == ".ini") FilePipeStyle.RegisteredStyles[Path.GetFileNameWithoutExtension(file.Name)] = new FilePipeStyle(Path.GetFileNameWithoutExtension(file.Name), file.FullName);
                                            }
                                            continue; // we don't need to waste even more time
                                        }

                                        // All library directories are passed in, so the group can
                                        // be loaded from whichever directory contains it. The
                                        // subfolder's parent name becomes the group's category.
                                        MultiProcessUnit mpu = CreateMultiPU(directories, s.Key, dirinfo2.Name, subdirinfo.Name, s.Value);
                                        if (mpu != null)
                                        {
                                            // Group files are loaded only when the group itself
                                            // could be created; otherwise the whole subfolder is
                                            // skipped.
                                            foreach (FileInfo f in subdirinfo.GetFiles())
                                            {
                                                if (f.Extension == ".xlsx" || f.Extension == ".xlsm" || f.Extension == ".epc")
                                                {
                                                    string filename = Path.GetFileNameWithoutExtension(f.Name).ToLowerInvariant();
                                                    // The "multipu" file and "<folder> group info" file,
                                                    // compared in lower case, are never loaded as units.
                                                    if (filename == "multipu" || filename == subdirinfo.Name.ToLowerInvariant() + " group info") continue;
                                                    if (SumoFileHandler.IgnoreFile(f)) continue;
                                                    // Passing the group as parent makes LoadProxyUnit
                                                    // skip creating a single-unit group and call
                                                    // SetCommon on the new unit instead.
                                                    LoadProxyUnit(f.FullName, s.Key, dirinfo2.FullName.Substring(diroffset + 1), mpu, s.Value);
                                                }
                                            }
                                        }
                                    }
                                    // Workbooks lying directly in a category subfolder are
                                    // standalone units whose category is the relative path worked
                                    // out above.
                                    foreach (FileInfo f in dirinfo2.GetFiles())
                                    {
                                        if (SumoFileHandler.IgnoreFile(f)) continue;
                                        if (f.Extension == ".xlsx" || f.Extension == ".epc") LoadProxyUnit(f.FullName, s.Key, dirinfo2.FullName.Substring(diroffset + 1), null, s.Value);
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // An exception stops the rest of this category folder only; the
                                // remaining folders and directories are still processed.
                                SumoLogger.LogException(ex);
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION", ex.Message), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION_SUGGESTION"), BasicErrorTypes.Error));
                            }
                        }
                    }
                }
            // Progress is reported as one fraction across both passes. For example, 30 units and
            // 10 groups give 40 steps, so the 30th unit reports 0.75. With nothing loaded, neither
            // loop runs and no division happens.
            int alltime = Units.Count + MultiPUs.Count;
            double pos = 0;
            foreach (ProcUnit u in Units.Values)
            {
                // The result is ignored: a unit that fails stays in Units, with ProxyForFile set
                // to "_FAILED_".
                EnsureLoad(u);
                pos++;
                progress((pos / (alltime)));
            }

            // Collecting survivors into a new dictionary avoids changing MultiPUs while it is
            // being enumerated.
            var _multiPUs = new CaselessDictionary<MultiProcessUnit>();
            foreach (KeyValuePair<string, MultiProcessUnit> s in MultiPUs)
            {
                if (s.Value.SetupMultiPU()) _multiPUs[s.Key] = s.Value;
                pos++;
                progress((pos / (alltime)));
            }
            _multipus = _multiPUs;
        }

        /// <summary>
        /// Looks up the hidden group "pipe" + phase and falls back to the "pipefake" group when no
        /// group exists for that phase.
        /// </summary>
        public ProcUnit GetPipeUnit(string phase)
        {
            string key = "pipe" + phase;
            if (_multipus.ContainsKey(key)) return _multipus[key].DefaultPrototype;
            return _multipus["pipefake"].DefaultPrototype;
        }
        public bool IsPipeUnit(ProcUnit pu)
        {
            // Needs pu.Shared.MultiPU to be set. The name test lowercases CompName first, so
            // "PipeGas" and "pipegas" both qualify.
            return pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Hidden && pu.Shared.MultiPU.CompName.ToLowerInvariant().StartsWith("pipe");
        }

        #region load individual thingies
        /// <summary>
        /// Checks whether or not the given PU has been loaded, and if not loads it now.
        /// </summary>
        /// <param name="pu"></param>
        /// <returns>true if loaded correctly, false otherwise.</returns>
        public bool EnsureLoad(ProcUnit pu)
        {
            // An empty ProxyForFile means the unit is already parsed, and "_FAILED_" means an
            // earlier parse failed; only a real path triggers loading.
            if (string.IsNullOrEmpty(pu.Shared.ProxyForFile)) return true;
            if (pu.Shared.ProxyForFile == "_FAILED_") return false;
            return LoadUnit(pu, pu.Shared.ProxyForFile, pu.Shared.Category);
        }

        public ProcUnit LoadProxyUnit(string path, string mainDir, string category, MultiProcessUnit parent, ProcUnitType put)
        {
            // Creates an unparsed placeholder: only names and paths are filled in, and the
            // workbook is read later by EnsureLoad.
            ProcUnit res = new ProcUnit();
            res.Shared.ProxyForFile = path;
            res.Shared.Category = category;
            // Both slash styles are normalised before taking the last segment. CompName is
            // everything before the last dot, so "lib/Process units/Mixer.v2.xlsx" gives
            // "Mixer.v2".
            string[] split = path.Replace("\\", "/").Split('/');
            int dotpos = split[split.Length - 1].LastIndexOf('.');
            res.Shared.CompName = split[split.Length - 1].Substring(0, dotpos);
            res.Shared.ExcelFile = path;
            if (parent == null)
            {
                List<string> paths = new List<string>();
                paths.Add(res.Shared.ExcelFile);
                // The single file path makes CreateMultiPU build a placeholder group. The leading
                // space in its key keeps it apart from a folder group that has the unit's plain
                // name.
                MultiProcessUnit mpu = CreateMultiPU(paths, mainDir, category, " " + res.Shared.CompName, put);
                if (mpu != null)
                {
                    mpu.Category = category;
                    mpu.DefaultPrototype = res;
                    mpu.DefaultUnit = res.Shared.CompName;
                    res.Shared.MultiPU = mpu;
                    mpu.ProcessUnits.Add(res);
                }
            }
            // On a duplicate name the new unit is not registered and null is returned; the message
            // names both workbook files.
            if (_units.ContainsKey(res.Shared.CompName))
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNITDUPLICATE", res.Shared.CompName, _units[res.Shared.CompName].Shared.ExcelFile, res.Shared.ExcelFile), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNITDUPLICATE_SUGGESTION"), BasicErrorTypes.Error));
                return null;
            }
            else
            {
                _units.Add(res.Shared.CompName, res);
            }
            // SetCommon runs only after the unit is registered, and only for units that belong to
            // a folder group.
            if (parent != null) parent.SetCommon(res);
            return res;
        }

        /// <summary>
        /// Parses the tagged "Unit" tables of a workbook into the unit. It returns false on the
        /// first hard error, on any exception, or when an attribute group has no default; warnings
        /// are broadcast and loading goes on. A workbook without any "Unit" table also fails.
        /// </summary>
        bool HandleXlsxSource(ProcUnit pu, string path, string category)
        {
            string[] split = path.Replace("\\", "/").Split('/');
            int dotpos = split[split.Length - 1].LastIndexOf('.');
            pu.Shared.CompName = split[split.Length - 1].Substring(0, dotpos);
            string directory = Path.GetDirectoryName(path);

            pu.Shared.Category = category;
            pu.Shared.ExcelFile = path;

            try
            {
                // The MD5 is taken from the file on disk before parsing, so it reflects the bytes
                // that were read.
                pu.Shared.MD5Check = DConv.MD5ofFile(path);

                var workbook = GlobalSumo.Settings.ProcessCode.GetSourceCode(path);
                var pctCodeTables = workbook.GetTaggedCode("Unit");
                if (pctCodeTables.Count == 0) return false;

                foreach (var pctCodeTable in pctCodeTables)
                {
                    string type = pctCodeTable.GetProperty("$type");
                    // Tables without a $type are skipped; an unrecognised $type fails the whole
                    // unit in the default case below.
                    if (type == null) continue;
                    switch (type)
                    {
                        case "Port":
                            {
                                string direction = pctCodeTable.GetProperty("Direction");
                                ConIO dir = ConIO.Inp;
                                // Only the exact strings "in" and "out" are accepted; anything
                                // else, including a missing value, fails the unit.
                                switch (direction)
                                    {
                                        case "in": dir = ConIO.Inp; break;
                                        case "out": dir = ConIO.Outp; break;
                                        default: TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_CONNECTOR_DIRECTION", pu.Shared.CompName, direction), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_CONNECTOR_DIRECTION_SUGGESTION"), BasicErrorTypes.Error)); return false;
                                    }
                                // Position is read as "x;y". For example, "10;80" places the port
                                // at (10, 80), and 50 is passed as the fallback to each
                                // conversion.
                                string[] strgshit = pctCodeTable.GetProperty("Position").Split(';');
                                PointF posn = new PointF((float)SumoConverter.ToDouble(strgshit[0], 50), (float)SumoConverter.ToDouble(strgshit[1], 50));
                                Connector conn = new Connector(pu, pctCodeTable.GetProperty("Symbol"), pctCodeTable.GetProperty("Phase"), dir
                                    , posn
                                    , DConv.ToSafeString(pctCodeTable.GetProperty("Image"), "")
                                    , SumoConverter.ToInt(DConv.ToSafeString(pctCodeTable.GetProperty("Size"), "0")));
                                pu.Connectors.Add(conn);
                                string rule = DConv.ToSafeString(pctCodeTable.GetProperty("Rule"), "");
                                // Rule flags are substring tests, so any rule text that contains
                                // "Energy" sets the energy mode.
                                if (rule.Contains("DisplayPort")) pu.DisplayPort = conn;
                                // The first port always becomes the Sankey port. A later port
                                // replaces it only if its rule names SankeyPort, and when several
                                // do, the last one wins.
                                if (rule.Contains("SankeyPort") || pu.SankeyPort == null) pu.SankeyPort = conn;
                                if (rule.Contains("Energy")) conn.Rule_EnergyMode = true;


                                break;
                            }
                        case "Attribute":
                            {
                                // Default goes through Convert.ToBoolean, so text that is not a
                                // boolean throws and the general catch fails the unit.
                                Attribute<bool> attribute = new Attribute<bool>();
                                attribute.Value = Convert.ToBoolean(pctCodeTable.GetProperty("Default"));

                                string rule = DConv.ToSafeString(pctCodeTable.GetProperty("Rule"), "");
                                // Unlike model-scope handling attributes, "Hidden" also makes a
                                // boolean attribute constant.
                                attribute.Rule_Constant = rule.Contains("Constant") || rule.Contains("Fixed") || rule.Contains("Hidden");
                                attribute.Rule_IfExists = rule.Contains("IfExists");
                                attribute.Rule_Required = rule.Contains("Required");
                                attribute.Symbol = pctCodeTable.GetProperty("Symbol");
                                attribute.Name = pctCodeTable.GetProperty("Name");
                                attribute.Rule_Inherit = rule.Contains("Inherit");
                                // Attributes are keyed by Symbol, so a later table with the same
                                // symbol replaces the earlier one.
                                pu.Attributes.PULevelAttributes[attribute.Symbol] = attribute;
                                break;
                            }
                        case "AttributeGroup":
                            {
                                string gname = pctCodeTable.GetProperty("$name");
                                AttributeGroup group;
                                // Entries with the same $name join one group. Only the first table
                                // seen for a group sets its GUI or energy rule from $info.
                                if (pu.Attributes.AttributeGroups.ContainsKey(gname))
                                {
                                    group = pu.Attributes.AttributeGroups[gname];
                                }
                                else
                                {
                                    group = new AttributeGroup(gname);
                                    switch (pctCodeTable.GetProperty("$info"))
                                    {
                                        case "GUI(Group)": group.Rule_GUIGroup = true; break;
                                        case "Energy": group.Rule_Energy = true; break;
                                        case null: break;
                                        default: TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_UNKNOWN_ATTRIBUTEGROUP_RULE", pu.Shared.CompName, pctCodeTable.GetProperty("$info")), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_UNKNOWN_ATTRIBUTEGROUP_RULE_SUGGESTION"), BasicErrorTypes.Warning)); break;
                                    }
                                    pu.Attributes.AttributeGroups.Add(gname, group);
                                }
                                AttributeGroupEntry entry = new AttributeGroupEntry(
                                        pctCodeTable.GetProperty("Symbol"),
                                        DConv.ToSafeString(pctCodeTable.GetProperty("Name"), ""),
                                        DConv.ToSafeString(pctCodeTable.GetProperty("Rule"), "")
                                    );
                                // When several entries are flagged Default, the last one becomes
                                // Selected. A group with none fails the unit after all tables are
                                // read.
                                if (SumoConverter.ToBool(pctCodeTable.GetProperty("Default"))) group.Selected = entry;
                                group.Values[entry.Symbol] = entry;
                                pu.AutoChosenPU = true;
                                break;
                            }
                        case "Handling":
                            {
                                // Only the "Scope(MODEL)" scope is accepted; any other $info fails
                                // the unit.
                                switch (DConv.ToSafeString(pctCodeTable.GetProperty("$info"), ""))
                                {
                                    case "Scope(MODEL)":
                                        Attribute<string> attribute = new Attribute<string>();
                                        attribute.Value = pctCodeTable.GetProperty("Default");

                                        string rule = DConv.ToSafeString(pctCodeTable.GetProperty("Rule"), "");
                                        attribute.Rule_Constant = rule.Contains("Constant") || rule.Contains("Fixed");
                                        attribute.Rule_IfExists = rule.Contains("IfExists");
                                        attribute.Rule_Required = rule.Contains("Required");
                                        attribute.Symbol = pctCodeTable.GetProperty("Symbol");
                                        attribute.Name = pctCodeTable.GetProperty("Name");
                                        pu.Attributes.CustomSVHandling[attribute.Symbol] = attribute;
                                        break;
                                    default: TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_HANDLING_SCOPE", pu.Shared.CompName, pctCodeTable.GetProperty("$info")), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_HANDLING_SCOPE_SUGGESTION"), BasicErrorTypes.Error)); return false;
                                }
                                break;
                            }
                        case "Model":
                            {
                                // Every Model table must use the symbol MODEL; any other symbol
                                // fails the unit.
                                if (pctCodeTable.GetProperty("Symbol") != "MODEL")
                                {
                                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_MODEL_EXACTLYONE", pu.Shared.CompName), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_MODEL_EXACTLYONE_SUGGESTION"), BasicErrorTypes.Error));
                                    return false;
                                }
                                string valids = DConv.SafeTrim(pctCodeTable.GetProperty("Valid"));
                                if (!string.IsNullOrEmpty(valids))
                                {
                                    // Entries are ';'-separated and trimmed, so "A; B" adds "A"
                                    // and "B". Several Model tables add to the same lists.
                                    string[] validarray = valids.Split(';');
                                    for (int i = 0; i < validarray.Length; i++)
                                    {
                                        string valid = validarray[i];
                                        pu.Shared.ValidModels.Add(valid.Trim());
                                    }
                                }
                                valids = DConv.SafeTrim(pctCodeTable.GetProperty("Invalid"));
                                if (!string.IsNullOrEmpty(valids))
                                {
                                    string[] validarray = valids.Split(';');
                                    for (int i = 0; i < validarray.Length; i++)
                                    {
                                        string valid = validarray[i];
                                        pu.Shared.InvalidModels.Add(valid.Trim());
                                    }
                                }
                                // The product is non-zero only when both lists have entries. That
                                // case is reported with the error category, but loading continues.
                                if (pu.Shared.ValidModels.Count * pu.Shared.InvalidModels.Count != 0) TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MODEL_VALIDINVALID", pu.Shared.CompName), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MODEL_VALIDINVALID_SUGGESTION"), BasicErrorTypes.Error));
                                break;
                            }
                        case "Appearance":
                            {
                                string rule = DConv.ToSafeString(pctCodeTable.GetProperty("Rule"), "");
                                string symbol = DConv.ToSafeString(pctCodeTable.GetProperty("Symbol"), "");
                                if (symbol == "CustomSize")
                                {
                                    // The size value is split on both ';' and 'x', so "120x80"
                                    // sets width 120 and height 80.
                                    string[] splitv = pctCodeTable.GetProperty("Value").Split(";x".ToCharArray());
                                    pu.Width = SumoConverter.ToInt(splitv[0]);
                                    pu.Height = SumoConverter.ToInt(splitv[1]);
                                }
                                else if (symbol == "SankeyRole")
                                {
                                    // Any value other than "hidden", compared case-insensitively,
                                    // includes the unit in the Sankey view; an empty value also
                                    // counts as included.
                                    pu.Rule_SankeyRole = DConv.ToSafeString(pctCodeTable.GetProperty("Value"), "").ToLowerInvariant() != "hidden";
                                }
                                else
                                {
                                    // Image paths are relative to the workbook's folder. The rule
                                    // decides when the image is used, and a bad rule throws into
                                    // the general catch.
                                    string imagepath = Path.Combine(directory, DConv.SafeTrim(pctCodeTable.GetProperty("Value")));
                                    ILogicMethod condition = ParseImageCondition(rule);
                                    string name = DConv.ToSafeString(pctCodeTable.GetProperty("Name"), "");
                                    PUImageEntry entry = new PUImageEntry(symbol, name, imagepath, condition);
                                    pu.Shared.Images.Add(entry);
                                    if (entry.Image != null)
                                    {
                                        // The unit's size is one fifth of the image in each
                                        // direction, so a 500x300 image gives 100x60. A later
                                        // image or CustomSize table overrides an earlier one, so
                                        // table order matters.
                                        pu.Width = entry.Image.Width * 0.2f;
                                        pu.Height = entry.Image.Height * 0.2f;
                                    }
                                    else TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MISSING_IMAGE", pu.Shared.CompName, imagepath), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_MISSING_IMAGE_SUGGESTION"), BasicErrorTypes.Warning));
                                }
                                break;
                            }
                        case "Tool":
                            {
                                PUTool tool = new PUTool(pctCodeTable.GetProperty("Symbol"), pctCodeTable.GetProperty("Name"), pctCodeTable.GetProperty("Value"), pctCodeTable.GetProperty("Rule"));
                                // A tool whose Init fails is skipped: this continue moves to the
                                // next table without adding the tool.
                                if (!tool.Init(GlobalSumo.Settings.ProgramSettings.ProcessCodes)) continue;
                                pu.Shared.Tools.Add(tool);
                                break;
                            }
                        default: TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNKNOWN_TABLE", pu.Shared.CompName, type), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_UNKNOWN_TABLE_SUGGESTION"), BasicErrorTypes.Error)); return false;
                    }
                }
                // Clearing the proxy path marks the unit as loaded. The checks below can still
                // return false, and LoadUnit then sets "_FAILED_".
                pu.Shared.ProxyForFile = "";
                // The connector radius grows with the unit's area: a 100x60 unit gives sqrt(6000)
                // / 7, about 11.07.
                pu.Shared.ConnectorRadius = (float)(Math.Sqrt(pu.Width * pu.Height) / 7);
                pu.Parameters = new ParameterCollection(pu, pu.Shared.CompName + " Parameters");
                SumoLogger.LogInfo(LogCategory.SETUP, "{0} size: {1} {2}", pu.Shared.CompName, pu.Width, pu.Height);
                foreach (KeyValuePair<string, AttributeGroup> group in pu.Attributes.AttributeGroups)
                {
                    if (group.Value.Selected == null)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_ATTRIBUTEGROUP_NODEFAULT", pu.Shared.CompName, group.Value.Name), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_ATTRIBUTEGROUP_NODEFAULT_SUGGESTION"), BasicErrorTypes.Error));
                        return false;
                    }
                }
                // A Display table must be located at the unit or at one of the unit's connectors.
                // A bad location only produces a warning that lists every connector address tried,
                // each prefixed with ", ".
                foreach (var table in workbook.GetTablesOf("Display"))
                {
                    string dataAddress = table.Header.GetProperty("$info");
                    string dataName = table.Header.GetProperty("$name");
                    bool locationOk = false;
                    string list = "";
                    if (dataAddress != "Location(Unit)")
                    {
                        foreach (Connector c in pu.Connectors)
                        {
                            string conaddress = string.Format("Location({0})", c.OriginalName);
                            list += string.Format(", '{0}'", conaddress);
                            if (dataAddress == conaddress)
                            {
                                locationOk = true;
                                break;
                            }
                        }
                        if (!locationOk)
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_POPUP_INVALID", pu.Shared.CompName, dataName, dataAddress, list), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_POPUP_INVALID_SUGGESTION"), BasicErrorTypes.Warning));
                    }
                }
                // Popup tables follow the same location rule as Display tables, and likewise only
                // warn on a mismatch.
                foreach (var table in workbook.GetTablesOf("Popup"))
                {
                    string dataAddress = table.Header.GetProperty("$info");
                    string dataName = table.Header.GetProperty("$name");
                    bool locationOk = false;
                    string list = "";
                    if (dataAddress != "Location(Unit)")
                    {
                        foreach (Connector c in pu.Connectors)
                        {
                            string conaddress = string.Format("Location({0})", c.OriginalName);
                            list += string.Format(", '{0}'", conaddress);
                            if (dataAddress == conaddress)
                            {
                                locationOk = true;
                                break;
                            }
                        }
                        if (!locationOk)
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_DISPLAY_INVALID", pu.Shared.CompName, dataName, dataAddress, list), LanguageSupport.Instance().Translate("@WARNING_DRAWINGBOARD_UNITPALETTE_DISPLAY_INVALID_SUGGESTION"), BasicErrorTypes.Warning));
                    }
                }
                //Dirty hack-ish fix for giving volumes to Volumeless units: All outputs no longer have a Used state
                AttributePresent volumeless = pu.Attributes.GetAttributeValue("Volumeless");
                if (volumeless == AttributePresent.True)
                {
                    pu.Shared.Looping = true;
                }
                return true;
            }
            catch (Utl.GUIFriendlyException ex)
            {
                // The unit name is stored as the exception's title before logging, and the
                // broadcast uses the exception's own language entry and parameters.
                ex.Data[ExDataKey.Title] = pu.Shared.CompName;
                SumoLogger.LogException(ex);
                SumoLogger.LogError(LogCategory.EXCEPTION, ex.DataToString());
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate(ex.LangEntry, ex.GetLangParams()), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION_SUGGESTION"), BasicErrorTypes.Error));
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is logged, reported with the unit name only, and makes the
                // unit count as not loaded.
                SumoLogger.LogException(ex);
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION", pu.Shared.CompName), LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_EXCEPTION_SUGGESTION"), BasicErrorTypes.Error));
                return false;
            }
        }

        /// <summary>
        /// Parses the workbook into the given unit, or into a new unit when none is passed. A
        /// failure sets ProxyForFile to "_FAILED_", which stops EnsureLoad from trying again.
        /// </summary>
        public bool LoadUnit(ProcUnit unit, string path, string category)
        {
            ProcUnit res;
            if (unit == null) res = new ProcUnit();
            else res = unit;
            bool ret = HandleXlsxSource(res, path, category);
            if (!ret) res.Shared.ProxyForFile = "_FAILED_";
            return ret;
        }
        #endregion
    }
    #endregion
}
