/*
 * Binds columns of tabular input data to model, unit or plantwide parameters, and picks a
 * process-unit prototype for a multi-unit owner from attribute-group selections. ParseTSVHeader
 * resolves a ".."-separated header into an owning model, an owning unit, a parameter symbol and an
 * optional array index. GetHostParameter, GetTSVHeader and GetCoreHeader then use that state to
 * find the bound parameter or rebuild a header. ModelBasedProcUnit checks each candidate unit
 * against the global model, filters the candidates through its ordered GUI groups and scores them.
 * Its selected group entries are saved with ObjectXML and restored with FromXML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;


using Sumo.Logic.Plants;

using Sumo.Plugins;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Logic.Models;

namespace Sumo.Logic.Plants {
  /// <summary>
  /// One column of input data plus its binding, which is an optional owning unit, an optional
  /// owning model and a parameter symbol, all resolved against the WorkingTable in WTable.
  /// </summary>
  class InputDataColumn {

    //
    // Required by all.
    //

    public WorkingTable WTable { get; set; }
    /// <summary>
    /// Identifier used as a key into WTable.Units; -1 means the column is not scoped to a unit.
    /// </summary>
    public int OwnerUnit { get; set; }
    public Model OwnerModel { get; set; }
    public UnitConverter.Conversion UnitConversion { get; set; }
    public string ParameterSymbol { get; set; }
    /// <summary>
    /// One-based element position parsed from a trailing "[n]" in the header; only meaningful when
    /// the symbol ends in "[]".
    /// </summary>
    public int ArrayIndex { get; set; }
    public List<double> Data { get; private set; }

    /// <summary>
    /// Set by ParseTSVHeader; its ToSymbol is the key under which the host parameter was found.
    /// </summary>
    public Sumo.Plugins.PUConverter.SymbolCompatibilty SymbolCompatibilty { get; private set; }

    public InputDataColumn() {
      Data = new List<double>();
      OwnerUnit = -1;
    }


    /// <summary>
    /// Looks up the bound parameter by scope. A column with both unit and model returns the unit's
    /// custom override of the model parameter. A unit-only column returns the unit's own parameter.
    /// A model-only column returns the model parameter, and a column with neither returns the
    /// plantwide parameter.
    /// </summary>
    public virtual Parameter GetHostParameter() {
      string symbol = ParameterSymbol;
      if (OwnerUnit != -1 && WTable.Units.ContainsKey(OwnerUnit)) {
        ProcUnit pu = WTable.Units[OwnerUnit];
        if (OwnerModel != null) {
          OwnerModel.EnsureLoaded();
          if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(symbol)) {
            Parameter param = OwnerModel.Parameters.ParameterBySymbol[symbol];
            // Only an override the unit actually holds is returned; the model's default parameter
            // is not a fallback here.
            if (pu.CustomParameters.ContainsKey(param))
              return pu.CustomParameters[param];
          }
        }
        else {
          if (pu.Parameters.ParameterBySymbol.ContainsKey(symbol))
            return pu.Parameters.ParameterBySymbol[symbol];
        }
        // A column whose unit exists never falls through to the model-only or plantwide lookups
        // below.
        return null;
      }
      else {
        // Reached when there is no owning unit or the identifier is no longer in WTable.Units.
        if (OwnerModel != null) {
          OwnerModel.EnsureLoaded();
          if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(symbol))
            return OwnerModel.Parameters.ParameterBySymbol[symbol];
        }
      }
      // Plantwide parameters are used only when the column has no unit and no model.
      if (OwnerUnit < 0 && OwnerModel == null && WTable.Plantwide.Parameters.ParameterBySymbol.ContainsKey(symbol)) {
        return WTable.Plantwide.Parameters.ParameterBySymbol[symbol];
      }
      return null;
    }

    /// <summary>
    /// Rejoins args from offset onward with the delimiter. args[offset] must exist; ParseTSVHeader
    /// stops its loop one short of the end, so it always does.
    /// </summary>
    private static string JoinUp(string[] args, int offset, string delimiter) {
      int i = offset;
      StringBuilder sb = new StringBuilder();
      sb.Append(args[i]);
      ++i;
      for (; i < args.Length; ++i) {
        sb.Append(delimiter);
        sb.Append(args[i]);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Example: "M..U1..P[3]" splits into M, U1 and "P[3]". M is taken as OwnerModel if the palette
    /// knows it, and U1 becomes OwnerUnit. The parameter becomes "P[]" with ArrayIndex 3. The
    /// returned parameter is null when no scope knows the symbol.
    /// </summary>
    public Parameter ParseTSVHeader(WorkingTable wtable, ProcUnit nameSpace, string header) {
      string[] splitter = new string[] {".."};
      // A non-null nameSpace presets the owning unit, so a leading unit name in the header is not
      // consumed later.
      OwnerUnit = nameSpace == null ? -1 : nameSpace.Identifier;
      WTable = wtable;

      string[] args = header.Split(splitter, StringSplitOptions.None);
      int i;
      // The last segment is never taken as a model or unit name, so at least one segment is left
      // for the parameter.
      for (i = 0; i < args.Length - 1; ++i) {
        if (OwnerModel == null) {
          Model mod = ModelPalette.Instance().GetModel(args[i]);
          if (mod != null) {
            OwnerModel = mod;
            continue;
          }
        }
        // Only one unit segment is consumed. Once a unit is set, the next segment that isn't a
        // model name starts the parameter.
        if (OwnerUnit != -1)
          break;
        ProcUnit pu = wtable.GetUnitByVisibleName(args[i]);
        if (pu == null)
          break;
        OwnerUnit = pu.Identifier;
      }
      // Everything left is rejoined with "..", so a symbol that itself contains ".." survives the
      // split.
      string param = JoinUp(args, i, "..");
      // Array
      if (param.EndsWith("]")) {
        int bracketIndex = param.IndexOf("[");
        if (bracketIndex >= 0) {
          try {
            // For "P[12]", bracketIndex is 1 and the substring starts at 2 with length 4-1-2...
            // the digits between the brackets, so "12" here, giving ArrayIndex 12 and param "P[]".
            ArrayIndex = SumoConverter.ToInt(param.Substring(bracketIndex + 1, param.Length - bracketIndex - 2));
            param = param.Substring(0, bracketIndex) + "[]";
          }
          catch (Exception ex) {
            // When conversion fails, param keeps its bracketed form and ArrayIndex keeps its
            // previous value.
            SumoLogger.LogException(ex);
          }
        }
      }

      Parameter hostParam = null;

      // The model is tried first. PUConverter.GetSymbol maps the header symbol to a symbol the
      // model knows, and the column stores the mapped symbol.
      if (OwnerModel != null) {
        OwnerModel.EnsureLoaded();
        SymbolCompatibilty = PluginList.PUConverter.GetSymbol(param, OwnerModel.Parameters.ParameterBySymbol);
        if (SymbolCompatibilty != null) {
          hostParam = OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol];
          ParameterSymbol = OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Symbol;
          UnitConversion = new UnitConverter.Conversion(OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, "", 1);
        }
      }
      // The unit's parameter table is updated through the unit expander before the unit is
      // searched.
      if (hostParam == null && OwnerUnit != -1) {
        ProcUnit pu = WTable.Units[OwnerUnit];
        WTable.Project.Environment.UnitExpander.UpdateUnitParameters(WTable, pu);
        SymbolCompatibilty = PluginList.PUConverter.GetSymbol(param, pu.Parameters.ParameterBySymbol);
        if (SymbolCompatibilty != null) {
          hostParam = pu.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol];
          ParameterSymbol = pu.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Symbol;
          UnitConversion = new UnitConverter.Conversion(pu.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, pu.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, "", 1);
        }
      }
      // Compared by reference, so only the exact plantwide unit object reaches the plantwide
      // lookup. The key test and the lookup both use the parsed parameter.
      if (hostParam == null && (object)nameSpace == (object)WTable.Plantwide) {
        WTable.Project.Environment.UnitExpander.UpdatePlantwideParameters(WTable);
        if (WTable.Plantwide.Parameters.ParameterBySymbol.ContainsKey(param)) {
          hostParam = WTable.Plantwide.Parameters.ParameterBySymbol[param];
          OwnerUnit = -1;
          OwnerModel = null;
          SymbolCompatibilty = new Sumo.Plugins.PUConverter.SymbolCompatibilty(param, param, "", "");
          ParameterSymbol = WTable.Plantwide.Parameters.ParameterBySymbol[param].Symbol;
          UnitConversion = new UnitConverter.Conversion(WTable.Plantwide.Parameters.ParameterBySymbol[param].Unit, WTable.Plantwide.Parameters.ParameterBySymbol[param].Unit, "", 1);
        }
      }

      // On success, ParameterSymbol, UnitConversion and SymbolCompatibilty all describe the
      // matched parameter, and UnitConversion is built from that parameter's unit on both sides.
      return hostParam;
    }

    //
    // Virtual
    //

    public virtual string GetTSVHeader(string nameSpace) {
      // Rebuilds a header in the form "Unit..Model..Symbol" with only the parts that apply. It
      // returns "" when the unit, model or symbol no longer resolves.
      string coreName = "";
      string symName = "";
      if (OwnerUnit != -1) {
        if (WTable.Units.ContainsKey(OwnerUnit)) {
          ProcUnit pu = WTable.Units[OwnerUnit];
          coreName += pu.VisibleName + "..";
          if (OwnerModel == null) {
            if (pu.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol)) {
              symName = pu.Parameters.ParameterBySymbol[ParameterSymbol].Symbol;
            }
            else
              return "";
          }
        }
        else
          return "";
      }
      if (OwnerModel != null) {
        // Only the table's global model is accepted, compared by reference; any other model gives
        // an empty header.
        if ((object)OwnerModel == (object)WTable.GlobalModel) {
          coreName += OwnerModel.Name + "..";
          if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol)) {
            symName = OwnerModel.Parameters.ParameterBySymbol[ParameterSymbol].Symbol;
          }
          else
            return "";
        }
        else
          return "";
      }
      // Plantwide columns produce the bare symbol with no prefix.
      if (OwnerModel == null && OwnerUnit == -1) {
        if (WTable.Plantwide.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol)) {
          symName = ParameterSymbol;
        }
        else
          return "";
      }
      // Flatten
      if (symName.EndsWith("[]")) {
        symName = symName.Replace("[]", string.Format("[{0}]", ArrayIndex)); // ArrayIndex is one based.
      }
      coreName += symName;
      if (!string.IsNullOrEmpty(nameSpace)) {
        // Removes every occurrence of "nameSpace..", so a column read with a namespace is written
        // back without the unit prefix.
        coreName = coreName.Replace(nameSpace + "..", "");
      }
      return coreName;
    }

    /// <summary>
    /// Builds the internal name "Sumo__Plant__", then the unit's CalculatedSumoName and "__" for
    /// non-plantwide units, then "param__" and the symbol, with the model name before it for
    /// global-model columns. It returns "" when the symbol does not resolve.
    /// </summary>
    public virtual string GetCoreHeader() {
      string header = "Sumo__Plant__";
      string pName = ParameterSymbol;
      // For a plantwide unit, or for no unit, the unit segment and the unit symbol check are both
      // skipped.
      if (WTable.Units.ContainsKey(OwnerUnit)) {
        if (!WTable.IsPlantwide(WTable.Units[OwnerUnit])) {
          ProcUnit pu = WTable.Units[OwnerUnit];
          header += pu.CalculatedSumoName + "__";
          if (OwnerModel == null) {
            if (!pu.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol))
              return "";
          }
        }
      }
      if (OwnerModel != null) {
        // As in GetTSVHeader, only the global model is accepted, and its name becomes part of
        // pName.
        if ((object)OwnerModel == (object)WTable.GlobalModel) {
          if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol)) {
            pName = OwnerModel.Name + "__" + OwnerModel.Parameters.ParameterBySymbol[ParameterSymbol].Symbol;
          }
          else
            return "";
        }
        else
          return "";
      }
      header += "param__" + pName;
      // Array
      header = HumanToAsciiConversion.Translate(header, "_");
      // The core index is zero-based. For example, ArrayIndex 3 becomes "(2)".
      int tableIndex = ArrayIndex - 1;
      if (pName.EndsWith("[]")) {
        // Attach Bio Filter index offset if needed
        if (OwnerUnit != -1) {
          // Units marked with the Biofilm attribute shift the index up by one, so ArrayIndex 3
          // becomes "(3)".
          if (WTable.Units[OwnerUnit].Attributes.GetAttributeValue("Biofilm") == AttributePresent.True) {
            ++tableIndex;
          }
        }
        // The index is appended after the ASCII translation, so the parentheses are kept.
        header += string.Format("({0})", tableIndex);
      }
      return header;
    }
  }


  /// <summary>
  /// Fixed time column, whose values are in days with a "d" to "d" conversion. It has fixed headers
  /// and no host parameter.
  /// </summary>
  class InputDataTimeColumn : InputDataColumn {

    public InputDataTimeColumn() {
      ParameterSymbol = "Time";
      UnitConversion = UnitConverter.MasterInstance.GetConversion("d", "d");
    }

    public override string GetTSVHeader(string nameSpace) {
      return "Time";
    }

    public override string GetCoreHeader() {
      return "Sumo__Time";
    }

    public override Parameter GetHostParameter() {
      return null;
    }
  }

  /// <summary>
  /// Chooses which of Owner.ProcessUnits represents the owner under the current global model, based
  /// on the entry selected in each GUI attribute group.
  /// </summary>
  class ModelBasedProcUnit {
    //
    // Inverted options
    //

    public MultiProcessUnit Owner { get; set; }
    /// <summary>
    /// Groups keyed by name; each group's Selected entry is the user's choice and is what ObjectXML
    /// saves.
    /// </summary>
    public Dictionary<string, AttributeGroup> GUIGroups { get; private set; }
    /// <summary>
    /// Fallback unit returned when no candidate survives the group filtering.
    /// </summary>
    public ProcUnit BlackSheep { get; set; }
    /// <summary>
    /// Order in which groups filter candidates. The first key also holds the shared default values.
    /// </summary>
    public List<string> OrderedGroupKeys { get; private set; }
    public ModelBasedProcUnit(MultiProcessUnit owner) {
      Owner = owner;
      GUIGroups = new Dictionary<string, AttributeGroup>();
      OrderedGroupKeys = new List<string>();
    }
    //
    // Unordered stuff
    //

    public bool IsValidModelForUnit(WorkingTable table, ProcUnit pu, out Dictionary<string, Attribute<string>> expandedHandling) {
      // An empty or null message from IsValidModelForUnit_String means the unit is valid.
      return string.IsNullOrEmpty(IsValidModelForUnit_String(table, pu, out expandedHandling));
    }
    /// <summary>
    /// Returns null when the unit fits the global model, otherwise a message naming the first
    /// failed check. expandedHandling is filled by the expansion step, so an early attribute
    /// failure leaves it empty.
    /// </summary>
    public string IsValidModelForUnit_String(WorkingTable table, ProcUnit pu, out Dictionary<string, Attribute<string>> expandedHandling) {
      expandedHandling = new Dictionary<string, Attribute<string>>();
      Model model = table.GlobalModel;
      // Check PU level attribute rules against the global attributes, and also
      // allow for the unit having attributes that the model doesn't support, if the attribute isn't required
      foreach (KeyValuePair<string, Attribute<bool>> requirement in pu.Attributes.PULevelAttributes) {
        // A required PU-level attribute must equal the global attribute. A missing global
        // attribute is tolerated only when Rule_IfExists is set.
        if (requirement.Value.Rule_Required) {
          if (!table.GlobalAttributes.ContainsKey(requirement.Key)) {
            if (!requirement.Value.Rule_IfExists)
              return string.Format("PU select '{0}' for '{1}' is invalid: {2} is not present in model", pu.Shared.CompName, model.Name, requirement.Key);
            continue;
          }
          if (requirement.Value.Value != table.GlobalAttributes[requirement.Key].Value)
            return string.Format("PU select '{0}' for '{1}' is invalid: {2} is required to be {3} not {4}", pu.Shared.CompName, model.Name, requirement.Key, requirement.Value, table.GlobalAttributes[requirement.Key].Value);
        }
      }
      foreach (KeyValuePair<string, Attribute<string>> pair in pu.Attributes.CustomSVHandling) {
        // Do attribute expansions, even reverse ones Q -> V1 'Q1': V1:Q1 - because we need it.
        ProcessCodeReader.SumoCode[] expanded = table.Project.Environment.UnitExpander.ExpandExpression(pair.Value.Symbol, table, pu).ToArray();
        foreach (ProcessCodeReader.SumoCode expandCode in expanded) {
          string symbol = expandCode.GetProperty("Symbol");
          Attribute<string> attribute = new Attribute<string>(symbol, pair.Value.Name, pair.Value.Value);
          expandedHandling[symbol] = attribute;
          expandedHandling[symbol].Rule_Constant = pair.Value.Rule_Constant;
          // Expanded symbols that differ from the written one become optional, so an expansion the
          // model lacks does not invalidate the unit.
          expandedHandling[symbol].Rule_IfExists = pair.Value.Symbol != symbol || pair.Value.Rule_IfExists;
          expandedHandling[symbol].Rule_Required = pair.Value.Rule_Required;
        }
      }
      foreach (KeyValuePair<string, Attribute<string>> pair in expandedHandling) { 
        bool isSVSymbol = model.StateVariables.SVFromSumoSymbol.ContainsKey(pair.Key);
        // A symbol that is not optional must be a state variable of the model.
        if (!pair.Value.Rule_IfExists && !isSVSymbol)
          return string.Format("PU select '{0}' for '{1}' is invalid: {2} is not present in model", pu.Shared.CompName, model.Name, pair.Key);

        // Required handling is compared with the state variable's current handling as an exact,
        // case-sensitive string match.
        if (isSVSymbol && pair.Value.Rule_Required) {
          string handling = model.StateVariables.SVFromSumoSymbol[pair.Key].CurrentHandling(table);
          if (handling != pair.Value.Value)
            return string.Format("PU select '{0}' for '{1}' is invalid: {2} is required from model to be {3}, but it's {4}", pu.Shared.CompName, model.Name, pair.Key, pair.Value.Value, handling);
        }
      }

      // A non-empty ValidModels list acts as an allow list and takes precedence. Otherwise
      // InvalidModels acts as a deny list.
      if (pu.Shared.ValidModels.Count > 0) {
        if (!pu.Shared.ValidModels.Contains(model.Name)) {
          return string.Format("PU select '{0}' for '{1}' is invalid: Valid model cell", pu.Shared.CompName, model.Name);
        }
        return null;
      }
      if (!pu.Shared.InvalidModels.Contains(model.Name))
        return null;
      return string.Format("PU select '{0}' for '{1}' is invalid: Invalid model cell", pu.Shared.CompName, model.Name);
    }

    /// <summary>
    /// Returns the chosen unit and its expanded handling. It sets the Used flags on group entries
    /// and may change each group's Selected entry, which changes what ObjectXML later writes.
    /// </summary>
    public ProcUnit ChoosePrototype(WorkingTable table, out Dictionary<string, Attribute<string>> expandedHandling) {
      // Without groups there is no choice, and only the default prototype's validity is recorded.
      if (GUIGroups.Count < 1) {
        Owner.DefaultPrototype.IsValidForModel = IsValidModelForUnit(table, Owner.DefaultPrototype, out expandedHandling);
        return Owner.DefaultPrototype;
      }

      Model model = table.GlobalModel;

      // The BlackSheep is an planned candidate, in case no other candidate was found.
      Dictionary<ProcUnit, int> priorityCount = new Dictionary<ProcUnit, int>();
      List<ProcUnit> eligibleUnits = new List<ProcUnit>();
      List<ProcUnit> nextEligibleUnits = new List<ProcUnit>();
      expandedHandling = new Dictionary<string, Attribute<string>>();
      Dictionary<ProcUnit, Dictionary<string, Attribute<string>>> unitExpandedHandling = new Dictionary<ProcUnit, Dictionary<string, Attribute<string>>>();

      // If we have options then we need to pick one, otherwise just use the black sheep.
      for (int i = 0; i < OrderedGroupKeys.Count; ++i)
        foreach (KeyValuePair<string, AttributeGroupEntry> pair in GUIGroups[OrderedGroupKeys[i]].Values)
          pair.Value.Used = false;

      // Used refers to eligibility, both on every GUIGroup and their default values in the group.
      // On the first group because there's only one set of defaults.
      AttributeGroup spreadsheetGroup = GUIGroups[OrderedGroupKeys[0]];
      // Candidates must be valid for the model and carry attribute groups. Each group entry a
      // candidate lists must exist in the matching GUI group, because it is indexed there
      // directly.
      foreach (ProcUnit pu in Owner.ProcessUnits) {
        Dictionary<string, Attribute<string>> unitHandling;
        if (!IsValidModelForUnit(table, pu, out unitHandling))
          continue;
        if (pu.Attributes.AttributeGroups.Count <= 0)
          continue;

        // Mark the unit for hand off for later processing
        unitExpandedHandling[pu] = unitHandling;
        eligibleUnits.Add(pu);
        priorityCount[pu] = 0;
        // Also mark the default parametrized toggles for retaining, because at least one unit requires it.
        foreach (KeyValuePair<string, AttributeGroupEntry> pair in pu.Attributes.AttributeGroups[OrderedGroupKeys[0]].Values) {
          // Marks the first group's entries offered by any valid candidate, so the first group can
          // fall back to them.
          spreadsheetGroup.Values[pair.Key].Used = true;
        }
      }

      // In this case expandedHandling stays empty.
      if (eligibleUnits.Count == 0) {
        return BlackSheep;
      }

      if (OrderedGroupKeys.Count > 0) {
        // Mark any use of possible next group's attributes
        string nextGroupKey = OrderedGroupKeys[0];
        foreach (ProcUnit pu in eligibleUnits) {
          // Mark toggles from the GUI groups.
          AttributeGroup nextGroup = GUIGroups[nextGroupKey];
          foreach (KeyValuePair<string, AttributeGroupEntry> pair in pu.Attributes.AttributeGroups[nextGroupKey].Values) {
            nextGroup.Values[pair.Key].Used = true;
          }
        }

        // Chose the appropriate form for each group, and keep track of them.
        // If none can be chosen, then use the black sheep.
        for (int i = 0; i < OrderedGroupKeys.Count; ++i) {
          // Set up the group to get default values, before filtering units.
          string key = OrderedGroupKeys[i];
          nextGroupKey = i < OrderedGroupKeys.Count - 1 ? OrderedGroupKeys[i + 1] : null;
          AttributeGroup group = GUIGroups[key];
          // A Selected entry that no remaining candidate offers is replaced by the first Used
          // entry in dictionary order. If none is Used, it stays as it is.
          if (!group.Selected.Used) {
            foreach (KeyValuePair<string, AttributeGroupEntry> value in group.Values) {
              if (value.Value.Used) {
                group.Selected = value.Value;
                break;
              }
            }
          }

          // Grab only the defaults from the group available in units up to now.
          foreach (ProcUnit pu in eligibleUnits) {
            // Only candidates offering the selected entry survive, and the entry's priority is
            // added to their score.
            if (pu.Attributes.AttributeGroups.ContainsKey(key) && pu.Attributes.AttributeGroups[key].Values.ContainsKey(group.Selected.Symbol)) {
              nextEligibleUnits.Add(pu);
              priorityCount[pu] += pu.Attributes.AttributeGroups[key].Values[group.Selected.Symbol].Priority;

              // Only survivors mark the next group's entries, so the next group's fallback choice
              // is limited to what they offer.
              if (nextGroupKey != null) {
                // Mark toggles from the GUI groups.
                AttributeGroup nextGroup = GUIGroups[nextGroupKey];
                foreach (KeyValuePair<string, AttributeGroupEntry> pair in pu.Attributes.AttributeGroups[nextGroupKey].Values) {
                  nextGroup.Values[pair.Key].Used = true;
                }
              }
            }
          }
          // Next group, use only eligible values.
          eligibleUnits = nextEligibleUnits;
          nextEligibleUnits = new List<ProcUnit>();
        }
      }

      ProcUnit winner = BlackSheep;
      // Score is the summed priority minus 1/n for each mismatched handling, where n is the unit's
      // handling count. With priority 5, n = 4 and two mismatches, the score is 4.5. Ties keep the
      // earlier unit.
      double bestScore = double.MinValue;
      foreach (ProcUnit pu in eligibleUnits) {
        double score = priorityCount[pu];
        foreach (KeyValuePair<string, Attribute<string>> handling in unitExpandedHandling[pu])
          if (model.StateVariables.SVFromSumoSymbol.ContainsKey(handling.Key)) {
            string svMethod = model.StateVariables.SVFromSumoSymbol[handling.Key].CurrentHandling(table).ToLowerInvariant();
            if (svMethod != handling.Value.Value.ToLowerInvariant())
              score -= 1.0 / unitExpandedHandling[pu].Count;
          }
        if (score > bestScore) {
          bestScore = score;
          winner = pu;
        }
      }
      // If no candidate survives, winner is BlackSheep. Its handling is returned only if it was
      // one of the valid candidates.
      if (unitExpandedHandling.ContainsKey(winner))
        expandedHandling = unitExpandedHandling[winner];
      return winner;
    }

    /// <summary>
    /// Restores each group's Selected entry from the child nodes written by ObjectXML. Group names
    /// are matched exactly, then case-insensitively, and unknown groups are skipped.
    /// </summary>
    public bool FromXML(System.Xml.XmlNode node) {
      bool found = true;
      foreach (System.Xml.XmlNode groupNode in node.ChildNodes) {
        string key = ProjectXmlHelper.ReadParamString(groupNode, "name", "");
        // found is cleared by an unmatched group or value key and set again only by a
        // case-insensitive group match; exact matches leave it unchanged.
        if (!GUIGroups.ContainsKey(key)) {
          found = false;
          key = key.ToLowerInvariant();
          foreach (string testKey in GUIGroups.Keys) {
            if (testKey.ToLowerInvariant() == key) {
              key = testKey;
              found = true;
              break;
            }
          }
          if (!found) {
            continue;
          }
        }
        AttributeGroup group = GUIGroups[key];
        foreach (System.Xml.XmlNode valueStore in groupNode.ChildNodes) {
          string valueKey = ProjectXmlHelper.ReadParamString(valueStore, "key", "");
          // Any child node with a "key" value is read, and unknown keys leave the current
          // selection in place.
          if (!group.Values.ContainsKey(valueKey)) {
            found = false;
            continue;
          }
          // If several children match, the last one wins.
          group.Selected = group.Values[valueKey];
        }
      }
      return found;
    }

    /// <summary>
    /// Writes one group element per GUI group, holding a single "active" element with the selected
    /// entry's symbol. This is the layout FromXML reads back.
    /// </summary>
    public void ObjectXML(IStringBuilder sbuilder, string tab) {
      sbuilder.Append(tab);
      ProjectXmlHelper.StartXmlTag(sbuilder, "options");
      sbuilder.Append(">\n");
      foreach (KeyValuePair<string, AttributeGroup> pair in GUIGroups) {
        sbuilder.Append(tab + "  ");
        ProjectXmlHelper.StartXmlTag(sbuilder, "group");
        ProjectXmlHelper.AddXmlParam(sbuilder, "name", pair.Key);
        sbuilder.Append(">\n");
        sbuilder.Append(tab + "    ");
        ProjectXmlHelper.StartXmlTag(sbuilder, "active");
        ProjectXmlHelper.AddXmlParam(sbuilder, "key", pair.Value.Selected.Symbol);
        sbuilder.Append("/>\n");
        sbuilder.Append(tab + "  ");
        ProjectXmlHelper.CloseXmlTag(sbuilder, "group");
      }
      sbuilder.Append(tab);
      ProjectXmlHelper.CloseXmlTag(sbuilder, "options");
    }

    /// <summary>
    /// Groups are copied through AttributeGroup.Clone and the key order is copied entry by entry.
    /// </summary>
    public ModelBasedProcUnit Clone() {
      ModelBasedProcUnit mbpu = new ModelBasedProcUnit(Owner);
      foreach (KeyValuePair<string, AttributeGroup> pair in GUIGroups) {
        mbpu.GUIGroups.Add(pair.Key, pair.Value.Clone());
      }
      foreach (string key in OrderedGroupKeys) {
        mbpu.OrderedGroupKeys.Add(key);
      }
      // Owner and BlackSheep are shared with the source, not cloned.
      mbpu.BlackSheep = BlackSheep;

      return mbpu;
    }
  }
}
