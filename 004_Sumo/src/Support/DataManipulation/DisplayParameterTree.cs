using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// The variable tree browsed by the output setup tree, the pop-ups and the equations.
    /// FillInfo builds it from the plant (units, their ports, the process code's Display tables,
    /// the parameters) and the system code; FillRawInfo builds it from the engine's variable
    /// names, one level per "__" namespace part. QuickJump maps units and connectors to their
    /// nodes.
    /// </summary>
    class DisplayParameterTree
    {
        public DisplayParameterTree()
        {
            Root = new DisplayTreeNode();
            Root.Category = DisplayNodeType.MajorCategory;
            Root.FormattedName = "Sumo";
            Root.FullName = "Sumo";
            QuickJump = new Dictionary<object, DisplayTreeNode>();
        }

        public DisplayTreeNode Root { get; private set; }

        public Dictionary<object, DisplayTreeNode> QuickJump { get; private set; }

        /// <summary>
        /// When set, the names of the tree are given to the engine's variables, so charts and
        /// tables show them instead of the bare symbols.
        /// </summary>
        public bool DefineVariableNames { get; set; }

        #region Filling

        /// <summary>
        /// Plant (plant-wide node first, then the units with their ports and tables) and System
        /// (constants and settings of the system code).
        /// </summary>
        public void FillInfo(WorkingTable table, ISystemCode systemcode)
        {
            Root.Children.Clear();
            QuickJump.Clear();

            DisplayTreeNode plant = AddNode(Root, DisplayNodeType.MajorCategory, Translate("Plant"), "Sumo__Plant");

            // The plant-wide node is added even without unit -1; it then has no tag, QuickJump
            // entry or parameters, and Finalize drops it as an empty MinorCategory.
            ProcUnit pw = table.Units.ContainsKey(-1) ? table.Plantwide : null;
            DisplayTreeNode pwnode = AddNode(plant, DisplayNodeType.MinorCategory, Translate("Plant-wide"), "Sumo__Plant");
            if (pw != null)
            {
                pwnode.Tag = pw;
                QuickJump[pw] = pwnode;
                AddParameterTable(pwnode, pw.Parameters, p => "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(p.Symbol, "_"));
            }

            // IsShownUnit leaves out negative identifiers, so the plant-wide unit (-1) is not
            // listed twice, and it leaves out hidden multi-unit types. Units are listed by name,
            // ignoring case.
            foreach (ProcUnit pu in table.Units.Values.Where(IsShownUnit).OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase))
            {
                DisplayTreeNode unode = AddNode(plant, DisplayNodeType.ProcUnit, pu.VisibleName, HumanToAsciiConversion.SumoName(pu));
                unode.Tag = pu;
                QuickJump[pu] = unode;

                IList<SumoCode> rules = GetDisplaySheet(table, pu);
                // Rules with an empty "$info" or "Location(Unit)" go to the unit, and
                // "Location(<port>)" goes to that port. A rule with any other "$info" is shown
                // nowhere.
                AddDisplayTables(table, unode, rules.Where(r => IsUnitLocation(r.GetProperty("$info"))).ToList(), pu, null);

                foreach (Connector c in pu.Connectors)
                {
                    string location = string.Format("Location({0})", c.OriginalName);
                    var conrules = rules.Where(r => r.GetProperty("$info") == location).ToList();
                    // A port without its own tables jumps to its unit.
                    if (conrules.Count == 0)
                    {
                        QuickJump[c] = unode;
                        continue;
                    }
                    DisplayTreeNode cnode = AddNode(unode, c.Pipes.Count > 0 ? DisplayNodeType.Pipe : DisplayNodeType.Port,
                        c.Pipes.Count > 0 ? c.TranslatedPipedName : c.TranslatedName, HumanToAsciiConversion.SumoName(c));
                    cnode.Tag = c;
                    QuickJump[c] = cnode;
                    AddDisplayTables(table, cnode, conrules, pu, c);
                }

                if (pu.Parameters != null)
                    AddParameterTable(unode, pu.Parameters, p => HumanToAsciiConversion.SumoName(pu, p.Symbol, true));
            }

            if (systemcode != null)
            {
                DisplayTreeNode system = AddNode(Root, DisplayNodeType.MajorCategory, Translate("System"), "Sumo");
                if (systemcode.Constants != null)
                    AddParameterTable(system, systemcode.Constants, p => "Sumo__Constant__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), Translate("Constants"));
                if (systemcode.Settings != null)
                    AddParameterTable(system, systemcode.Settings, p => "Sumo__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), Translate("Settings"));
            }

            // Names go only to engine variables whose name equals a node's FullName; the others
            // keep theirs.
            if (DefineVariableNames && table.Project != null)
                DefineNames(Root, table.Project.Engine);
        }

        /// <summary>
        /// Every engine variable, grouped by the "__" parts of its name. Namespaces that are a
        /// unit or a port are tagged with it and reachable through QuickJump.
        /// </summary>
        public void FillRawInfo(ProtoEngine engine, WorkingTable table)
        {
            Root.Children.Clear();
            QuickJump.Clear();
            if (engine == null || engine.Core == null || engine.Variables == null)
                return;

            var owners = new Dictionary<string, object>();
            if (table != null)
            {
                // Unit names are set unconditionally, so they win over a same-named port of an
                // earlier unit. Among ports, the first one met wins.
                foreach (ProcUnit pu in table.Units.Values.Where(u => u.Identifier >= 0))
                {
                    owners[HumanToAsciiConversion.SumoName(pu)] = pu;
                    foreach (Connector c in pu.Connectors)
                    {
                        string cname = HumanToAsciiConversion.SumoName(c);
                        if (!owners.ContainsKey(cname))
                            owners[cname] = c;
                    }
                }
            }

            var groups = new Dictionary<string, DisplayTreeNode>();
            // Ordinal order adds the groups and variables in sorted order.
            foreach (string name in engine.Variables.Keys.OrderBy(k => k, StringComparer.Ordinal))
            {
                // Example: "Sumo__Plant__Feed__Q" gives the group "Sumo__Plant" (shown as Plant)
                // under Root, the group "Sumo__Plant__Feed" (shown as Feed) inside it, and the
                // variable Q. The first part gets no node, and a one-part name hangs from Root.
                string[] parts = name.Split(new string[] { "__" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                DisplayTreeNode parent = Root;
                string prefix = parts[0];
                for (int i = 1; i < parts.Length - 1; i++)
                {
                    prefix = prefix + "__" + parts[i];
                    DisplayTreeNode g;
                    if (!groups.TryGetValue(prefix, out g))
                    {
                        g = AddNode(parent, DisplayNodeType.MinorCategory, parts[i], prefix);
                        object owner;
                        if (owners.TryGetValue(prefix, out owner))
                        {
                            g.Tag = owner;
                            // A group that is a unit or a port takes that category, so Prune never
                            // drops it.
                            g.Category = owner is ProcUnit ? DisplayNodeType.ProcUnit : DisplayNodeType.Port;
                            QuickJump[owner] = g;
                        }
                        groups[prefix] = g;
                    }
                    parent = g;
                }
                Variable v = engine.Variables[name];
                // The engine's formatted name is shown only when DefineVariableNames is set;
                // otherwise the last name part is shown.
                DisplayTreeNode vn = AddNode(parent, DisplayNodeType.Variable, DefineVariableNames && v != null && !string.IsNullOrEmpty(v.FormattedName) ? v.FormattedName : parts[parts.Length - 1], name);
                vn.Symbol = parts[parts.Length - 1];
            }
        }

        /// <summary>
        /// Adds the rows of process code display tables under parent, one Table node per "$name"
        /// in the order met. A row's "Symbol" is the unit's; in a port's table it may leave out
        /// the port prefix ("port..").
        /// </summary>
        public void AddDisplayTables(WorkingTable table, DisplayTreeNode parent, List<SumoCode> rules, ProcUnit pu, Connector conn)
        {
            var tables = new Dictionary<string, DisplayTreeNode>();
            foreach (SumoCode rule in rules)
            {
                string symbol = rule.GetProperty("Symbol");
                if (string.IsNullOrWhiteSpace(symbol))
                    continue;
                // Rules without "$name" share one table.
                string tname = rule.GetProperty("$name") ?? "";
                DisplayTreeNode tnode;
                if (!tables.TryGetValue(tname, out tnode))
                {
                    // Table nodes take their parent's FullName, so tables add no level to the
                    // variable names.
                    tnode = AddNode(parent, DisplayNodeType.Table, Translate(tname), parent.FullName);
                    tables[tname] = tnode;
                }

                string local = symbol;
                // Example: in the table of port "in", the symbol "Q" becomes "in..Q", while
                // "in..Q" is kept as it is. The node's Symbol stays as written in the rule.
                if (conn != null && !local.StartsWith(conn.OriginalName + ".."))
                    local = conn.OriginalName + ".." + local;

                string name = rule.GetProperty("Name");
                DisplayTreeNode vn = AddNode(tnode, DisplayNodeType.Variable, string.IsNullOrWhiteSpace(name) ? symbol : Translate(name), HumanToAsciiConversion.SumoName(pu, local, false));
                vn.Symbol = symbol;
                vn.Rule = rule.GetProperty("Rule") ?? "";
                int decimals;
                // A missing or non-integer "Decimals" leaves the node's default.
                if (int.TryParse(rule.GetProperty("Decimals"), out decimals))
                    vn.Decimals = decimals;
            }
        }

        /// <summary>
        /// Keeps the variables that the loaded model has, and drops the tables and groups left
        /// empty by that.
        /// </summary>
        public void Finalize(ProtoEngine engine)
        {
            Dictionary<string, Variable> vars = (engine != null && engine.Core != null) ? engine.Variables : null;
            // Without a loaded core nothing is pruned and no names are given.
            if (vars == null)
                return;
            Prune(Root, vars);
            if (DefineVariableNames)
                DefineNames(Root, engine);
        }

        #endregion

        #region Helpers

        private bool Prune(DisplayTreeNode node, Dictionary<string, Variable> vars)
        {
            if (node.Category == DisplayNodeType.Variable)
                return vars.ContainsKey(node.FullName);
            node.Children.RemoveAll(c => !Prune(c, vars));
            // Empty Table and MinorCategory nodes are removed. MajorCategory, ProcUnit, Port and
            // Pipe nodes stay even when empty.
            return node.Children.Count > 0 || (node.Category != DisplayNodeType.Table && node.Category != DisplayNodeType.MinorCategory);
        }

        private void DefineNames(DisplayTreeNode node, ProtoEngine engine)
        {
            if (engine == null || engine.Core == null || engine.Variables == null)
                return;
            if (node.Category == DisplayNodeType.Variable)
            {
                Variable v;
                if (!string.IsNullOrEmpty(node.FormattedName) && engine.Variables.TryGetValue(node.FullName, out v) && v != null)
                    v.FormattedName = node.FormattedName;
                return;
            }
            foreach (DisplayTreeNode child in node.Children)
                DefineNames(child, engine);
        }

        private void AddParameterTable(DisplayTreeNode parent, ParameterCollection parameters, Func<Parameter, string> fullname, string title = null)
        {
            // An empty collection adds no table, so no empty Parameters node appears.
            if (parameters == null || parameters.ParameterBySymbol.Count == 0)
                return;
            DisplayTreeNode tnode = AddNode(parent, DisplayNodeType.Table, title ?? Translate("Parameters"), parent.FullName);
            foreach (Parameter p in parameters.ParameterBySymbol.Values)
            {
                DisplayTreeNode vn = AddNode(tnode, DisplayNodeType.Variable, string.IsNullOrWhiteSpace(p.Name) ? p.Symbol : p.Name, fullname(p));
                vn.Symbol = p.Symbol;
                vn.Decimals = p.Decimals;
                vn.Rule = p.Rule ?? "";
            }
        }

        private IList<SumoCode> GetDisplaySheet(WorkingTable table, ProcUnit pu)
        {
            try
            {
                // A project without an environment or unit expander gives an empty sheet, as a
                // failed expansion does.
                if (table.Project != null && table.Project.Environment != null && table.Project.Environment.UnitExpander != null)
                    return table.Project.Environment.UnitExpander.GetSheet(table, pu, "Display");
            }
            catch (Exception ex)
            {
                // A unit whose process code cannot be expanded is listed without display tables.
                SumoLogger.LogException(ex);
            }
            return new List<SumoCode>();
        }

        private static bool IsShownUnit(ProcUnit pu)
        {
            if (pu.Identifier < 0)
                return false;
            return pu.Shared == null || pu.Shared.MultiPU == null || pu.Shared.MultiPU.ProcUnitType != ProcUnitType.Hidden;
        }

        private static bool IsUnitLocation(string info)
        {
            return string.IsNullOrWhiteSpace(info) || info == "Location(Unit)";
        }

        private static DisplayTreeNode AddNode(DisplayTreeNode parent, DisplayNodeType category, string formattedname, string fullname)
        {
            var n = new DisplayTreeNode();
            n.Category = category;
            n.FormattedName = formattedname ?? "";
            n.FullName = fullname ?? "";
            n.Parent = parent;
            parent.Children.Add(n);
            return n;
        }

        private static string Translate(string entry)
        {
            // The entry itself is the default, so an untranslated entry shows as written.
            return LanguageSupport.Instance().TranslateEntryWithDefault(entry, entry);
        }

        #endregion
    }
}
