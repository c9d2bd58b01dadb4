/*
 * ModelCode is one assignment of a model: a typed left-hand side, a right-hand side and the block
 * and section it belongs to, rendered as a C++ statement. Expansion rewrites CVAR placeholders
 * into concrete symbols. RhsReplace resolves aliases on the right-hand side, and Relocate moves
 * the line into the Integrated block when nothing else defines its target. ToCPPString writes the
 * statement, letting a code surrounder wrap it in loops the first time. Its output is adjusted by
 * the loop expressions of an enclosing IfBlock or surrounder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SumoModelTranslator20.Interfaces;
using System.Diagnostics;

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ModelCode : ModelCodeBase, ISortableModelCode, IAlias, IRelocateCVAR, ICheckParameter
    {
        /// <summary>
        /// Set on the first surrounded write so that later ToCPPString calls append the plain
        /// statement instead of emitting the loop again.
        /// </summary>
        private bool isSurroundPerformed = false;

        public static Regex LiquidOrGasSVPattern = new Regex(@"([L|G][.])?[x|s|c]?SV", RegexOptions.Compiled);

        public CodeLocation CodeLocation { get; set; }
        public LeftHandSide LeftHandSide { get; set; }
        public string PUname { get; set; }

        public string CPPLeftHandSide
        {
            // The symbol is converted again with StringToCPP, unlike ToString, which uses
            // CPPVariableName.
            get { return Common.StringToCPP(LeftHandSide.TypedId.CPPSymbol); }
        }

        public VariableRole Role
        { get {
            return LeftHandSide.TypedId.Role;
        }
        }

        public bool IsComment
        {
            get
            {
                if (LeftHandSide.TypedId.Symbol.Length > 1)
                {
                    string start = LeftHandSide.TypedId.Symbol.Substring(0, 2);
                    if (start.Equals("//") || start.Equals("/*"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #region Constructors

        public ModelCode(LeftHandSide lhs, string rhsText, string indexSymbol, string codeBlock, string codeSection, INamespaceProvider parent)
        {
            LeftHandSide = lhs;
            RightHandSide = new RightHandSide(rhsText, indexSymbol);
            CodeLocation = new CodeLocation(codeBlock, codeSection);
            Parent = parent;
        }

        public ModelCode(ModelCode source, string rhsText)
        {
            // The LeftHandSide object is shared with source, not copied, so a later TypedId
            // replacement on either one shows in both; the location is a fresh copy.
            LeftHandSide = source.LeftHandSide;
            RightHandSide = new RightHandSide(rhsText);
            CodeLocation = new CodeLocation(source.CodeLocation.Block, source.CodeLocation.Section);
            Parent = source.Parent;
        }

        /// <summary>
        /// Expanding constructor
        /// </summary>
        public ModelCode(LeftHandSide leftHandSide, string rightHandSide, CodeLocation codeLocation, INamespaceProvider modelComponent)
        {
            // A new LeftHandSide is built from the template's fields, so expanding one copy does
            // not alter the template or its siblings.
            LeftHandSide = new LeftHandSide(leftHandSide.TypedId.Symbol, leftHandSide.CodeSurrounder, leftHandSide.Rules, leftHandSide.NamespaceProvider, leftHandSide.TypedId.Role, leftHandSide.TypedId.Unit);

            // Only string-typed left-hand sides belonging to a Parameter get their value quoted.
            if (LeftHandSide.TypedId.DataType == DataType.STRING && LeftHandSide.NamespaceProvider is Parameter)
            {
                rightHandSide = Common.ConvertToQuotedString(rightHandSide);
            }

            RightHandSide = new RightHandSide(rightHandSide);
            CodeLocation = new CodeLocation(codeLocation.Block, codeLocation.Section);
            Parent = modelComponent;
        }

        #endregion Constructors
        public override string ToString()
        {
            return LeftHandSide.TypedId.CPPVariableName + " = " + RightHandSide.CPPRightHandSide + @";" + "\n";
        }


        #region ISortableModelCode Implementation
        #region Surround Code

        private bool _codeNormalized;

        #region Rule based symbol modifications

        void ApplyInsertRule()
        {
        }
        #endregion

        private void AddLhsNamespace()
        {
        }

        /// <summary>
        /// Like AddLhsNamespace: the right-hand side arrives namespaced from the expansion.
        /// </summary>
        private void AddRhsNamespace()
        {
        }

        #endregion Surround Code

        private string RemovePortName(string source)
        {
            ProcessUnit pu = GetContainerProcessUnit();
            if (pu == null)
            {
                return source;
            }
            foreach (Port port in pu.Ports)
            {
                source = source.Replace(@".." + port.InternalName + @"..", @"..");
            }

            return source;
        }


        #region Expansion

        internal void ApplyExpansion(SimpleAssignment assignment)
        {

            bool soumoSymboled = false;
            // TrimEnd strips any trailing '[' and ']' characters, so an assignment symbol "Q[]"
            // becomes "Q".
            string sumoSymbol = assignment.Symbol.TrimEnd("[]".ToCharArray());
            string symbol = Common.GetSumoSymbol(assignment.Rules);

            string lhsSymbol = LeftHandSide.TypedId.Symbol;

            // Without a symbol from the rules, the trimmed assignment symbol is used.
            if (string.IsNullOrEmpty(symbol))
                symbol = sumoSymbol;

            // The rule-derived symbol is used only when the left-hand side contains "SumoSymbol";
            // otherwise the trimmed assignment symbol replaces the CVAR placeholder.
            if (lhsSymbol.Contains("SumoSymbol"))
            {
                soumoSymboled = true;
                lhsSymbol = lhsSymbol.GetFnParams();
            }

            // A unit referring to "MODEL." is taken from the assignment, so each expanded line
            // carries its own unit.
            bool expendUnitFromMODEL = LeftHandSide.TypedId.Unit.Contains(@"MODEL.");
            LeftHandSide.TypedId = new TypedIdentifier(kseCVARPattern.Replace(lhsSymbol, soumoSymboled ? symbol : sumoSymbol), LeftHandSide.Rules, LeftHandSide.NamespaceProvider, LeftHandSide.TypedId.Role, expendUnitFromMODEL ? assignment.Unit : LeftHandSide.TypedId.Unit);
            // The right-hand side always gets the trimmed assignment symbol, never the
            // rule-derived one.
            RightHandSide = new RightHandSide(kseCVARPattern.Replace(RightHandSide.RightHandSideString, assignment.Symbol.TrimEnd("[]".ToCharArray())));
        }

        public void NormalizeCode()
        {
            // Guarded by _codeNormalized, so normalization runs at most once per instance.
            if (_codeNormalized == true)
            {
                return;
            }

            #region Rule Manipulations

            ApplyInsertRule();

            #endregion

            #region Identifier Naming
            AddLhsNamespace();
            AddRhsNamespace();

            #endregion

            _codeNormalized = true;

        }


        #endregion Expansion





        string lhsSymbol;
        public string GetLHSsymbol()
        {
            // Cached on first call and not refreshed when TypedId is replaced later, for example
            // by ApplyExpansion.
            if (lhsSymbol == null)
            {
                lhsSymbol = GetLHSIdentifiers().First().CPPVariableName;
            }
            return lhsSymbol;
        }
        private List<TypedIdentifier> LHSIdentifiers;
        public IList<TypedIdentifier> GetLHSIdentifiers()
        {
            if (LHSIdentifiers == null)
            {
                // The list keeps the TypedId object present at first call and holds exactly one
                // entry.
                LHSIdentifiers = new List<TypedIdentifier>() { LeftHandSide.TypedId };
            }
            return LHSIdentifiers;
        }

        public IList<Identifier> GetRHSIdentifiers()
        {
            return RightHandSide.CPPIdentifiers;
        }

        public CodeLocation GetCodeLocation()
        {
            return CodeLocation;
        }

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            ICodeSurrounder surrounder = LeftHandSide.CodeSurrounder;
            if (surrounder == null)
            {
                strBuilder.Append(GetCPPString());
                return;
            }

            // A surrounder that creates no loop expressions, or a second call, falls back to the
            // plain statement.
            if (!isSurroundPerformed && surrounder.CreateLoopExpressions())
            {
                isSurroundPerformed = true;
                surrounder.Surround(this, ref strBuilder);
            }
            else
            {
                strBuilder.Append(GetCPPString());
            }
        }
        public bool IsExtendable
        {
            get; private set;
        }


        public bool CanBeLoopbreaker
        {
            get { return true; }
        }

        public void ReplaceRightHandSideEquationVariable(string from, string to)
        {
            // A plain substring replace hits every occurrence, including ones inside longer
            // identifiers.
            RightHandSide = new RightHandSide(RightHandSide.CPPRightHandSide.Replace(from, to));
        }

        public string GetCPPString()
        {
            string loopString = CPPLeftHandSide + @" = " + RightHandSide.CPPRightHandSide + @";" + "\n";

            // In debug mode a cout line follows each assignment, printing Sumo__Time, the block,
            // the left-hand name and the computed value.
            if (ExcelParser.PlantInstance.SystemSettings.Debug)
		    {
                loopString=loopString + "cout << \"Sumo__Time: \"" + " << Sumo__Time << " + "\"\\t\"" + " << " + "\"" + CodeLocation.Block + @": " + CPPLeftHandSide + @" = " + "\" << " + RightHandSide.CPPRightHandSide + " << endl;" + "\n";
            }



            // IfBlock is tested before ICodeSurrounder. The loop expressions of all conditional
            // assignments across every entry feed one LoopIndexer.
            if (Parent is IfBlock)
            {
                List<SimpleAssignment> simpleAssignment = (((IfBlock)Parent).IfBlockEntries.SelectMany(e => e.ConditionalCodes, (e, a) => a)).ToList();
                LoopIndexer loopIndexer = new LoopIndexer();

                foreach (SimpleAssignment asg in simpleAssignment)
                {
                    loopIndexer.ApplyRegTest(asg.LoopExpressions, loopString);
                }

                string newLoopString = loopIndexer.ToString();
                // An empty LoopIndexer result keeps the unmodified statement.
                if (newLoopString.Length > 0)
                {
                    loopString = newLoopString;
                }
            }
            else if (Parent is ICodeSurrounder)
            {
                LoopIndexer loopIndexer = new LoopIndexer();
                loopIndexer.ApplyRegTest(((ICodeSurrounder)Parent).LoopExpressions, loopString);

                string newLoopString = loopIndexer.ToString();
                if (newLoopString.Length > 0)
                {
                    loopString = newLoopString;
                }
            }

            return loopString;
        }
        /// <summary>
        /// replaces rhs identifiers in case a alias rule was applied
        /// </summary>
        /// <param name="reverseAliasCatalog"></param>
        public void RhsReplace(Dictionary<string, string> reverseAliasCatalog)
        {
            bool modified = false;
            string rhsString = RightHandSide.RightHandSideString;

            foreach (Identifier identifier in RightHandSide.CPPIdentifiers)
            {
                // The catalog maps an alias to its target; identifiers not in it are left as
                // written.
                if (reverseAliasCatalog.ContainsKey(identifier.CPPVariableName))
                {
                    modified = true;
                    string value = reverseAliasCatalog[identifier.CPPVariableName];

                    // Follows alias chains to their end, stopping at a self-mapped entry or at an
                    // entry already visited.
                    HashSet<string> visited = new HashSet<string> { identifier.CPPVariableName };
                    while (reverseAliasCatalog.ContainsKey(value))
                    {
                        // With {a:b, b:c}, a resolves to c. With the cycle {a:b, b:a}, a goes to
                        // b, then back to a, which is already visited, so a stays a.
                        if (value == reverseAliasCatalog[value] || !visited.Add(value))
                        {
                            break;
                        }
                        else
                        {
                            value = reverseAliasCatalog[value];
                        }
                    }

                    // The lookarounds replace only whole occurrences: not preceded by a word
                    // character and followed by a non-word character or the end.
                    rhsString = Regex.Replace(rhsString, @"(?<!\w)" + identifier.CPPVariableName + @"(?=(\W|$))", value);
                }
            }

            // The right-hand side is rebuilt only when some alias was found, so unaliased code
            // keeps its existing RightHandSide object.
            if (modified)
            {
                RightHandSide = new RightHandSide(rhsString);
            }
        }

        public void Relocate(string puName, string symbol, List<ISortableModelCode> relocationTable, Dictionary<string, List<ISortableModelCode>> lookupTable)
        {
            // Only code whose target name ends with puName followed by symbol is a candidate.
            if (!LeftHandSide.TypedId.CPPVariableName.EndsWith(puName + symbol))
            {
                return;
            }

            foreach (string key in lookupTable.Keys)
            {
                // If any code in the lookup table already defines a name with that ending, this
                // line stays where it is.
                foreach (ISortableModelCode msc in lookupTable[key])
                {
                    TypedIdentifier tid = msc.GetLHSIdentifiers().FirstOrDefault();
                    if (tid != null && tid.CPPVariableName.EndsWith(puName + symbol))
                    {
                        return;
                    }
                }
            }

            // The line is moved to the Integrated block in place and queued in relocationTable for
            // the caller.
            CodeLocation.Block = @"Integrated";
            relocationTable.Add(this);
        }

        public bool IsParamRole { get; set; }

        /// <summary>
        /// Matches PAR with an optional kin, sto or equ prefix.
        /// </summary>
        public static Regex ksePARPattern = new Regex("(kin|sto|equ)?PAR", RegexOptions.Compiled);

        /// <summary>
        /// In ApplyExpansion this replaces "CVAR", "kinCVAR", "stoCVAR" or "equCVAR" wholesale, so
        /// "kinCVAR" with symbol Q becomes Q.
        /// </summary>
        public static Regex kseCVARPattern = new Regex("(kin|sto|equ)?CVAR", RegexOptions.Compiled);

        #endregion ISortableModelCode Implementation
    }
}
