/*
 * Turns a project's plant into an XML model file, and first writes a connector mapping file for
 * units that have both inputs and outputs. Translate builds mapping.ini from those units' piped
 * outputs. It then calls successTranslation inside an undo group and undoes that group afterwards.
 * successTranslation loads a Translator rooted at _root with parameters, unit structure, pipe
 * connections and placeholder units for open connectors, then serializes it. ExpansionHandler is
 * subscribed to expansion events and writes .ovl symbol tables for the root and its direct
 * children. It reads _root, which successTranslation sets.
 */
namespace Sumo.Plugins.PlantSplitter
{
    using ProcessCodeTranslator;
    using ProcessCodeTranslator.Events;
    using ProcessCodeReader;
    using Sumo.Logic.Plants;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    using Sumo.Support.Initialization;
    using Sumo.Support.Logging;
    using Sumo.Support.Undomanager;
    using Sumo.Translation;

    using System;
    using System.Collections.Generic;
    using System.IO;
    class TranslatorWrapperSplitter
    {
        /// <summary>
        /// Root process unit created in successTranslation; ExpansionHandler ignores every event
        /// until this is set and then only handles the root itself or its direct children.
        /// </summary>
        private ProcessUnit _root;
        /// <summary>
        /// Target of SerializeToXml; set only through SetOutputFilePath.
        /// </summary>
        private string _outputFilePath;
        /// <summary>
        /// Plant-wide code file handed to the translator; set only through
        /// SetPlantWideCodeFilePath.
        /// </summary>
        private string _plantwide;

        public bool SetOutputFilePath(string path)
        {
            // The path is rejected unless its directory exists; a bare file name yields an empty
            // directory name, which Directory.Exists reports as missing. On rejection the field
            // keeps its previous value.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                return false;
            }

            _outputFilePath = path;
            return true;
        }

        public bool SetPlantWideCodeFilePath(string path)
        {
            // Same rule as for the output path: the stored path is left unchanged when the file is
            // absent.
            if (!SumoFileHandler.Exists(path))
            {
                return false;
            }

            _plantwide = path;
            return true;
        }
        private string GetOVLFileName(BasicProject _project, ExpansionEvent e, out ProcUnit pu)
        {
            // The root maps to Plant.ovl in the project data folder. Any other unit maps to
            // Unit{key}.ovl, where key is its dictionary key in Plant.Units; a unit stored under
            // key 7 gives Unit7.ovl.
            if (_root == e.Expandable)
            {
                pu = null;
                return Path.Combine(_project.ProjectDataPath, "Plant.ovl");
            }
            else
            {
                foreach (var kvp in _project.Plant.Units)
                {
                    // Matching is by Name and the first match wins. If nothing matches, the empty
                    // return makes ExpansionHandler skip the event.
                    if (kvp.Value.Name == e.Expandable.Name)
                    {
                        pu = kvp.Value;
                        return Path.Combine(_project.ProjectDataPath, String.Format("Unit{0}.ovl", kvp.Key.ToString()));
                    }
                }
            }
            pu = null;
            return "";
        }

        private void ExpansionHandler(BasicProject _project, ExpansionEvent e)
        {
            // Events can arrive before the root exists or from deeper units; both are ignored, as
            // are sheets other than Code.
            if (_root == null)
                return;
            if (_root != e.Expandable.Parent && _root != e.Expandable)
                return;
            if (e.SheetName != "Code")
                return;

            ProcUnit procUnit;
            string file = GetOVLFileName(_project, e, out procUnit);

            const string prefixName = "$name";

            if (!String.IsNullOrEmpty(file))
            {
                StreamWriter sw = null;
                try
                {
                    // The file is created anew on each qualifying event, so it holds only the
                    // symbols of the latest expansion of that unit.
                    sw = new StreamWriter(file);
                    foreach (SumoCode code in e.Expansion)
                    {
                        string toSymbol = code.GetProperty("ToSumoSymbol");
                        string fromSymbol = code.GetProperty("Symbol");
                        // A symbol with no ToSumoSymbol maps to itself.
                        if (string.IsNullOrEmpty(toSymbol))
                        {
                            toSymbol = fromSymbol;
                        }

                        string name = code.GetProperty(prefixName);

                        string visibleName = code.GetProperty("Name");
                        string unit = code.GetProperty("Unit");

                        // Only codes with a visible Name are written. Each row has six
                        // tab-separated columns: source symbol, target symbol, visible name,
                        // $name, Rule and $originalName.
                        if (!string.IsNullOrEmpty(visibleName))
                        {
                            sw.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", fromSymbol, toSymbol, visibleName, name, code.GetProperty("Rule").ToSafeString(), code.GetProperty("$originalName").ToSafeString());
                        }

                        // The Unit placeholder is rewritten for every code, named or not, but only
                        // for real units, since procUnit is null for the root. For example
                        // "g/MVunit" with MVUnit "m3" becomes "g/m3". The check is case-sensitive.
                        if (!String.IsNullOrEmpty(unit) && unit.Contains("unit") && procUnit != null)
                        {
                            unit = unit.Replace("MVunit", procUnit.MVUnit);
                            unit = unit.Replace("CVunit", procUnit.CVUnit);
                            code.SetProperty("Unit", unit);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Write failures are logged and not rethrown; the finally block still closes
                    // the writer.
                    SumoLogger.LogException(ex);
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
        }

        private bool successTranslation(Dictionary<int, ProcUnit> units, Dictionary<int, Pipe> pipes, BasicProject project, PlantwideInfo pinfo, String xml_file_generated)
        {
            try
            {
                // Search paths for process code: the configured ones plus the project data folder,
                // with duplicates removed by the set.
                var processCodes = new HashSet<string>(project.Environment.Settings.ProcessCodes);
                processCodes.Add(project.ProjectDataPath);

                // The handler is subscribed before the translator is built and loaded, so any
                // expansion event it raises reaches ExpansionHandler together with this project.
                Action<ExpansionEvent> handlerDelegate = (e) => { ExpansionHandler(project, e); };
                EventAggregator.Instance.Subscribe(handlerDelegate);

                Translator translator = new Translator();
                translator.Init(processCodes, SumoLogger.XLSXLibLogger, false, GlobalSumo.Settings.ProgramSettings.CacheDirectory, GlobalSumo.Settings.ProgramSettings.InstallCacheDirectory);
                translator.AddModel("MODEL", project.Plant.GlobalModel.Name);

                List<SumoCode> globals = new List<SumoCode>();
                bool hasEnergy = false;

                // Only the attribute whose Symbol is "Energy" affects the rest of the method: its
                // value decides below whether pipes are split into two connections.
                foreach (KeyValuePair<string, Attribute<bool>> item in project.Plant.GlobalAttributes)
                {
                    var global = new SumoCode();
                    global.SetProperty("Symbol", item.Key);
                    global.SetProperty("Default", item.Value.Value.ToString());
                    globals.Add(global);

                    if (item.Value.Symbol == "Energy")
                    {
                        hasEnergy = item.Value.Value;
                    }
                }

                Utl.GroupedList<SumoCode> handlings = new Utl.GroupedList<SumoCode>();
                const string prefix = "$info";
                const string prefixType = "$type";
                // One global handling, scoped to the MODEL model, sets G.SV from the plant gas
                // phase with its first letter upper-cased.
                var gridSizeHandling = new SumoCode();
                gridSizeHandling.SetProperty("Symbol", "G.SV");
                gridSizeHandling.SetProperty("Default", TranslatorWrapper.ToUpperFirst(project.Plant.GasPhase));
                gridSizeHandling.SetProperty(prefixType, "Handling");
                gridSizeHandling.SetProperty(prefix, "Scope(MODEL)");
                handlings.Add("Scope(MODEL)", gridSizeHandling);

                translator.SetGlobalHandlings(handlings);

                // The root's initializer gives it exactly one model, MODEL, which the structure
                // entries below refer to through their Models property.
                _root = translator.CreateRoot("Plant", string.Empty, (pu) =>
                {
                    var model = new SumoCode();
                    model.SetProperty("Symbol", "MODEL");
                    model.SetProperty("$type", "Model");
                    var models = new List<SumoCode>() { model };
                    pu.SetModels(models);
                });

                List<SumoCode> param = createParameters(pinfo);
                List<SumoCode> structure = new List<SumoCode>();
                List<SumoCode> pipesAndGenerators = new List<SumoCode>();
                const string prefixGUIId = "$guiId";

                List<Connector> connectors = new List<Connector>();

                string puOrderPath = Path.Combine(project.ProjectDataPath, "attachments/puorder.txt");
                IEnumerable<ProcUnit> puOrder = null;

                // attachments/puorder.txt, when present, fixes the unit order: one name per line,
                // blank lines skipped, names trimmed. An unknown name, a repeated name or a unit
                // that is not listed throws. The outer catch logs the exception, so nothing is
                // serialized.
                if (SumoFileHandler.Exists(puOrderPath))
                {
                    List<ProcUnit> unitList = new List<ProcUnit>();
                    using (var sr = new StreamReader(puOrderPath))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (!String.IsNullOrWhiteSpace(line))
                            {
                                line = line.Trim();
                                // Find and add the unit
                                ProcUnit p = null;
                                foreach (var candidate in units.Values)
                                {
                                    if (candidate != null && line == candidate.Name)
                                    {
                                        p = candidate;
                                        break;
                                    }
                                }
                                if (p == null)
                                {
                                    throw new Exception(String.Format("PUOrder: \'{0}\' is unknown.", line));
                                }
                                if (unitList.Contains(p))
                                {
                                    throw new Exception(String.Format("PUOrder: \'{0}\' appears twice.", line));
                                }
                                unitList.Add(p);
                            }
                        }
                    }
                    foreach (var p in units.Values)
                    {
                        if (!unitList.Contains(p))
                        {
                            throw new Exception(String.Format("PUOrder: \'{0}\' is missing.", p.Name));
                        }
                    }
                    puOrder = unitList;
                }
                else
                {
                    // Without an order file, the dictionary's own enumeration order is used.
                    puOrder = units.Values;
                }

                // The order actually used is written back to puorder.txt in the data folder root,
                // listing only the active units that are not plant-wide.
                using (var sw = new StreamWriter(Path.Combine(project.ProjectDataPath, "puorder.txt")))
                {
                    foreach (ProcUnit procUnit in puOrder)
                    {
                        if (project.Plant.IsUnitActive(procUnit) && !project.Plant.IsPlantwide(procUnit))
                        {
                            sw.WriteLine(procUnit.Name);
                            // Attributes are refreshed before they are copied into the structure
                            // entry.
                            procUnit.RefreshModelAttributes();
                            var code = new SumoCode();
                            code.SetProperty("Unit component", procUnit.Shared.CompName);
                            code.SetProperty("Unit name", procUnit.Name);
                            code.SetProperty("Models", "MODEL");
                            code.SetProperty(prefixGUIId, procUnit.Identifier.ToString());

                            foreach (var k in procUnit.Attributes.PULevelAttributes)
                            {
                                // Constant and required attributes are left out; every other
                                // unit-level attribute is copied as text.
                                if (!k.Value.Rule_Constant && !k.Value.Rule_Required)
                                {
                                    code.SetProperty(k.Key, k.Value.Value.ToString());
                                }
                            }

                            foreach (var k in procUnit.Attributes.AttributeGroups)
                            {
                                foreach (var l in k.Value.Values)
                                {
                                    // Each value of an attribute group becomes a "True"/"False"
                                    // flag marking whether it is the selected one. For
                                    // automatically chosen units, GUI groups take the selection
                                    // from the model-based GUI groups instead of the unit's own
                                    // group.
                                    if (procUnit.AutoChosenPU && k.Value.Rule_GUIGroup)
                                    {
                                        code.SetProperty(
                                            l.Key,
                                            (procUnit.ModelBased.GUIGroups[k.Key].Selected == procUnit.ModelBased.GUIGroups[k.Key].Values[l.Key]).ToString());
                                    }
                                    else
                                    {
                                        code.SetProperty(l.Key, (k.Value.Selected == l.Value).ToString());
                                    }
                                }
                            }
                            // Open connectors, meaning those with no pipes, are collected only for
                            // units that are not pipe units; each one gets a placeholder unit
                            // below.
                            if (!UnitPalette.Instance().IsPipeUnit(procUnit))
                            {
                                foreach (Connector c in procUnit.Connectors)
                                {
                                    if (c.Pipes.Count == 0)
                                    {
                                        connectors.Add(c);
                                    }
                                }
                            }
                            structure.Add(code);
                        }
                    }
                }


                foreach (KeyValuePair<int, Pipe> item in pipes)
                {
                    // With Energy on, a pipe whose unit component is not PipeFake becomes two
                    // connections through the pipe's own ports. Pipe P1 from A..out to B..in gives
                    // P1inp (A..out to P1..inp) and P1outp (P1..outp to B..in). Otherwise the pipe
                    // is one direct connection from its output side to its input side.
                    if (hasEnergy && units[item.Value.Identifier].Shared.MultiPU.CompName != "PipeFake")
                    {
                        var genpu = new SumoCode();
                        genpu.SetProperty("Symbol", item.Value.Name + "inp");
                        genpu.SetProperty("To", String.Format("{0}..{1}", item.Value.Name, "inp"));
                        genpu.SetProperty("From", String.Format("{0}..{1}", item.Value.Output.Owner.Name, item.Value.Output.OriginalName));
                        genpu.SetProperty(prefixType, "Internal connection");
                        pipesAndGenerators.Add(genpu);

                        genpu = new SumoCode();
                        genpu.SetProperty("Symbol", item.Value.Name + "outp");
                        genpu.SetProperty("To", String.Format("{0}..{1}", item.Value.Input.Owner.Name, item.Value.Input.OriginalName));
                        genpu.SetProperty("From", String.Format("{0}..{1}", item.Value.Name, "outp"));
                        genpu.SetProperty(prefixType, "Internal connection");
                        pipesAndGenerators.Add(genpu);
                    }
                    else
                    {
                        var sc = new SumoCode();
                        sc.SetProperty("Symbol", item.Value.Name);
                        sc.SetProperty("To", String.Format("{0}..{1}", item.Value.Input.Owner.Name, item.Value.Input.OriginalName));
                        sc.SetProperty("From", String.Format("{0}..{1}", item.Value.Output.Owner.Name, item.Value.Output.OriginalName));
                        sc.SetProperty(prefixType, "Internal connection");

                        pipesAndGenerators.Add(sc);
                    }
                }

                foreach (Connector c in connectors)
                {
                    var sc = new SumoCode();
                    // The placeholder component name is EmptyInput or EmptyOutput plus the
                    // connector's AType. If the palette has no such component, the connector is
                    // skipped entirely.
                    string emptyUnitComponent = (c.CType == ConIO.Inp ? "EmptyInput" : "EmptyOutput") + c.AType;

                    if (!project.Plant.UnitPalette.Units.ContainsKey(emptyUnitComponent))
                    {
                        continue;
                    }
                    sc.SetProperty("Unit component", emptyUnitComponent);
                    // For input connector inf on unit AS1 with component EmptyInputX, the
                    // placeholder is EmptyInputX_AS1_inf, and its empty port feeds AS1..inf. For
                    // outputs the direction is reversed.
                    sc.SetProperty("Unit name", String.Format("{0}_{1}_{2}", emptyUnitComponent, c.Owner.CalculatedSumoName, c.OriginalName));
                    sc.SetProperty("Models", "MODEL");
                    structure.Add(sc);

                    sc = new SumoCode();
                    sc.SetProperty("Symbol", c.Owner.CalculatedSumoName + c.OriginalName);
                    if (c.CType == ConIO.Inp)
                    {
                        sc.SetProperty("To", String.Format("{0}..{1}", c.Owner.CalculatedSumoName, c.OriginalName));
                        sc.SetProperty("From", String.Format("{0}_{1}_{2}..{3}", emptyUnitComponent, c.Owner.CalculatedSumoName, c.OriginalName, "empty"));
                    }
                    else
                    {
                        sc.SetProperty("From", String.Format("{0}..{1}", c.Owner.CalculatedSumoName, c.OriginalName));
                        sc.SetProperty("To", String.Format("{0}_{1}_{2}..{3}", emptyUnitComponent, c.Owner.CalculatedSumoName, c.OriginalName, "empty"));
                    }

                    sc.SetProperty(prefixType, "Internal connection");
                    pipesAndGenerators.Add(sc);
                }

                // The output file is named inside the project data folder, and the plant-wide code
                // path is taken from the project. Both must be set before
                // SetPlantWideCodeFilePath's value is passed on and SerializeToXml runs.
                SetOutputFilePath(Path.Combine(project.ProjectDataPath, xml_file_generated));
                SetPlantWideCodeFilePath(project.GetPlantWideCodeFilePathInvariant());

                // The root gets its parameters, connections and structure before the translator
                // loads it.
                _root.SetParameters(param);
                _root.SetInternalConnections(pipesAndGenerators);
                _root.SetStructure(structure);
                translator.SetPlantwideCode(_plantwide);
                translator.LoadProcessUnit(_root);

                //// Option flags
                string optionsFlagsString = INIManager.Instance.Value("TranslationOptions");
                // Each letter in the setting adds one flag; for example "sc" gives Sort |
                // EmitBlockCount.
                SerializeOptions options = SerializeOptions.NoOptions;
                // The checks are case-sensitive, and letters other than s, a, c and l have no
                // effect.
                if (optionsFlagsString.Contains("s"))
                    options |= SerializeOptions.Sort;
                if (optionsFlagsString.Contains("a"))
                    options |= SerializeOptions.Aliasing;
                if (optionsFlagsString.Contains("c"))
                    options |= SerializeOptions.EmitBlockCount;
                if (optionsFlagsString.Contains("l"))
                    options |= SerializeOptions.EmitCoreLogging;
                // The plant-wide control variables are passed along with the output path and
                // flags.
                translator.SerializeToXml(_outputFilePath, options, pinfo.ControlVars);

                return true;
            }
            catch (Utl.GUIFriendlyException gfex)
            {
                SumoLogger.LogException(gfex);
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
            }

            return true;
        }

        private List<SumoCode> createParameters(PlantwideInfo pinfo)
        {
            // The PAR row comes first, and its fields are references into MODEL.PAR. The limit
            // references are wrapped in quotes because they contain spaces. The plant-wide
            // parameters follow it.
            var param = new List<SumoCode>();

            var parRuleParam = new SumoCode();
            parRuleParam.SetProperty("Symbol", "PAR");
            parRuleParam.SetProperty("Name", "MODEL.PAR.Name");
            parRuleParam.SetProperty("Default", "MODEL.PAR.Default");
            parRuleParam.SetProperty("Low limit", "\"MODEL.PAR.Low limit\"");
            parRuleParam.SetProperty("High limit", "\"MODEL.PAR.High limit\"");
            parRuleParam.SetProperty("Unit", "MODEL.PAR.Unit");
            parRuleParam.SetProperty("$row", "SUMO");
            param.Add(parRuleParam);

            param.AddRange(pinfo.PlantwideParam);

            return param;
        }

        public void createStucture(ProcUnit unit, BasicProject project)
        {
        }

        private bool IsABeginUnit(ProcUnit unit)
        {
            // A unit with no input connectors counts as a begin unit, so a unit with no connectors
            // at all is both a begin and an end unit.
            foreach (Connector c in unit.Connectors)
            {
                if (c.CType == ConIO.Inp)
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsAnEndUnit(ProcUnit unit)
        {
            foreach (Connector c in unit.Connectors)
            {
                if (c.CType == ConIO.Outp)
                {
                    return false;
                }
            }
            return true;
        }

        private bool UnitValidation(Dictionary<int, Logic.Plants.ProcUnit> units)
        {
            var allValid = true;

            // Every unit is checked, and each failure sends its own error message. The IsWorking
            // check runs only when the three specific checks passed, so a unit gets at most one
            // generic message. An empty dictionary yields true.
            foreach (Logic.Plants.ProcUnit pu in units.Values)
            {
                bool okay = true;

                if (!pu.IsValidForModel)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, String.Format("[{0}] - unit not valid for current model options", pu.VisibleName), "-", BasicErrorTypes.Error));
                    okay = false;
                }
                if (pu.SMTError)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, String.Format("[{0}] - the parameter sheet of this unit is corrupt", pu.VisibleName), "-", BasicErrorTypes.Error));
                    okay = false;
                }
                if (pu.ControlData.Conflicted)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, String.Format("[{0}] - parameter controlling conflicts: {1}", pu.VisibleName, pu.ControlData.GetErrorText()), "-", BasicErrorTypes.Error));
                    okay = false;
                }
                if (okay && !pu.IsWorking())
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, String.Format("[{0}] - this unit has an issue that Sumo can't identify", pu.VisibleName), "Please email to support@vendor.example", BasicErrorTypes.Error));
                    okay = false;
                }
                allValid &= okay;
            }

            return allValid;
        }

        private List<ProcUnit> CanSplitedPlant(ProcUnit pu)
        {
            List<ProcUnit> units = new List<ProcUnit>();
            // Only units with both inputs and outputs can be split. For each piped connector, the
            // unit at the far end of its first pipe is returned, so the same neighbour can appear
            // more than once.
            if (!IsABeginUnit(pu) && !IsAnEndUnit(pu))
            {
                foreach (Connector c in pu.Connectors)
                {
                    if(c.Pipes.Count > 0)
                    {
                        ProcUnit secondPU = c.Pipes[0].OtherConnector(c).Owner;
                        units.Add(secondPU);
                    }
                }
            }
            return units;       
        }
        public bool Translate(BasicProject _project, PlantwideInfo pinfo)
        {

            // Everything up to FinishGroupCommandExecution is recorded in one group. The Undo
            // afterwards reverts the project changes made while translating, and DropRedoCommand
            // keeps that undo from being redone.
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            var units = _project.Plant.Units;
            var pipes = _project.Plant.Pipes;

            string pathENVIPOU = _project.ProjectDataPath;
            string fileENVIPOU = "mapping.ini";

            List<String> listENVIPOU = new List<String>();

            List<String> mv = new List<String>();
            // State variable symbols are converted to ASCII with "_" so they can form parts of the
            // mapping keys below.
            foreach (Logic.Models.StateVariable statev in _project.Plant.GlobalModel.StateVariables.Rows)
            {
                mv.Add(HumanToAsciiConversion.Translate(statev.Symbol, "_"));
            }
            foreach (KeyValuePair<int, Logic.Plants.ProcUnit> keyValue in units)
            {
                var splitUnits = CanSplitedPlant(keyValue.Value);
                if (splitUnits.Count != 0) // Is Splited
                {
                    Logic.Plants.ProcUnit myUnit = keyValue.Value;
                    // Parameter Name
                    foreach (Connector c in myUnit.Connectors)
                    {
                        if (c.CType == ConIO.Outp && c.Pipes.Count > 0)
                        {
                            // Unpiped output connectors are skipped; only Pipes[0] is read.
                            ProcUnit secondPU = c.Pipes[0].OtherConnector(c).Owner;
                            // Neighbours whose name contains "sludge" or "effluent", ignoring
                            // case, get no mapping section.
                            if (!secondPU.Name.ToLower().Contains("sludge") && !secondPU.Name.ToLower().Contains("effluent"))
                            {
                                listENVIPOU.Add("[" + myUnit.Name + " - " + secondPU.Name + "]");
                                foreach (Connector c2 in secondPU.Connectors)
                                {
                                    // An output is paired with the neighbour's input that has the
                                    // same PipedName, excluding ginp. For output out on A to input
                                    // in on B with state variable SS, the line is
                                    // Sumo__Plant__Aout__param__SS=Sumo__Plant__Bin__SS, and a
                                    // matching __Q line follows.
                                    if (c2.CType == ConIO.Inp && c2.OriginalName != "ginp" && c.PipedName == c2.PipedName)
                                    {
                                        foreach (String parNam in mv)
                                        {
                                            listENVIPOU.Add("Sumo__Plant__" + myUnit.Name + c.OriginalName + "__param__" + parNam + "=" + "Sumo__Plant__" + secondPU.Name + c2.OriginalName + "__" + parNam);
                                        }
                                        listENVIPOU.Add("Sumo__Plant__" + myUnit.Name + c.OriginalName + "__param__Q=" + "Sumo__Plant__" + secondPU.Name + c2.OriginalName + "__Q");
                                    }
                                }
                            }
                        }
                    }
                    // WriteAllLines adds its own newline after this entry, so each split unit's
                    // block ends with a blank line.
                    listENVIPOU.Add("\n");
                }
            }
            // mapping.ini is overwritten on every call, even when no unit is split and the list is
            // empty.
            System.IO.File.WriteAllLines(Path.Combine(pathENVIPOU, fileENVIPOU), listENVIPOU);

            var _units = _project.Plant.Units;
            var _pipes = _project.Plant.Pipes;
            string xml_file_generated = "debug_xml_file";
            // Generate XML
            successTranslation(_units, _pipes, _project, pinfo, xml_file_generated + ".xml");

            UndoManager.Instance.FinishGroupCommandExecution();
            UndoManager.Instance.Undo();
            UndoManager.Instance.DropRedoCommand();

            return true;
        }
    }
}
