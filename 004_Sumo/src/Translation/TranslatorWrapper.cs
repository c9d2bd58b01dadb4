/*
 * Builds a single plant-level process unit from a WorkingTable and serializes it to XML through a
 * Translator instance. SetOutputFilePath and SetPlantWideCodeFilePath supply the two paths that
 * Translate later hands to the Translator. Translate runs under _lock and works in this order: it
 * checks every unit, deletes old Unit*.ovl files, subscribes its handlers to EventAggregator, and
 * passes the Translator the global attributes, one gas-phase handling, and a root unit carrying
 * the parameters, structure entries and internal connections. It then writes the XML and
 * unsubscribes all handlers in finally. While translation runs, ExpansionHandler writes the code
 * expansion of the root and of its direct children into .ovl files. The progress handlers map
 * translator events onto the 0–40 range.
 */
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using Sumo.Plugins;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Utl;
using Sumo.Support.Initialization;
using ProcessCodeTranslator;
using ProcessCodeTranslator.Events;

namespace Sumo.Translation
{
    class TranslatorWrapper
    {
        #region Attributes
        /// <summary>
        /// XML target that Translate uses. It is set only through SetOutputFilePath.
        /// </summary>
        private string _outputFilePath;
        /// <summary>
        /// Plantwide code file path that Translate passes to Translator.SetPlantwideCode.
        /// </summary>
        private string _plantwide;
        /// <summary>
        /// Root unit created during Translate. ExpansionHandler ignores every event while this is
        /// null.
        /// </summary>
        private ProcessUnit _root;
        private WorkingTable _table;
        /// <summary>
        /// Last value given to SendProgress, always between 0 and 40 when it comes from the
        /// handlers in Translate.
        /// </summary>
        private int _progress;
        public int Progress
        {
            get
            {
                return _progress;
            }
        }
        #endregion

        /// <summary>
        /// Replaced with a new Translator at the start of each Translate call.
        /// </summary>
        public Translator Translator { get; private set; }
        private Lock _lock = new Lock();

        /// <summary>
        /// Deletes every Unit*.ovl file in the project data folder. A failed delete is logged and
        /// the loop moves on to the next file. Plant.ovl does not match the pattern, so it is
        /// overwritten later instead of being deleted here.
        /// </summary>
        private void ClearOVLs()
        {
            foreach (string file in Directory.EnumerateFiles(Path.Combine(_table.Project.ProjectDataPath), "Unit*.ovl"))
            {
                try
                {
                    SumoFileHandler.Delete(file);
                }
                catch (Exception e)
                {
                    SumoLogger.LogException(e);
                }
            }
        }

        /// <summary>
        /// For the root, returns Plant.ovl with pu set to null. Otherwise returns the first table
        /// unit whose Name equals the expandable's name, with a file named after its dictionary key
        /// (key 7 gives Unit7.ovl). If nothing matches, it returns an empty string, which the
        /// caller takes as "write nothing".
        /// </summary>
        private string GetOVLFileName(ExpansionEvent e, out ProcUnit pu)
        {
            if(_root == e.Expandable)
            {
                pu = null;
                return Path.Combine(_table.Project.ProjectDataPath, "Plant.ovl");
            }
            foreach (KeyValuePair<int, ProcUnit> kvp in _table.Units)
            {
                if (kvp.Value.Name == e.Expandable.Name)
                {
                    pu = kvp.Value;
                    return Path.Combine(_table.Project.ProjectDataPath, string.Format("Unit{0}.ovl", kvp.Key.ToString()));
                }
            }
            pu = null;
            return "";
        }

        #region ExportOVL()
        /// <summary>
        /// Acts only once Translate has set _root and _table, only for the root or one of its
        /// direct children, and only for the "Code" sheet.
        /// </summary>
        private void ExpansionHandler(ExpansionEvent e)
        {
            if(_root == null || _table == null)
            {
                return;
            }
            if(_root != e.Expandable.Parent && _root != e.Expandable)
            {
                return;
            }
            if (e.SheetName != "Code")
                return;
            string sName = "$name";
            string fileName;
            ProcUnit pu;
            fileName = GetOVLFileName(e, out pu);
            
            if (!string.IsNullOrEmpty(fileName))
            {
                StreamWriter sw = null;
                try
                {
                    // Opening the StreamWriter replaces any existing file of that name.
                    sw = new StreamWriter(fileName);
                    foreach (ProcessCodeReader.SumoCode sc in e.Expansion)
                    {
                        string tosumo = sc.GetProperty("ToSumoSymbol");
                        string symbol = sc.GetProperty("Symbol");
                        if (string.IsNullOrEmpty(tosumo))
                            tosumo = symbol;
                        string code = sc.GetProperty(sName);
                        string namestr = sc.GetProperty("Name");
                        string uname = sc.GetProperty("Unit");
                        // Only entries with a Name are written. Each one becomes one tab-separated
                        // line with six columns: Symbol, ToSumoSymbol (falling back to Symbol),
                        // Name, the $name code, Rule and $originalName.
                        if (!string.IsNullOrEmpty(namestr))
                            sw.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", symbol, tosumo, namestr, code, DConv.ToSafeString(sc.GetProperty("Rule"),""),DConv.ToSafeString(sc.GetProperty("$originalName"),""));
                        // The MVunit and CVunit placeholders in the Unit property are replaced
                        // with the unit's own MV and CV units and written back into the expansion
                        // entry. For example, "kg/MVunit" becomes "kg/h" when MVUnit is "h". The
                        // replacement happens after the line for this entry has been written, so
                        // the file keeps the placeholder text.
                        if (pu != null && !string.IsNullOrEmpty(uname) && uname.Contains("unit"))
                        {
                            uname = uname.Replace("MVunit", pu.MVUnit);
                            uname = uname.Replace("CVunit", pu.CVUnit);
                            sc.SetProperty("Unit", uname);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged but not rethrown, so translation continues and a partly
                    // written file can remain.
                    SumoLogger.LogException(ex);
                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the parent directory has to exist. On failure, false is returned and the previous
        /// path is kept.
        /// </summary>
        public bool SetOutputFilePath(string path)
        {
            //make sure path exists
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                return false;
            }
            _outputFilePath = path;
            return true;
        }
        /// <summary>
        /// The file has to exist already. On failure, false is returned and the previous path is
        /// kept.
        /// </summary>
        public bool SetPlantWideCodeFilePath(string path)
        {
            if (!SumoFileHandler.Exists(path))
            {
                return false;
            }
            _plantwide = path;
            return true;
        }
        /// <summary>
        /// Returns false when any unit fails a check. Every unit is checked first, so all problems
        /// are reported before returning. A missing global model and invalid puorder content are
        /// thrown as exceptions instead.
        /// </summary>
        public bool Translate(WorkingTable table, PlantwideInfo pinfo)
        {
            return _lock.Protect(() =>
            {
                Translator = new Translator();
                _progress = 0;
                _table = table;
                bool valid = true;
                foreach (ProcUnit pu in _table.Units.Values)
                {
                    bool unitvalid = true;
                    if (!pu.IsValidForModel)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, string.Format("[{0}] - unit not valid for current model options", pu.VisibleName), "-", BasicErrorTypes.Error));
                        unitvalid = false;
                    }
                    if (pu.SMTError)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, string.Format("[{0}] - the parameter sheet of this unit is corrupt", pu.VisibleName), "-", BasicErrorTypes.Error));
                        unitvalid = false;
                    }
                    if (pu.ControlData.Conflicted)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, string.Format("[{0}] - parameter controlling conflicts: {1}", pu.VisibleName, pu.ControlData.GetErrorText()), "-", BasicErrorTypes.Error));
                        unitvalid = false;
                    }
                    // The generic "unknown issue" check runs only when the specific checks passed,
                    // so a unit never gets the generic error on top of a specific one.
                    if (unitvalid && !pu.IsWorking())
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, string.Format("[{0}] - this unit has an issue that Sumo can't identify", pu.VisibleName), "Please email to support@vendor.example", BasicErrorTypes.Error));
                        unitvalid = false;
                    }
                    valid &= unitvalid;
                }
                // This return comes before any subscription, so the finally block has nothing to
                // undo on this path.
                if (!valid)
                    return false;
                ClearOVLs();
                Action<ExpansionEvent> exphandler = (ExpansionEvent e) =>
                {
                    this.ExpansionHandler(e);
                };
                // Each translator phase is scaled into its own slice with integer division: 0–20,
                // then 20–30, 30–35 and 35–40. For example, ProgressEvent 5 of 10 gives 10, and
                // AliasingProgressEvent 3 of 6 gives 30 + 15/6 = 32.
                Action<ProgressEvent> progresshandler = (ProgressEvent e) =>
                {
                    this.SendProgress((e.Progress * 20) / e.TotalCount);
                };
                Action<ModelCodeProgressEvent> mcphandler = (ModelCodeProgressEvent e) =>
                {
                    this.SendProgress(20 + (e.Progress * 10) / e.TotalCount);
                };
                Action<AliasingProgressEvent> aphandler = (AliasingProgressEvent e) =>
                {
                    this.SendProgress(30 + (e.Progress * 5) / e.TotalCount);
                };
                Action<XmlProgressEvent> xphandler = (XmlProgressEvent e) =>
                {
                    this.SendProgress(35 + (e.Progress * 5) / e.TotalCount);
                };
                try
                {
                    // Subscribing before Init and the later steps means that events raised at any
                    // point of the translation reach these handlers. The finally block
                    // unsubscribes all five, even when an exception is thrown.
                    EventAggregator.Instance.Subscribe(exphandler);
                    EventAggregator.Instance.Subscribe(mcphandler);
                    EventAggregator.Instance.Subscribe(aphandler);
                    EventAggregator.Instance.Subscribe(xphandler);
                    EventAggregator.Instance.Subscribe(progresshandler);
                    if (table.GlobalModel == null)
                    {
                        throw new ArgumentException("Please specify a global model before running the translator");
                    }
                    // Search folders are the environment's process-code folders plus the project
                    // data folder; the HashSet drops duplicates.
                    HashSet<String> dirs = new HashSet<string>(_table.Project.Environment.Settings.ProcessCodes);
                    dirs.Add(table.Project.ProjectDataPath);
                    Translator.Init(dirs, SumoLogger.XLSXLibLogger, false, GlobalSumo.Settings.ProgramSettings.CacheDirectory, GlobalSumo.Settings.ProgramSettings.InstallCacheDirectory);
                    Translator.AddModel("MODEL", table.GlobalModel.Name);
                    List<ProcessCodeReader.SumoCode> gattrs = new List<ProcessCodeReader.SumoCode>();
                    bool isdynamic = false;
                    // Each global attribute becomes a SumoCode with its key as Symbol and its bool
                    // value ("True"/"False") as Default. The attribute whose Symbol is "Energy"
                    // also decides whether the pipes get the dynamic wiring below.
                    foreach (KeyValuePair<string, Attribute<bool>> kvp in _table.GlobalAttributes)
                    {
                        ProcessCodeReader.SumoCode gattr = new ProcessCodeReader.SumoCode();
                        gattr.SetProperty("Symbol", kvp.Key);
                        gattr.SetProperty("Default", kvp.Value.Value.ToString());
                        gattrs.Add(gattr);
                        if (kvp.Value.Symbol == "Energy")
                            isdynamic = kvp.Value.Value;
                    }
                    Translator.SetGlobalAttributes(gattrs);

                    // Only one handling is set: G.SV, whose default is the table's gas phase with
                    // its first letter capitalized ("air" becomes "Air"), scoped to MODEL.
                    Utl.GroupedList<ProcessCodeReader.SumoCode> gh = new Utl.GroupedList<ProcessCodeReader.SumoCode>();
                    string cinfo = "$info"; string ctype = "$type"; string guiId = "$guiId";
                    ProcessCodeReader.SumoCode scgas = new ProcessCodeReader.SumoCode();
                    scgas.SetProperty("Symbol", "G.SV"); scgas.SetProperty("Default", ToUpperFirst(table.GasPhase));
                    scgas.SetProperty(ctype, "Handling"); scgas.SetProperty(cinfo, "Scope(MODEL)");
                    gh.Add("Scope(MODEL)", scgas);
                    Translator.SetGlobalHandlings(gh);

                    //This is a group of PUs (flowchart) that is translated and serialized in one go. In multi flowchart scenario this will be called multiple times... but so far Sumo is single-flowchart.
                    //the string with all models of the translator is used in the PU or the process flowchart. Note that the Translator class "knows" all the existing models from the previous Translator.AddModel calls.
                    _root = Translator.CreateRoot("Plant", "", (ProcessUnit pu) =>
                    {
                        // The callback gives the unit it receives a single Model entry named
                        // MODEL, the same name registered through AddModel.
                        ProcessCodeReader.SumoCode scm = new ProcessCodeReader.SumoCode();
                        scm.SetProperty("Symbol", "MODEL"); scm.SetProperty("$type", "Model");
                        List<ProcessCodeReader.SumoCode> modscs = new List<ProcessCodeReader.SumoCode>() { scm };
                        pu.SetModels(modscs);
                    });
                    List<ProcessCodeReader.SumoCode> parameter = new List<ProcessCodeReader.SumoCode>();
                    List<ProcessCodeReader.SumoCode> structure = new List<ProcessCodeReader.SumoCode>();
                    List<ProcessCodeReader.SumoCode> ic = new List<ProcessCodeReader.SumoCode>();
                    _root.SetCode(pinfo.PlantwideCode);
                    // The PAR parameter row points at the MODEL.PAR columns. The plantwide
                    // parameters are appended after it before the list is given to the root.
                    ProcessCodeReader.SumoCode param = new ProcessCodeReader.SumoCode();
                    param.SetProperty("Symbol", "PAR"); param.SetProperty("Name", "MODEL.PAR.Name");
                    param.SetProperty("Default", "MODEL.PAR.Default"); param.SetProperty("Low limit", "\"MODEL.PAR.Low limit\"");
                    param.SetProperty("High limit", "\"MODEL.PAR.High limit\""); param.SetProperty("Unit", "MODEL.PAR.Unit");
                    param.SetProperty("$row", "SUMO");
                    parameter.Add(param);
                    List<Connector> openNotConnectedConnectors = new List<Connector>();
                    // An optional attachments/puorder.txt sets the unit order. Each non-blank
                    // trimmed line must name a unit known to GetUnitByIncodeName, and a name
                    // listed twice throws. Blank lines are skipped.
                    string puorder = Path.Combine(table.Project.ProjectDataPath, "attachments/puorder.txt");
                    IEnumerable<ProcUnit> puenum = null;
                    if (SumoFileHandler.Exists(puorder))
                    {
                        List<ProcUnit> customOrder = new List<ProcUnit>();
                        using (StreamReader sr = new StreamReader(puorder))
                        {
                            string line = null;
                            while ((line = sr.ReadLine()) != null)
                            {
                                if (!string.IsNullOrWhiteSpace(line))
                                {
                                    line = line.Trim();
                                    ProcUnit p = table.GetUnitByIncodeName(line);
                                    if (p == null)
                                        throw new Exception(string.Format("PUOrder: '{0}' is unknown.", line));
                                    if(customOrder.Contains(p))
                                        throw new Exception(string.Format("PUOrder: '{0}' appears twice.", line));
                                    customOrder.Add(p);
                                }
                            }
                        }
                        // puenum refers to the same list, so the units appended in the loop below
                        // are also processed, at the end of the order.
                        puenum = customOrder;
                        // An active unit missing from the file is appended if its Identifier is
                        // negative; any other missing active unit throws "missing".
                        foreach (ProcUnit p in table.Units.Values)
                        {
                            if (_table.IsUnitActive(p) && !customOrder.Contains(p))
                            {
                                if (p.Identifier < 0)
                                    customOrder.Add(p);
                                else
                                    throw new Exception(string.Format("PUOrder: '{0}' is missing.", p.Name));
                            }
                        }
                    }
                    else
                    {
                        // Without an order file, units follow the table's dictionary order.
                        puenum = table.Units.Values;
                    }
                    // The order actually used is written, one unit name per line, to puorder.txt
                    // directly in the project data folder, not in attachments. Inactive and
                    // plantwide units are left out of both the file and the structure.
                    using (StreamWriter sw = new StreamWriter(Path.Combine(table.Project.ProjectDataPath, "puorder.txt")))
                    {
                        foreach (ProcUnit pu in puenum)
                        {
                            if (_table.IsUnitActive(pu) && !_table.IsPlantwide(pu))
                            {
                                sw.WriteLine(pu.Name);
                                pu.RefreshModelAttributes();
                                // One structure entry per unit, holding its component, name,
                                // model, GUI identifier and attribute values as strings.
                                ProcessCodeReader.SumoCode sca = new ProcessCodeReader.SumoCode();
                                sca.SetProperty("Unit component", pu.Shared.CompName);
                                sca.SetProperty("Unit name", pu.Name);
                                sca.SetProperty("Models", "MODEL");
                                sca.SetProperty(guiId, pu.Identifier.ToString());
                                foreach (KeyValuePair<string, Attribute<bool>> kvp in pu.Attributes.PULevelAttributes)
                                        if (!kvp.Value.Rule_Constant && !kvp.Value.Rule_Required) // strange that this test is needed. The attributes managed by GUI handlings are excluded from this dictionary (see Flowchart.AttributePULevel_Changed() referer chain)
                                            sca.SetProperty(kvp.Key, kvp.Value.Value.ToString());
                                // Each attribute group entry becomes "True" or "False" depending
                                // on whether it is the selected entry. For auto-chosen units, GUI
                                // groups take their selection from ModelBased.GUIGroups instead of
                                // from the group itself.
                                foreach (KeyValuePair<string, AttributeGroup> kvp in pu.Attributes.AttributeGroups)
                                    foreach (KeyValuePair<string, AttributeGroupEntry> kvp2 in kvp.Value.Values)
                                    {
                                        if(pu.AutoChosenPU && kvp.Value.Rule_GUIGroup)
                                            sca.SetProperty(kvp2.Key, (pu.ModelBased.GUIGroups[kvp.Key].Selected == pu.ModelBased.GUIGroups[kvp.Key].Values[kvp2.Key]).ToString());
                                        else
                                            sca.SetProperty(kvp2.Key, (kvp.Value.Selected == kvp2.Value).ToString());
                                    }
                                // Connectors of non-pipe units that have no pipes are collected so
                                // that empty terminator units can be attached to them later.
                                if (!UnitPalette.Instance().IsPipeUnit(pu))
                                {
                                    foreach (Connector con in pu.Connectors)
                                    {
                                        if (con.Pipes.Count == 0)
                                        {
                                            openNotConnectedConnectors.Add(con);
                                        }
                                    }
                                }
                                structure.Add(sca);
                            }
                        }
                    }
                    // Each pipe becomes a chain of internal connections written as
                    // "Unit..Connector". For pipe P1 from U1..out to U2..in, with a suggested
                    // breaker and dynamic mode, the chain is: P1_breakerpipe from U1..out to
                    // P1_breaker..inp, then P1inp from P1_breaker..outp to P1..inp, then P1outp
                    // from P1..outp to U2..in. Without either option it is just P1 from U1..out to
                    // U2..in.
                    foreach (Pipe p in table.Pipes.Values)
                    {
                        string output = string.Format("{0}..{1}", p.Output.Owner.Name, p.Output.OriginalName);
                        string pipesymbol = p.Name;
                        // A suggested recycle breaker adds a HiddenLoopBreaker unit named after
                        // the pipe. The breaker's outp then becomes the source for the rest of the
                        // chain.
                        if (PluginList.RecycleChecker.SuggestedBreakers.Contains(p))
                        {
                            ProcessCodeReader.SumoCode breaker = new ProcessCodeReader.SumoCode();
                            //connection to HiddenLoopBreaker
                            breaker.SetProperty("Symbol", p.Name + "_breakerpipe");
                            breaker.SetProperty("To", string.Format("{0}_breaker..{1}", p.Name, "inp"));
                            breaker.SetProperty("From", output);
                            breaker.SetProperty("$type", "Internal connection");
                            ic.Add(breaker);
                            //unit HiddenLoopBreaker
                            breaker = new ProcessCodeReader.SumoCode();
                            breaker.SetProperty("Unit component", "HiddenLoopBreaker");
                            breaker.SetProperty("Unit name", p.Name + "_breaker");
                            breaker.SetProperty("Models", "MODEL");
                            structure.Add(breaker);
                            output = string.Format("{0}_breaker..{1}", p.Name, "outp");
                        }
                        // In dynamic mode the pipe's own unit, looked up by the pipe's Identifier,
                        // is placed into the chain, unless that unit's component is PipeFake.
                        if (isdynamic && table.Units[p.Identifier].Shared.MultiPU.CompName != "PipeFake")
                        {
                            ProcessCodeReader.SumoCode dynpipe = new ProcessCodeReader.SumoCode();
                            dynpipe.SetProperty("Symbol", p.Name + "inp");
                            dynpipe.SetProperty("To", string.Format("{0}..{1}", p.Name, "inp"));
                            dynpipe.SetProperty("From", output);
                            dynpipe.SetProperty("$type", "Internal connection");
                            ic.Add(dynpipe);
                            output = string.Format("{0}..{1}", p.Name, "outp");
                            pipesymbol = p.Name + "outp";
                        }
                        ProcessCodeReader.SumoCode sc = new ProcessCodeReader.SumoCode();
                        sc.SetProperty("Symbol", pipesymbol);
                        sc.SetProperty("To", string.Format("{0}..{1}", p.Input.Owner.Name, p.Input.OriginalName));
                        sc.SetProperty("From", output);
                        sc.SetProperty("$type", "Internal connection");
                        ic.Add(sc);
                    }
                    // An open input connector gets an EmptyInput unit and an open output gets an
                    // EmptyOutput unit, each followed by the connector's AType. For input in1 of
                    // unit U3 with AType "W", this gives unit EmptyInputW_U3_in1 and connection
                    // U3in1 from EmptyInputW_U3_in1..empty to U3..in1. If the palette has no such
                    // unit type, the connector is skipped.
                    foreach (Connector con in openNotConnectedConnectors)
                    {
                        ProcessCodeReader.SumoCode empty = new ProcessCodeReader.SumoCode();
                        string emptyunittype = ((con.CType == ConIO.Inp) ? "EmptyInput" : "EmptyOutput") + con.AType;
                        if (_table.UnitPalette.Units.ContainsKey(emptyunittype))
                        {
                            empty.SetProperty("Unit component", emptyunittype);
                            empty.SetProperty("Unit name", string.Format("{0}_{1}_{2}", emptyunittype, con.Owner.CalculatedSumoName, con.OriginalName));
                            empty.SetProperty("Models", "MODEL");
                            structure.Add(empty);
                            empty = new ProcessCodeReader.SumoCode();
                            empty.SetProperty("Symbol", con.Owner.CalculatedSumoName + con.OriginalName);
                            if (con.CType == ConIO.Inp)
                            {
                                empty.SetProperty("To", string.Format("{0}..{1}", con.Owner.CalculatedSumoName, con.OriginalName));
                                empty.SetProperty("From", string.Format("{0}_{1}_{2}..{3}", emptyunittype, con.Owner.CalculatedSumoName, con.OriginalName, "empty")); // the next Translator version generates this output name
                            }
                            else
                            {
                                empty.SetProperty("From", string.Format("{0}..{1}", con.Owner.CalculatedSumoName, con.OriginalName));
                                empty.SetProperty("To", string.Format("{0}_{1}_{2}..{3}", emptyunittype, con.Owner.CalculatedSumoName, con.OriginalName, "empty"));
                            }
                            empty.SetProperty("$type", "Internal connection");
                            ic.Add(empty);
                        }
                    }
                    // All collected parts are attached to the root before LoadProcessUnit, so the
                    // root is complete by the time it is loaded and serialized.
                    parameter.AddRange(pinfo.PlantwideParam);
                    _root.SetParameters(parameter);
                    _root.SetInternalConnections(ic);
                    _root.SetStructure(structure);
                    Translator.SetPlantwideCode(_plantwide);
                    Translator.LoadProcessUnit(_root);
                    // Each letter in TranslationOptions switches on one feature: s sorts units, a
                    // aliases states, c emits block counters, l emits block loggers, and w
                    // pauses for confirmation after writing the XML.
                    string txtopts = INIManager.Instance.Value("TranslationOptions");
                    SerializeOptions sopts = SerializeOptions.NoOptions;
                    if (txtopts.Contains("s"))
                        sopts = sopts | SerializeOptions.Sort;
                    if (txtopts.Contains("a"))
                        sopts = sopts | SerializeOptions.Aliasing;
                    if (txtopts.Contains("c"))
                        sopts = sopts | SerializeOptions.EmitBlockCount;
                    if (txtopts.Contains("l"))
                        sopts = sopts | SerializeOptions.EmitCoreLogging;
                    // The XML goes to the path from SetOutputFilePath, together with the plantwide
                    // control variables.
                    Translator.SerializeToXml(_outputFilePath, sopts, pinfo.ControlVars);
                    // The message box blocks Translate, and so holds _lock, until the user
                    // dismisses it.
                    if (txtopts.Contains("w"))
                        SumoMessageBox.Show("XML ready, click OK to continue with compilation.");
                }
                finally
                {
                    EventAggregator.Instance.Unsubscribe(exphandler);
                    EventAggregator.Instance.Unsubscribe(progresshandler);
                    EventAggregator.Instance.Unsubscribe(aphandler);
                    EventAggregator.Instance.Unsubscribe(mcphandler);
                    EventAggregator.Instance.Unsubscribe(xphandler);
                }
                return true;
            });
        }

        /// <summary>
        /// Records the value and broadcasts it with the same status text key as the compiler
        /// progress, so the two together form one 0–100 scale.
        /// </summary>
        private void SendProgress(int progress)
        {
            _progress = progress;
            TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SLCOMPILERPROGRESS", progress.ToString()));
        }

        /// <summary>
        /// Null or empty input returns an empty string. Otherwise only the first character is
        /// upper-cased with invariant rules ("gas" becomes "Gas"), and the rest is left unchanged.
        /// </summary>
        public static string ToUpperFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            char[] chars = s.ToCharArray();
            chars[0] = char.ToUpperInvariant(chars[0]);
            return new string(chars);
        }
}
}
