/*
 * Turns a "__"-separated engine variable path into an item that knows its kind and its owning
 * unit, connector or model in a working table. The item can rebuild that path, bind to the engine
 * variable and produce display and column names. Create parses the path once, trying each middle
 * part as a unit, pipe, connector or model. Reconstruct and UpdateFromEngine later rebuild the
 * path from the current owners. Owners are kept as a unit id, a connector name and a model flag
 * and are looked up again on each read, and both name methods read the same owners.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sumo.Support.Logging;
using Sumo.Logic.Plants;
using Sumo.Logic.Models;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System.Diagnostics.CodeAnalysis;

namespace Sumo.Engine
{
    internal class VariableItem
    {
        /// <summary>
        /// Middle path parts that matched no owner; Reconstruct joins them back with "__" and the
        /// name methods with "..".
        /// </summary>
        public List<string> ExtraNamespace { get; private set; } = new List<string>();
        bool _ownedByModel = false;
        WorkingTable _owningTable = null;
        private int _ownerUnitId = -1;
        private string _ownerConnName = "";
        ProcUnit _cachedOwnerUnit = null;

        public WorkingTable Table { get; set; }
        public string Symbol { get; set; }
        public string FullName { get; set; }
        public string NameSpace { get; set; } // Full Name without Symbol at the end
        public Variable ReferredVariable { get; set; }
        public VariableType Type { get; set; }
        public int PreferredDecimals { get; set; }
        public string FormattedName
        {
            get
            {
                // With the Symbol identifier setting and a bound engine variable, the translated
                // engine formatted name is shown, falling back to that name untranslated;
                // otherwise the raw Symbol.
                if (Support.DataManipulation.SumoSettings.GUISettings.VariableIdentifier == Support.DataManipulation.SumoSettings.VarIdentifier_e.Symbol && ReferredVariable != null)
                    return LanguageSupport.Instance().TranslateEntryWithDefault(ReferredVariable.FormattedName, ReferredVariable.FormattedName);
                return Symbol;
            }
        }

		public ProcUnit OwnerUnit { 
			get {
				// The unit is looked up by id in the owning table on each read, and if the id is
				// gone the last unit seen is returned; setting null clears id and cache but keeps
				// the table.
				if (_owningTable == null)
					return null;
				if (_owningTable.Units.ContainsKey(_ownerUnitId))
					_cachedOwnerUnit = _owningTable.Units[_ownerUnitId];
				return _cachedOwnerUnit;
			}
			set {
				if (value != null) {
					_cachedOwnerUnit = value;
					_ownerUnitId = value.Identifier;
					_owningTable = value.Parent;
				}
				else {
					_cachedOwnerUnit = null;
					_ownerUnitId = -1;
				}
			}
		}
        
        /// <summary>
        /// Only the connector's OriginalName is stored and resolved on the current owner unit at
        /// each read, so this is null whenever OwnerUnit is.
        /// </summary>
        public Connector OwnerConnector { 
			get {
				ProcUnit pu = OwnerUnit;
				if (pu == null)
					return null;
                return pu.GetConnector(_ownerConnName);
			}
			set {
                _ownerConnName = (value == null ? "" : value.OriginalName);
			}
		}

        /// <summary>
        /// The setter keeps only whether a model was given; the getter then returns the owning
        /// table's GlobalModel, so names built from OwnerModel use that model's name.
        /// </summary>
        public Model OwnerModel { 
			get {
				if (_owningTable == null || !_ownedByModel)
					return null;
				return _owningTable.GlobalModel;
			}

			set {
				_ownedByModel = value != null; 
			}
		}

        public string Rule { get; set; }

        public object Context { get; set; }

		private VariableItem()
        {
        }

		/// <summary>
		/// Rebuilds FullName from Type and the owners. Unit and model cases need OwnerUnit,
		/// OwnerModel or OwnerConnector set, or they throw on null. An Undefined item keeps its
		/// FullName and NameSpace.
		/// </summary>
		public void Reconstruct() {
			// Each extra part is followed by "__", e.g. ["x"] gives "x__", placed just before the
			// symbol or model name.
			StringBuilder sb = new StringBuilder();
			foreach (var name in ExtraNamespace) {
				sb.Append(name);
				sb.Append("__");
			}
			switch (Type) {
				case VariableType.System:
					FullName = string.Format("{0}{1}{2}", "Sumo", "__", Symbol);
					break;
				case VariableType.Constant:
					FullName = string.Format("{0}{1}Constant{1}{2}", "Sumo", "__", Symbol);
					break;
				case VariableType.Debug:
					FullName = string.Format("{0}{1}Debug{1}{2}", "Sumo", "__", Symbol);
					break;
				case VariableType.PlantWide:
					FullName = string.Format("{0}{1}", "Sumo__Plant__", Symbol);
					break;
				// Example: unit full name "A..B", extra part "x" and symbol "T" give
				// "Sumo__Plant__A__B__x__T".
				case VariableType.Unit:
                    FullName = string.Format("{0}{1}{2}{3}{4}", "Sumo__Plant__", OwnerUnit.GetFullName().Replace("..", "__"),
						"__", sb, Symbol);
					break;
				case VariableType.Model:
					FullName = string.Format("{0}{1}{2}{3}{4}", "Sumo__Plant__", sb, HumanToAsciiConversion.Translate(OwnerModel.Name,
						"_"), "__", Symbol);
					break;
				case VariableType.Connector:
					// Example: owner unit "U", piped name "P" and symbol "T" give
					// "Sumo__Plant__U__<<P__T"; here the unit name is not passed through Replace.
					FullName = string.Format("{0}{1}__<<{2}__{3}", "Sumo__Plant__", OwnerConnector.Owner.GetFullName(),
						OwnerConnector.PipedName, Symbol);
					break;
				case VariableType.UnitModel:
                    // Example: unit "U", extra part "x", model "M" and symbol "T" give
                    // "Sumo__Plant__U__x__M__T".
                    FullName = string.Format("{0}{1}{2}{3}{4}{2}{5}", "Sumo__Plant__", OwnerUnit.GetFullName().Replace("..", "__"), 
						"__", sb,	
						HumanToAsciiConversion.Translate(OwnerModel.Name, "_"),
						Symbol);
					break;
				case VariableType.ConnectorModel:
					FullName = string.Format("{0}{1}__<<{2}__{3}__{4}", "Sumo__Plant__", OwnerConnector.Owner.GetFullName(),
						OwnerConnector.PipedName, HumanToAsciiConversion.Translate(OwnerModel.Name, "_"), Symbol);
					break;
				case VariableType.Undefined:
					// A path whose middle parts matched no unit, pipe, connector or model keeps
					// the name it was created with.
					return;
				default:
					throw new NotImplementedException(string.Format("This type of variable is not implemented: {0}\nOriginal name: {1}", Type.ToString(), FullName));
			}
            FullName = HumanToAsciiConversion.Translate(FullName, "_");
			// NameSpace is everything but the last Symbol.Length characters, e.g.
			// "Sumo__Plant__U__" for "Sumo__Plant__U__T".
			NameSpace = FullName.Substring(0, FullName.Length - Symbol.Length);
		}

		/// <summary>
		/// If the rebuilt name exists in the engine, the item binds to that variable and takes its
		/// FullName and the Symbol after its last "__"; otherwise the rebuilt name stays and
		/// ReferredVariable is unchanged.
		/// </summary>
		public void UpdateFromEngine(ProtoEngine engine) {
            Reconstruct();
			if (engine.Core.Variables.ContainsKey(FullName)) {
				ReferredVariable = engine.Core.Variables[FullName];
				FullName = ReferredVariable.FullName;
				int pos = FullName.LastIndexOf("__");
				if (pos >= 0)
					Symbol = FullName.Substring(pos + "__".Length);
			}
		}

		/// <summary>
		/// Exact match on CalculatedSumoName; pipe units are returned too, and the caller filters
		/// them out.
		/// </summary>
		private static ProcUnit LookForPU(WorkingTable table, string sumoname) {
            foreach (ProcUnit pu in table.Units.Values) {
                if (pu.CalculatedSumoName == sumoname)
                    return pu;
            }
            return null;
        }

        private static Pipe LookForPipe(WorkingTable table, string sumoname)
        {
            foreach (Pipe pi in table.Pipes.Values)
            {
                if (pi.CalculatedSumoName == sumoname)
                    return pi;
            }
            return null;
        }

        /// <summary>
        /// Only connectors of units whose sumo name starts the part are checked, and the
        /// connector's PipedName must then equal the whole part.
        /// </summary>
        private static Connector LookForConnector(WorkingTable table, string sumoname)
        {
            foreach (ProcUnit pu in table.Units.Values)
            {
                if (sumoname.StartsWith(pu.CalculatedSumoName))
                {
                    foreach (Connector conn in pu.Connectors)
                    {
                        if (conn.PipedName == sumoname)
                            return conn;
                    }
                }
            }
            return null;
        }

		public static VariableItem Create(ProtoEngine engine, WorkingTable table, string fullPath, int decimals = 0, object context = null) {

			// Empty entries are dropped, so doubled or leading separators add no parts, and a path
			// that is empty or made only of separators yields null.
			string[] sols = fullPath.Split(new string[] { "__" }, StringSplitOptions.RemoveEmptyEntries);

			if (sols == null || sols.Length == 0)
				return null;

			VariableItem ret = new VariableItem();
			bool success = true;
			ret.Table = table;
			ret._owningTable = table;
			ret.FullName = fullPath;
			ret.PreferredDecimals = decimals;
			ret.Context = context;
			// The engine variable is bound only on an exact match of the path as given.
			if (engine != null && engine.Core.Variables != null && engine.Core.Variables.ContainsKey(fullPath))
				ret.ReferredVariable = engine.Core.Variables[fullPath];

			// Symbol is the last part and NameSpace the path before it, e.g. "Sumo__Plant__T"
			// gives "T" and "Sumo__Plant__".
			ret.Symbol = sols[sols.Length - 1];
			ret.NameSpace = ret.FullName.Substring(0, ret.FullName.Length - ret.Symbol.Length);

			// The part count picks the kind: 2 parts give System, e.g. "Sumo__T", and 3 parts give
			// Constant, Debug or PlantWide by the second part; the first part is not checked.
			switch (sols.Length) {
				case (1):
					return null; //error, not allowed
				case (2):
					ret.Type = VariableType.System;
					return ret;
				case (3):
					switch (sols[1]) {
						case ("Constant"):
							ret.Type = VariableType.Constant;
							break;
						case ("Debug"):
							ret.Type = VariableType.Debug;
							break;
						default:
							ret.Type = VariableType.PlantWide;
							break;
					}
					return ret;
				// Parts 0 and 1 are skipped and the last is the symbol, so for
				// "Sumo__Plant__U__M__T" only "U" and "M" are examined.
				default:
					ret.Type = VariableType.Undefined;
					ret.OwnerUnit = null;
					ret.OwnerModel = null;
					ret.OwnerConnector = null;

					for(int i=2;i < sols.Length - 1; ++i)
                    {
						// Until an owner unit is found, each part is tried as a non-pipe unit,
						// then a pipe, then a connector; once a unit is set, later parts are only
						// tried as models.
						if(ret.OwnerUnit is null)
                        {
							ProcUnit pu = LookForPU(table, sols[i]);
							if (pu != null && !UnitPalette.Instance().IsPipeUnit(pu)) {
								// Reconstruct puts the unit before the extra parts, so a unit
								// found after them cannot be rebuilt in path order and the parse
								// is flagged.
								if (ret.ExtraNamespace.Count > 0)
									success = false;
								ret.OwnerUnit = pu;
								ret.Type = VariableType.Unit;
								continue;
							}

							Pipe pi = LookForPipe(table, sols[i]);
							if (pi != null) {
								// A pipe is recorded through its output connector, with that
								// connector's unit as owner.
								ret.OwnerUnit = pi.Output.Owner;
								ret.OwnerConnector = pi.Output;
								ret.Type = VariableType.Connector;
								continue;
							}

							Connector pin = LookForConnector(table, sols[i]);
							if (pin != null) {
								ret.OwnerUnit = pin.Owner;
								ret.OwnerConnector = pin;
								ret.Type = VariableType.Connector;
								continue;
							}
						}

						// A model found here replaces any model found for an earlier part. A part
						// that matches no model leaves OwnerModel as it was.
						Model mdl = ModelPalette.Instance().GetModel(sols[i]);
						if (mdl != null) {
							ret.OwnerModel = mdl;
							switch (ret.Type) {
								case VariableType.Unit:
									ret.Type = VariableType.UnitModel;
									break;
								case VariableType.Connector:
									ret.Type = VariableType.ConnectorModel;
									break;
								default:
									ret.Type = VariableType.Model;
									break;
							}
							continue;
						}

						// A part after a model would not rebuild in the same order, so the item is
						// flagged as not parsed.
						if (ret.OwnerModel == null)
							ret.ExtraNamespace.Add(sols[i]);
						else
							success = false;
					}
					break;
			}

			// A failed parse still returns the item, after broadcasting a warning.
			if (!success)
				TextBroadcaster.Broadcast(ret, new SumoMessage(SumoMessageCategory.Other, "Unable to parse " + ret.FullName + ", it may go blank at any time", "email this error message to support@vendor.example", BasicErrorTypes.Warning));
			return ret;
		}

		/// <summary>
		/// Builds "decorator (context)" from FormattedName and the owners, with extra parts
		/// appended to the unit name after "..".
		/// </summary>
		public string ComputeFormattedName(int arrayindex = -1) {
			string decorator = "";
			string senv = "";
			StringBuilder sb = new StringBuilder();
			foreach (string name in ExtraNamespace) {
				sb.Append("..");
				sb.Append(name);
			}

			decorator = FormattedName;

            switch (Type) {
                case VariableType.Connector:
                    // A connector with pipes shows the piped name; an unconnected one shows unit
                    // and connector names.
                    if (OwnerConnector.Pipes.Count > 0)
                        senv = string.Format("({0})", OwnerConnector.TranslatedPipedName);
                    else
                        senv = string.Format("({0} {1})", OwnerUnit.VisibleName, OwnerConnector.TranslatedName);
                    break;
                case VariableType.ConnectorModel:
                    if (OwnerConnector.Pipes.Count > 0)
                        senv = string.Format("({0} {1})", OwnerConnector.TranslatedPipedName, OwnerModel.Name);
                    else
                        senv = string.Format("({0} {1} {2})", OwnerUnit.VisibleName, OwnerConnector.TranslatedName, OwnerModel.Name);
                    break;
                case VariableType.Model:
                    senv = string.Format("({0})", OwnerModel.Name);
                    break;
                case VariableType.System:
                case VariableType.Constant:
                case VariableType.PlantWide:
                case VariableType.Debug:
                    senv = "";
                    break;
                case VariableType.Unit:
                    senv = string.Format("({0}{1})", OwnerUnit.VisibleName, sb);
                    break;
                case VariableType.UnitModel:
                    senv = string.Format("({0}{2} {1})", OwnerUnit.VisibleName, OwnerModel.Name, sb);
                    break;
                default:
                    senv = "";
                    break;
            }
			// Without an index, symbol "T" on unit "Tank" with extra part "x" gives "T (Tank..x)";
			// kinds without context leave a trailing space.
			if (arrayindex == -1)
				return string.Format("{0} {1}", decorator, senv);
            // Units with a "Biofilm" PU-level attribute keep the index as is, with 0 shown as the
            // translation of @TR_GUI_GENERAL_BULK, so 2 gives "#2"; other units show 2 as "#3".
            if (OwnerUnit != null && OwnerUnit.Attributes.PULevelAttributes.ContainsKey("Biofilm"))
                return string.Format("{0} {1} {2}", decorator, arrayindex > 0 ? "#" + arrayindex : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK"), senv);
            else
                return string.Format("{0} #{1} {2}", decorator, (arrayindex + 1), senv);
		}

		/// <summary>
		/// Builds a header label from the owners alone, without the formatted name; a negative
		/// index returns just that owner part.
		/// </summary>
		public string ComputeColumnName(int arrayindex = -1) {
			string suffix = string.Empty;
			StringBuilder sb = new StringBuilder();
			foreach (string name in ExtraNamespace) {
				sb.Append("..");
				sb.Append(name);
			}

			switch (Type) {
				case VariableType.System:
					suffix = "System";
					break;
				case VariableType.Constant:
					suffix = "Constant";
					break;
				case VariableType.Debug:
					suffix = "Debug";
					break;
				case VariableType.PlantWide:
					suffix = "Plant";
					break;
				case VariableType.Undefined:
					// The namespace without its trailing "__", e.g. "A__B__" gives "A__B";
					// NameSpace must be at least two characters long.
					suffix = NameSpace.Substring(0, NameSpace.Length - 2);
					break;
				case VariableType.Unit:
					suffix = OwnerUnit.VisibleName + sb.ToString();
					break;
				case VariableType.Connector:
					Connector oc = OwnerConnector;
					ProcUnit oo = oc.Owner;

					// With exactly one pipe, Context picks the end to name: this connector, the
					// pipe's other end, or otherwise the piped name; Context is compared by
					// reference.
					if (oc.Pipes.Count == 1)
                    {
						if(Context == oc)
							suffix = oo.VisibleName + " " + oc.TranslatedName;
						else if (Context == oc.Pipes[0].OtherConnector(oc))
                        {
							Connector oco = oc.Pipes[0].OtherConnector(oc);
							suffix = oco.Owner.VisibleName + " " + oco.TranslatedName;
                        }
						else
							suffix = oc.TranslatedPipedName;
					}
                        
					else
						suffix = oo.VisibleName + " " + oc.TranslatedName;
					break;
				case VariableType.UnitModel:
					ProcUnit uo = OwnerUnit;
					Model m = OwnerModel;
					suffix = uo.VisibleName + sb + " " + m.Name;
					break;
				case VariableType.ConnectorModel:
					Connector cm = OwnerConnector;
					ProcUnit om = cm.Owner;
					Model mm = OwnerModel;
					suffix = om.VisibleName + " " + cm.TranslatedPipedName + " " + mm.Name;
					break;
				case VariableType.Model:
					suffix = OwnerModel.Name;
					break;
			}

			if (arrayindex < 0)
				return suffix;

            // Numbering matches ComputeFormattedName: "Biofilm" units keep the index, others add
            // one.
            if (OwnerUnit != null && OwnerUnit.Attributes.PULevelAttributes.ContainsKey("Biofilm"))
                suffix = string.Format("{0} {1}", suffix, arrayindex > 0 ? "#" + arrayindex : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK"));
            else
                suffix = string.Format("{0} #{1}", suffix, (arrayindex + 1));

			return suffix;
		}
	}
}
