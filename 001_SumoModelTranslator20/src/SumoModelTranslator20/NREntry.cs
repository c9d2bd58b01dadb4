/*
 * Holds a block of entries and turns each applicable entry into start-value code and solver
 * settings. NRBlock owns an ordered list of NREntry objects, passes namespace and container
 * queries up its Parent chain, and forwards rule changes and code generation to each entry. For
 * each entry, FillIntegratedModelCode fills in default bounds and derives a left-hand name from
 * the namespace. It then checks the entry's attribute rules against the enclosing process unit.
 * When the unit has a matching equilibrium assignment, it adds a "ZeroTime" start-value line and a
 * solver entry, and then does the same for each non-output port that has its own such assignment.
 * Array rules become loop expressions that wrap the generated code and fill empty brackets with
 * loop indexers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SumoModelTranslator20.Interfaces;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    /// <summary>
    /// Has no namespace or container of its own; each such lookup is passed to Parent.
    /// </summary>
    [ComVisible(false)]
    public class NRBlock : INamespaceProvider, IModelCodeProvider, ICloneable
    {
        public NRBlock()
        {
            // The entry list is created here with this block as its owner, so Clone and object
            // initializers can set properties on it instead of replacing it.
            NREntries = new ParentedInfoTypeList<NREntry>(this);
        }
        public CodeLocation CodeLocation { get; set; }

        public ParentedInfoTypeList<NREntry> NREntries
        {
            get;
            set;
        }

        public INamespaceProvider Parent { get; set; }
        
        public string GetNamespace()
        {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            // Entries are handled in list order, and each one adds to the same container.
            foreach (var nrEntry in NREntries)
            {
                nrEntry.FillIntegratedModelCode(ref codeContainer);
            }
           
        }

        /// <summary>
        /// Adds the given rules to every entry and then removes repeats; Distinct keeps the first
        /// occurrence, so existing rules stay ahead of the new ones.
        /// </summary>
        internal void ApplyRules(IList<string> iList)
        {
            foreach (var nrEntry in NREntries)
            {
                nrEntry.Rules.AddRange(iList);
                nrEntry.Rules = nrEntry.Rules.Distinct().ToList();
            }
        }

        internal void ResetRules()
        {
            foreach (var nrEntry in NREntries)
            {
                nrEntry.Rules.Clear();
            }
        }
        #region ICloneable Members


        public object Clone()
        {
            // The nested initializer sets GroupInfo on the list the constructor made rather than
            // assigning a new list; Parent and CodeLocation are shared with this block.
            NRBlock nrb = new NRBlock() { Parent = this.Parent, NREntries = { GroupInfo = this.NREntries.GroupInfo }, CodeLocation = this.CodeLocation };
            // An "Equilibrium" location with section "1" is changed to use the last namespace
            // segment as its section, so a namespace "A.B.C." becomes section "C". The new
            // location is set on the clone, while this block keeps the earlier one.
            if (nrb.CodeLocation.Block.Equals("Equilibrium") && nrb.CodeLocation.Section.Equals("1"))
            {
                string namespaceString = GetNamespace().TrimEnd('.');
                // When there is no dot after the first character, as for "A.", the trimmed
                // namespace is used whole.
                if (namespaceString.LastIndexOf('.') > 0)
                {
                    namespaceString = namespaceString.Remove(0, namespaceString.LastIndexOf('.') + 1);
                }
                nrb.CodeLocation = new CodeLocation("Equilibrium", namespaceString);
            }
            foreach (var nrEntry in this.NREntries)
                nrb.NREntries.Add(nrEntry.Clone() as NREntry);
            return nrb;
        }

        #endregion
    }

    [ComVisible(false)]
    public partial class NREntry : IModelCodeProvider, ICloneable, INamespaceProvider, ICodeSurrounder
    {
        #region Members

        private string _symbol = string.Empty;
        /// <summary>
        /// The Rules getter hands out this list itself, so AddRange and Clear on Rules change it
        /// directly, while the setter swaps it for another list.
        /// </summary>
        private List<string> _rules = new List<string>();
        #endregion

        #region Constructors

        public NREntry(string symbol, string target, string initValue)
        {
            LoopExpressions = new List<LoopExpression>();
            // Commas become underscores before semicolons become commas; in the other order the
            // new commas would be turned into underscores too. For example, "a,b;c" becomes
            // "a_b,c".
            Symbol = symbol.Replace(",", "_");
            Symbol = Symbol.Replace(";", ",");
            Target = target;
            Target = target.Replace(",", "_");
            Target = Target.Replace(";", ",");
            InitialValue = initValue;
            //Add Plus in Exponent if missing
            InitialValue = GMRow.ScientificNr2Pattern.Replace(InitialValue, InsertPlusSign);
        }

        /// <summary>
        /// Inserts "+" right after the first "e", or after the first "E" if there is no lowercase
        /// one, so "1.5e3" becomes "1.5e+3". If neither letter occurs, IndexOf gives -1 and the
        /// plus ends up at the start.
        /// </summary>
        public string InsertPlusSign(Match match)
        {
            string retString = match.Value;
            int plusIndex = match.Value.IndexOf("e");
            if (plusIndex < 0)
                plusIndex = match.Value.IndexOf("E");
            return retString.Insert(plusIndex+1, "+");
        }

        #endregion

        #region Properties


        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }
        public string Name
        {
            get;
            set;
        }

        public string Target
        {
            get;
            set;
        }
        public string InitialValue
        {
            get;
            set;
        }

        public string Minimum
        {
            get;
            set;
        }

        public string Maximum
        {
            get;
            set;
        }

        public string Unit
        {
            get;
            set;
        }

        public string Decimals
        {
            get;
            set;
        }

        public List<string> Rules
        {
            get { return _rules; }
            set { _rules = value; }
        }

        public string Comment
        {
            get;
            set;
        }

        #endregion

        #region Methods

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            // Default bounds are set before any of the early returns below, so every entry handled
            // here gets them.
            SetMinimumDefaultIfEmpty();
            SetMaximumDefaultIfEmpty();
            
            #region Build lhs for NREntry assignment
            string nameSpace = GetNamespace();
            if (nameSpace.EndsWith("equPAR"))
            {
                // Only the whole "equPAR" suffix is removed, as in Common.GetEquilibriumSection.
                nameSpace = Common.RemoveFromEnd(nameSpace, "equPAR");
            }
            // The name drops the trailing "equPAR" marker, is converted to C++ form and keeps only
            // the part after the last double underscore that follows the unit's C++ name. With a
            // converted "Plant__PU1__x" and unit "PU1", the cut at PU1 gives "PU1__x" and the cut
            // at the last "__" gives "x".
            string lhs = Common.StringToCPP(nameSpace);
            lhs = Common.RemoveFromEnd(lhs, "equPAR");
            lhs = lhs.TrimEnd("_".ToArray());
            int iOf = lhs.LastIndexOf(this.GetContainerProcessUnit().CPPName);
            // Both cuts need an index above zero, so a name that starts with the unit name, or has
            // "__" only at its start, is kept as it is.
            if(iOf>0)
            {
                lhs = lhs.Substring(iOf);
                int iOf2 = lhs.LastIndexOf("__");
                if(iOf2 > 0)
                {
                    // TrimStart with these characters removes every leading underscore, not just
                    // two.
                    lhs = lhs.Substring(iOf2).TrimStart("__".ToCharArray());
                }
            }
            #endregion
            // When array rules are present, identifiers in Target that name a state or measured
            // variable get "[]" added, which can also add "[]" to Symbol.
            if (Common.GetArrayRules(Rules).Count > 0)
            {
                Regex tidPattern = ModelCodeBase.IdentifierWithBracket;
                Target = tidPattern.Replace(Target, this.ApplyBracketsToSVandCVAR);
            }
            // The process unit sits three Parent steps up; if that object is not a ProcessUnit, no
            // code is produced.
            ProcessUnit pUnit = Parent.Parent.Parent as ProcessUnit;
            if (pUnit == null) return;
            bool appliesTo = ApplyRule(pUnit);

            if (appliesTo)
            {
                // LhsFromEquAssignment also overwrites Rules, Symbol and Target from the
                // assignment and builds the loop expressions, so it must run before Target is
                // passed to AddToSolverConfiguration.
                SimpleAssignment puEquAssignment = GetEquilibriumAssignmentOf(pUnit);
                if (puEquAssignment != null)//generate only if the variable have an assignment here
                {
                    ModelCode mc = new ModelCode(this.LhsFromEquAssignment(puEquAssignment), this.InitialValue, new CodeLocation("ZeroTime", "1"), this);
                    codeContainer.Add("ZeroTime", "1", mc);
                    // Without a block location the start-value line is kept, but no solver entry
                    // and no port code are made.
                    if (CodeLocation == null)
                        return;
                    codeContainer.AddToSolverConfiguration(CodeLocation.Block, lhs, mc, Target);
                }
                if (CodeLocation == null)
                    return;

                // Each non-output port with its own equilibrium assignment gets a separate entry
                // with the symbol "port..Symbol" and brackets removed; for port "In1" and Symbol
                // "T[]" that is "In1..T". Its solver entry is keyed by the port's renamed name
                // instead of the left-hand name.
                foreach (var port in pUnit.Ports)
                {
                    if (port.Direction != ConnectionDirection.Output)
                    {
                        string portInternalName = port.InternalName;
                        SimpleAssignment ptInEquAssignment = GetEquilibriumAssignmentOf(pUnit, port.InternalName);
                        if (ptInEquAssignment != null)//generate only if the variable have an assignment here
                        {
                            string symbol = portInternalName + ".." + Symbol;
                            string target = Target;
                            string symbol1 = symbol.Replace("[]", "");
                            string target1 = target.Replace("[]", "");
                            NREntry nrEntry = new NREntry(symbol1, target1, InitialValue) { Parent = this.Parent, Unit = Unit, Minimum = this.Minimum, Maximum = this.Maximum };
                            // The copy keeps the new entry's rules apart from this entry's.
                            nrEntry.Rules = Rules.ToList();
                            nrEntry.Comment = Comment;
                            ModelCode mc = new ModelCode(new LeftHandSide(symbol1, nrEntry, new List<string>(), nrEntry.Parent, VariableRole.SystemState, nrEntry.Unit), InitialValue, new CodeLocation("ZeroTime", "1"), nrEntry);
                            codeContainer.Add("ZeroTime", "1", mc);
                            codeContainer.AddToSolverConfiguration(CodeLocation.Block, port.RenamedTo, mc, target1);
                        }
                    }
                }
            }
        }

        private LeftHandSide LhsFromEquAssignment(SimpleAssignment puEquAssignment)
        {
            if (puEquAssignment != null)
            {
                // This entry's rules are replaced by a copy of the assignment's, so later rule
                // checks and loop building follow the assignment.
                this.Rules = puEquAssignment.Rules.ToList();
                // An array assignment makes sure both names end in "[]", and a scalar one removes
                // every "[]" and drops earlier loops so none wrap the code. Other value types
                // leave the names as they are.
                if (puEquAssignment.ValueType == ValueType.ARRAY)
                {
                    if (!Symbol.EndsWith("[]"))
                        Symbol += "[]";
                    if (!Target.EndsWith("[]"))
                        Target += "[]";
                }
                else if (puEquAssignment.ValueType == ValueType.SCALAR)
                {
                    Symbol = Symbol.Replace("[]", "");
                    Target = Target.Replace("[]", "");
                    this.LoopExpressions.Clear();
                }
                // Returns at once when loops already exist, so an array entry keeps loops built
                // earlier.
                CreateLoopExpressions();
            }
            // The entry serves as both owner and surrounder of the left-hand side, so its loops
            // wrap the generated line.
            return new LeftHandSide(Symbol, this, Rules, this, VariableRole.SystemState, Unit);
        }

        private SimpleAssignment GetEquilibriumAssignmentOf(ProcessUnit pUnit)
        {
            // Takes the first "equCVAR" assignment in any "Equilibrium" block whose symbol has no
            // "..", which leaves out port-qualified symbols; the result is null when there is
            // none.
            var equBlocks = pUnit.ProcessUnitCode.AssignmentBlocks.Where(ab => ab.CodeLocation.Block == "Equilibrium").ToList();
            if (!equBlocks.Any())
                return null;
            return equBlocks.SelectMany(ab => ab.Assignments, (ab, a) => new { ab, a }).Where(a => a.a.Symbol.Contains("equCVAR") && !a.a.Symbol.Contains("..")).Select(a => a.a).FirstOrDefault();
        }

        private SimpleAssignment GetEquilibriumAssignmentOf(ProcessUnit pUnit, string connectionSymbol)
        {
            var equBlocks = pUnit.ProcessUnitCode.AssignmentBlocks.Where(ab => ab.CodeLocation.Block == "Equilibrium");
            // The port name is matched as a substring, so the first "equCVAR" assignment whose
            // symbol contains it is returned, or null.
            return equBlocks.SelectMany(ab => ab.Assignments, (ab, a) => new { ab, a }).Where(a => a.a.Symbol.Contains("equCVAR") && a.a.Symbol.Contains(connectionSymbol)).Select(a => a.a).FirstOrDefault();
        }
        #endregion

        #region Properties for ModelCode   
        public CodeLocation CodeLocation
        {
            get
            {
                // The location is read from the owning NRBlock on each access, so entries share
                // their block's location and follow any change to it.
                return (Parent as NRBlock).CodeLocation;
            }
        }

        /// <summary>
        /// if SVAR and CVAR are written without brackets in the rule columns of Equilibrium block, apply it here
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public string ApplyBracketsToSVandCVAR(Match match)
        {
            // Identifiers that already carry a bracket are returned unchanged.
            if (match.Value.Contains("["))
                return match.Value;
            Model model = GetContainerProcessUnit().Model;
            if (model != null)
            {
                if (model.StateVariables.Any(sv => sv.Symbol.Equals(match.Value)))
                {
                    if (!Symbol.Contains("[]"))
                        Symbol += "[]";
                    return match.Value + "[]";
                }
                foreach (AssignmentBlock abMv in model.MeasuredVariables.AssignmentBlocks)
                {
                    // Trailing '[' and ']' characters are trimmed before the comparison, so a
                    // measured variable stored as "x[]" matches "x".
                    if (abMv.Assignments.Any(a => a.Symbol.TrimEnd("[]".ToCharArray()).Equals(match.Value)))
                    {
                        if (!Symbol.Contains("[]"))
                            Symbol += "[]";
                        return match.Value + "[]";
                    }
                }
            }
            // Without a model, or with no match, the identifier is left as it is.
            return match.Value;
        }
        #region IModelCodeProvider Members
        public void ApplyRegTest(ref string toApplyOn, Regex indexedIdentiferPattern)
        {
            // Each match of the pattern is rewritten by ReplaceIndexedIdentifier, using this
            // entry's loops.
            toApplyOn = indexedIdentiferPattern.Replace(toApplyOn, ReplaceIndexedIdentifier);
        }

        public string ReplaceIndexedIdentifier(Match match)
        {
            string toReturn = String.Empty;
            // Builds the text that goes between the brackets of the first "[]": indexers i, j and
            // k give "i][j][k", so "x[]" becomes "x[i][j][k]". One loop gives "i" and "x[i]"; with
            // no loops nothing is inserted.
            for (int i = 0; i < LoopExpressions.Count; i++)
            {
                if (i == 0)
                {
                    toReturn += LoopExpressions[i].Indexer;
                    if (LoopExpressions.Count > 1)
                        toReturn += "]";
                }
                if (i > 0 && i < LoopExpressions.Count - 1)
                    toReturn += "[" + LoopExpressions[i].Indexer + "]";
                if (i == LoopExpressions.Count - 1 && i > 0)
                    toReturn += "[" + LoopExpressions[i].Indexer;
            }
            toReturn = Common.StringToCPP(toReturn);
            return match.Value.Insert(match.Value.IndexOf("[]") + 1, toReturn);
        }
        #endregion
        private bool ApplyRule(ProcessUnit pUnit)
        {
            // Entries without attribute rules apply everywhere. Otherwise only rules shared with
            // the unit's attributes are checked, all of them must hold, and the loop stops at the
            // first that fails; an empty intersection means the entry does not apply.
            bool appliesTo = false;
            IList<string> pUnitRules = Common.AttributeRules(Rules);
            if (pUnitRules.Count > 0)
            {
                IList<string> commonRules = Common.IntersectAttributeRules(pUnitRules, Common.GetAttributesProvider(pUnit));
                if (commonRules.Count > 0)
                {
                    bool result = false;
                    foreach (string rule in commonRules)
                    {
                        result = false;
                        // A "Non-" rule for a specific model passes when that model's attribute,
                        // found by model id through ModelIds and ModelNames, is false; other
                        // "Non-" rules are passed whole to MatchRuleWithAttributeValue.
                        if (rule.Contains("Non-"))
                        {
                            if (rule.StartsWith("MODEL_"))
                            {
                                string modelName = Common.GetModel(rule);
                                if (!(modelName == null || modelName.Equals(string.Empty)) && !pUnit.ModelSpecificAttributes[pUnit.ModelNames[pUnit.ModelIds.IndexOf(modelName)]][Common.GetAttriburte(rule.Replace("Non-", string.Empty))])
                                {
                                    result = true;
                                }
                            }
                            else
                                result = Common.MatchRuleWithAttributeValue(pUnit, rule);
                        } 
                        else
                        {
                            // A model-specific rule passes only when the named model's attribute
                            // is true; a rule whose model name comes back empty stays false and so
                            // rejects the entry.
                            if (rule.StartsWith("MODEL_"))
                            {
                                string modelName = Common.GetModel(rule);
                                if (!(modelName == null || modelName.Equals(string.Empty)) && pUnit.ModelSpecificAttributes[pUnit.ModelNames[pUnit.ModelIds.IndexOf(modelName)]][Common.GetAttriburte(rule)])
                                {
                                    result = true;
                                }
                            }
                            else
                                result = Common.MatchRuleWithAttributeValue(pUnit, rule);
                        }
                        if (!result)
                            break;
                    }
                    if (result)
                        appliesTo = true;
                }
            }
            else
            {
                appliesTo = true;
            }
            return appliesTo;
        }
        #endregion

        #region INamespaceProvider Members

        /// <summary>
        /// Namespace, container and CodeLocation lookups all go through this, and CodeLocation
        /// expects it to be an NRBlock.
        /// </summary>
        public INamespaceProvider Parent
        {
            get;
            set;
        }

        public string GetNamespace()
        {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }
        #endregion

        #region ICodeSurrounder Members
        public int Level
        {
            get;
            private set;
        }
        public IList<LoopExpression> LoopExpressions
        {
            get;
            private set;
        }

        public bool CreateLoopExpressions()
        {
            // Loops are built once; later calls keep the existing ones and report true.
            if (LoopExpressions.Any())
                return true;

            IList<string> arrayRules = Rules.Where(r => ModelCodeBase.ArrayRulePattern.IsMatch(r)).ToList();

            if (arrayRules.Count < 1)
                return false;

            // Only the first array rule is used. Its '[' characters are removed and a trailing ']'
            // is dropped, so "[N][M]" becomes "N]M" and splits into "N" and "M".
            string rule = arrayRules[0].Replace("[", string.Empty).Trim();
            if (rule.ElementAt(rule.Length - 1).Equals(']'))
            {
                rule = rule.Remove(rule.Length - 1);
            }
            List<string> dimList = rule.Split(']').ToList();
            int i = 0;
            foreach (string dim in dimList)
            {
                // Each dimension gets the indexer at its position in StringConstants._Indexers,
                // the value "1", and the parent's namespace followed by the dimension name.
                LoopExpression le = new LoopExpression(StringConstants._Indexers.ElementAt(i), "1", Parent.GetNamespace()+dim.Replace("[", "").Replace("]", ""));
                LoopExpressions.Add(le);
                i++;
            }
            return true;
        }
        // Surrounded code is written without extra indentation.
        public string Indent() => "";
        public string IndentBody() => "";

        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            string loopHeaderStr = string.Empty;
            string loopTailStr = string.Empty;
            // Headers are joined in loop order and tails in that same order, and the code is
            // written between them.
            foreach (LoopExpression loopExp in LoopExpressions)
            {
                loopHeaderStr += loopExp.CreateHeader();
                loopTailStr += loopExp.CreateTail();
            }
            strBuilder.Append(loopHeaderStr);
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append(loopTailStr);
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// The clone gets a copy of the Rules list, so changes to the clone's rules leave the
        /// original alone. The already converted symbol and target are copied as they are.
        /// </summary>
        public object Clone()
        {
            NREntry nrEntry = new NREntry(Symbol, Target, InitialValue) { Parent = this.Parent, Name = Name, Minimum = Minimum, Maximum = Maximum, Unit = Unit, Decimals = Decimals, Symbol = Symbol, Target = Target };
            nrEntry.Rules.AddRange(Rules);
            nrEntry.Comment = Comment;
            return nrEntry;
        }
        #endregion
        private void SetMinimumDefaultIfEmpty()
        {
            // An empty Minimum takes the "MinAlgLoopVar" value from the system parameter
            // catalogue; a value already given is kept.
            if (!string.IsNullOrEmpty(Minimum))
                return;
            string minimum = "";
            ExcelParser.PlantInstance.SystemSettings.SysParamCatalogue.TryGetValue("MinAlgLoopVar", out minimum);
            Minimum = minimum;
        }
        private void SetMaximumDefaultIfEmpty()
        {
            // The same applies to Maximum, using "MaxAlgLoopVar".
            if (!string.IsNullOrEmpty(Maximum))
                return;
            string maximum = "";
            ExcelParser.PlantInstance.SystemSettings.SysParamCatalogue.TryGetValue("MaxAlgLoopVar", out maximum);
            Maximum = maximum;
        }
    }
}
