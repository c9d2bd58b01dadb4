/*
 * Turns one SumoCode row, a property bag read through GetProperty, into sortable model code for
 * C++ generation. ToModelCode handles scalar rows and rows whose Rule holds an array rule. It
 * picks the target symbol and right-hand expression by block, type and role, builds a namespace
 * parent (a Newton-Raphson entry when the type asks for one), attaches a ForLoopSurrounder, and
 * wraps looping code in a block. ToArrayModelCode instead splits a row's indexed Expression or
 * Default properties into one loop block per index range. Role lookup maps the $role property and
 * can fall back to the code block name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeLexer;
using ProcessCodeLexer.Constants;
using ProcessCodeReader;
using SumoModelTranslator20;
using SumoModelTranslator20.Interfaces;
using Utl;
using Rule = ProcessCodeLexer.Rule;

namespace ProcessCodeTranslator.SMT
{
    internal static class SumoCodeExtension
    {
        /// <summary>
        /// Keys that ExtractArrayExpression writes onto each derived row and that ToArrayModelCode
        /// reads back as loop bounds.
        /// </summary>
        private static string indexFrom = "$from";
        private static string indexTo = "$to";

        /// <summary>
        /// Keys are case-sensitive; a role missing from this table falls back as each
        /// GetVariableRole overload decides.
        /// </summary>
        private static Dictionary<string, VariableRole> varRoleConversion =
            new Dictionary<string, VariableRole>
            {
                {"par", VariableRole.Parameter},
                {"dt", VariableRole.Derivative},
                {"sv", VariableRole.StateVariable},
                {"asv", VariableRole.AccumulatedStateVariable},
                {"adt", VariableRole.AccumulatedDerivative},
                {"alg", VariableRole.Algebraic},
                {"dim", VariableRole.Dimension},
                {"sys", VariableRole.SystemState},
                {"const", VariableRole.Constant}
            };

        private const string DataComm = "DataComm";
        private const string Final = "Final";
        
        /// <summary>
        /// For example, "sv" gives StateVariable, while an absent or unknown role gives Undefined.
        /// </summary>
        internal static VariableRole GetVariableRole(this SumoCode source)
        {
            string roleProp = source.GetProperty("$role");
            if (!string.IsNullOrEmpty(roleProp) && varRoleConversion.TryGetValue(roleProp, out var role))
            {
                return role;
            }

            return VariableRole.Undefined;
        }

        /// <summary>
        /// If $role is missing or unknown, a row in "DataComm" becomes Algebraic and a row in
        /// "Integrated" becomes SystemState.
        /// </summary>
        internal static VariableRole GetVariableRole(this SumoCode source, string codeBlockName)
        {
         
                string roleProp = source.GetProperty("$role");
                if (!string.IsNullOrEmpty(roleProp) && varRoleConversion.TryGetValue(roleProp, out var role))
                {
                    return role;
                }

                return GetVariableRoleByBlock(codeBlockName);
        }

       
        
        internal static VariableRole GetVariableRoleByBlock(string block)
        {
            // Only the exact names DataComm and Final count as algebraic; every other block,
            // including null, gives SystemState.
            return (block == DataComm || block == Final) ? VariableRole.Algebraic : VariableRole.SystemState;
        }

        internal static string GetAlgebraicLoopTarget(this SumoCode source)
        {
            string targetProp = source.GetProperty("Target");
            // Turns a missing Target into an empty string.
            return !string.IsNullOrEmpty(targetProp) ? targetProp : "";
        }

        /// <summary>
        /// Uses the first property name that starts with "$s" and matches RegexSumN; the character
        /// checks filter names before the regex runs. SumN is that name without '$' and Handling is
        /// its value, and both stay null when no name matches.
        /// </summary>
        private static ArrayDistributionConfig PrepArrayDistributionConfig(SumoCode codeLine)
        {
            string sumn = null;
            string handling = null;

            foreach (var propName in codeLine.PropertyNames)
            {
                if (propName[0] == '$' && propName[1] == 's' && ProcessCodeLexer.Constants.Rule.RegexSumN.IsMatch(propName))
                {
                    sumn = propName.Replace("$", "");
                    handling = codeLine.GetProperty(propName);
                    break;
                }
            }

            return new ArrayDistributionConfig(){ Handling = handling, SumN = sumn};
        }

        /// <summary>
        /// Order matters here. prepareExpression may throw or add a prefix to the symbol before
        /// both sides are zero-index corrected. If an array rule produced a surrounder, the left
        /// side and the code are re-parented onto it, so that namespace lookup goes through the
        /// surrounder's $ns. The code is then wrapped in a one-element block that can act as a loop
        /// breaker; without a surrounder, the bare ModelCode is returned.
        /// </summary>
        internal static ISortableModelCode ToModelCode(this SumoCode codeLine, string codeBlockName,
            string codeSectionName)
        {
            var parent = CreateParent(codeLine);

            string symbol = codeLine.GetProperty("Symbol");
            var ea = prepareExpression(codeLine, codeBlockName, symbol);

            List<string> rules;
            var codeSurrounderForLeftHandSide = prepRule(codeLine, out rules);
            // Uses the symbol returned by prepareExpression, so constants keep their prefix;
            // "x[i]" becomes "x[i-1]".
            symbol = ForLoopSurrounder.ZeroIndexCorrection(ea.symbol);
            var expressionForHeader = ea.expressionForHeader;
                
            // The nested initializer sets ArrayDistribution on the TypedId that the constructor
            // created, rather than replacing that TypedId.
            var lhs = new LeftHandSide(symbol, codeSurrounderForLeftHandSide, rules, parent,
                codeLine.GetVariableRole(codeBlockName), codeLine.GetProperty("Unit")){TypedId = {ArrayDistribution = PrepArrayDistributionConfig(codeLine)}};
            var sumoSymbol = codeLine.GetProperty("$sumoSymbol");
            lhs.TypedId.SumoSymbol = sumoSymbol;
            var ll = codeLine.GetProperty("Low limit");
            var hl = codeLine.GetProperty("High limit");
            lhs.TypedId.LowLimit = ll;
            lhs.TypedId.HighLimit = hl;

            var expressionForCpp = ForLoopSurrounder.ZeroIndexCorrection(expressionForHeader);

            // IsParamRole is true only for the exact role "par".
            var rhs = new ModelCode(lhs, expressionForCpp, "", codeBlockName, codeSectionName, parent)
            {
                PUname = codeLine.GetProperty("$pu"),
                UserInfo = codeLine,
                IsParamRole = codeLine.GetProperty("$role") == "par"
            };

            ISortableModelCode mcBlock = rhs;
            if (codeSurrounderForLeftHandSide != null)
            {
                rhs.LeftHandSide.CodeSurrounder = codeSurrounderForLeftHandSide;
                rhs.LeftHandSide.NamespaceProvider = codeSurrounderForLeftHandSide;
                rhs.Parent = codeSurrounderForLeftHandSide;

                var single = new List<ISortableModelCode>{(ISortableModelCode)rhs};
                mcBlock = new ModelCodeBlock(single, null, parent)
                {
                    CodeLocation = new CodeLocation(codeBlockName, codeSectionName),
                    CanBeLoopbreaker = true,
                    IsParamRole = rhs.IsParamRole
                };
            }

            return mcBlock;
        }

        /// <summary>
        /// Each Expression or Default property becomes its own loop block, with its own surrounder
        /// and range, collected in property order into an outer block.
        /// </summary>
        internal static ISortableModelCode ToArrayModelCode(this SumoCode codeLine, string codeBlockName,string codeSectionName)
        {
            var indexSymbol = LexerExtension.ExtractIndexSymbol(codeLine);
            var codeLocationNs = codeLine.GetProperty("$ns");
            var parent = new EmptyParent(codeLocationNs);
            var isPar = codeLine.GetProperty("$role") == "par";
            var arrayDistributionConfig= PrepArrayDistributionConfig(codeLine);

            var rule = new Rule(codeLine.GetProperty("Rule"));
            var indexerString = rule.PeekFirstArrayRule().Trim(Expansion.ArrayNotationChars);
            // The size variable is the text after the last "__" in the indexer, so "Sumo__n" gives
            // "n".
            var underScoreIdx  = indexerString.LastIndexOf("__");
            var sizeVariableName = (underScoreIdx > -1) ? indexerString.Substring(underScoreIdx+2) : "";
                        

            var arrayExpressions = ExtractArrayExpression(codeLine, isPar);
            var symbol = codeLine.GetProperty("Symbol");
            // 2. create ModelCode for each array element
            var arrayCodes = new List<ISortableModelCode>();
            foreach (var codeRow in arrayExpressions)
            {
                var from = codeRow.GetProperty(indexFrom);
                if (from?.Contains(sizeVariableName) == true)
                {
                    // Replaces every identifier in the bound with the full indexer, so with
                    // indexer "Sumo__n" the bound "n-1" becomes "Sumo__n-1".
                    from = Constants.Decoration.RegexArraySizeVariable.Replace(from, indexerString);
                }

                var to = codeRow.GetProperty(indexTo);
                if (to?.Contains(sizeVariableName) == true)
                {
                    to = Constants.Decoration.RegexArraySizeVariable.Replace(to, indexerString);;
                }

                // A null bound falls back to Create's defaults: 1 for the start and the array rule
                // size for the end.
                var surrounder = ForLoopSurrounder.Create(rule, indexSymbol, from, to);
                surrounder.Namespace = codeLocationNs;

                var lhs = new LeftHandSide(symbol, surrounder, rule.Parts.ToList(), parent,
                    codeLine.GetVariableRole(codeBlockName), codeLine.GetProperty("Unit")){TypedId ={ArrayDistribution = arrayDistributionConfig}};
                var sumoSymbol = codeLine.GetProperty("$sumoSymbol");
                lhs.TypedId.SumoSymbol = sumoSymbol;
                var ll = codeLine.GetProperty("Low limit");
                var hl = codeLine.GetProperty("High limit");
                lhs.TypedId.LowLimit = ll;
                lhs.TypedId.HighLimit = hl;

                // Parameter rows take their initial value from Default and all other rows take
                // Expression, which matches the one key ExtractArrayExpression set on each row.
                var mC = new ModelCode(lhs, isPar ? codeRow.GetProperty("Default") : codeRow.GetProperty("Expression"), indexSymbol, codeBlockName, codeSectionName, surrounder) {PUname = codeLine.GetProperty("$pu")};

                var mcBlock = new ModelCodeBlock(new List<ISortableModelCode>{mC}, null, parent)
                {
                    CodeLocation = new CodeLocation(codeBlockName, codeSectionName),
                    ArrayIndexer = indexSymbol,
                    SortingMode = SortingMode.NoSort,
                };
                arrayCodes.Add(mcBlock);
            }

            return new ModelCodeBlock(arrayCodes, null, parent)
            {
                CodeLocation = new CodeLocation(codeBlockName, codeSectionName),
                ArrayIndexer = indexSymbol,
                SortingMode = SortingMode.NoSort,
                CanBeLoopbreaker = true,
                IsParamRole = isPar
            };

        }

        // get expression of initial values for Par
        // get running expression for all others
        private static IList<SumoCode> ExtractArrayExpression(SumoCode arrayBlock, bool isPar)
        {
            // Each matching property becomes a new row that holds the Symbol and the value under
            // the plain key. The row is added to the list before its bounds are set, which still
            // works because the list holds the same object.
            var list = new List<SumoCode>();
            var propNames =
                isPar
                    ? arrayBlock.PropertyNames.Where(pn => pn.StartsWith("Default"))
                    : arrayBlock.PropertyNames.Where(pn => pn.StartsWith("Expression"));
            foreach (var propName in propNames)
            {
                var sc = new SumoCode();
                sc.SetProperty("Symbol", arrayBlock.GetProperty("Symbol"));
                sc.SetProperty(isPar ? "Default" : "Expression", arrayBlock.GetProperty(propName));
                list.Add(sc);

                var match = Expansion.RegexArrayExpressionIndexer.Match(propName);
                // If the name has an indexer, the boundaries regex on group 3 supplies both from
                // and to. Otherwise, the text after "Expression " or "Default " supplies only the
                // start, and the end comes from the array rule.
                if (match.Success)
                {
                    match = Expansion.RegexArrayBoundaries.Match(match.Groups[3].Value);
                    if (match.Success)
                    {
                        sc.SetProperty(indexFrom, match.Groups[2].Value);
                        sc.SetProperty(indexTo, match.Groups[4].Value);
                    }
                }
                else
                {
                    match = Constants.Decoration.RegexArrayExpression.Match(propName);
                    if (match.Success)
                    {
                        sc.SetProperty(indexFrom, match.Groups[2].Value);
                        // in this case, boundaries from the array rule is used
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// A $type of "Newton-Raphson" gives an NREntry built from Symbol, Target, Value, Minimum
        /// and Maximum and parented on the namespace. Any other type returns the namespace parent
        /// itself.
        /// </summary>
        private static INamespaceProvider CreateParent(this SumoCode codeLine)
        {
            var namespaceParent = new EmptyParent(codeLine.GetProperty("$ns"));
            var type = codeLine.GetProperty("$type");
            INamespaceProvider parent = type == "Newton-Raphson"
                ? new NREntry(codeLine.GetProperty("Symbol"), codeLine.GetProperty("Target"),
                    codeLine.GetProperty("Value"))
                    {
                        Minimum = codeLine.GetProperty("Minimum"),
                        Maximum = codeLine.GetProperty("Maximum"),
                        Parent = namespaceParent
                    }
                : namespaceParent;
            return parent;
        }

        /// <summary>
        /// For an array rule such as "[n]", this creates a surrounder that loops to "n" with the
        /// default index and start, and sets the loop's Dimension to "n". The rule parts are always
        /// returned, and the surrounder is null when there is no array rule.
        /// </summary>
        private static ForLoopSurrounder prepRule(SumoCode codeLine, out List<string> rules)
        {
            ForLoopSurrounder codeSurrounder = null;
            var rule = new Rule(codeLine.GetProperty("Rule"));
            var firstArrayRule = rule.PeekFirstArrayRule();
            if (!string.IsNullOrEmpty(firstArrayRule))
            {
                var to = firstArrayRule.Trim('[', ']');
                codeSurrounder = ForLoopSurrounder.Create(rule, "", "", to);
                codeSurrounder.Namespace = codeLine.GetProperty("$ns");
                // First() cannot fail here, because Create adds a loop expression whenever the
                // array rule is non-empty, which is the same check as above.
                codeSurrounder.LoopExpressions.First().Dimension = to;
            }

            rules = rule.Parts.ToList();
            return codeSurrounder;
        }

        /// <summary>
        /// In the Integrated, Equilibrium, ZeroTime and Algebraic blocks, Newton-Raphson rows
        /// return Value and SolverConfiguration rows return Target, skipping the empty checks
        /// below. Otherwise the role decides: par uses Default, dim uses Default or else
        /// Expression, const uses Value, and every other role uses Expression.
        /// </summary>
        private static (string symbol, string expressionForHeader) prepareExpression(SumoCode codeLine, string codeBlockName, string symbol)
        {
            var codeType = codeLine.GetProperty("$type");
            if (codeBlockName == Constants.Translation.Integrated || codeBlockName == Constants.Translation.Equilibrium ||
                codeBlockName == Constants.Translation.ZeroTime || codeBlockName == Constants.Translation.Algebraic)
            {
                if (codeType == "Newton-Raphson")
                {
                    return (symbol, codeLine.GetProperty("Value"));
                }

                if (codeType == "SolverConfiguration")
                {
                    return (symbol, codeLine.GetAlgebraicLoopTarget());
                }
            }

            string expressionForHeader = "";
            var distGiven = codeLine.GetProperty("$role");
            switch (distGiven)
            {
                case "par":
                    expressionForHeader = codeLine.GetProperty("Default");
                    break;
                case "dim":
                    expressionForHeader = codeLine.GetProperty("Default");
                    if(string.IsNullOrEmpty(expressionForHeader))
                        expressionForHeader = codeLine.GetProperty("Expression");
                    break;
                case "const":
                    // For example, "k" becomes "Sumo__Constant__k"; because of this prefix,
                    // constants never fail the empty-symbol check below.
                    symbol = "Sumo__Constant__" + symbol;
                    expressionForHeader = codeLine.GetProperty("Value");
                    break;
                default:
                    expressionForHeader = codeLine.GetProperty("Expression");
                    break;
            }

            // The row and process unit go into the exception's Data, so the error can point to the
            // source row.
            if (string.IsNullOrEmpty(symbol))
            {
                var ex = new GUIFriendlyException(Messages.LefthandsideError, "@ERROR_LEFTHANDSIDEERROR",
                    ExceptionSource.ProcessCode);
                ex.Data[ExDataKey.Row] = codeLine.GetProperty("$row");
                ex.Data[ExDataKey.ProcessUnit] = codeLine.GetProperty("$pu");
                throw ex;
            }

            if (string.IsNullOrEmpty(expressionForHeader))
            {
                var ex = new GUIFriendlyException(Messages.RighthandsideError, "@ERROR_RIGHTHANDSIDEERROR",
                    ExceptionSource.ProcessCode);
                ex.Data[ExDataKey.Row] = codeLine.GetProperty("$row");
                ex.Data[ExDataKey.ProcessUnit] = codeLine.GetProperty("$pu");
                ex.Data[ExDataKey.Symbol] = symbol;
                throw ex;
            }

            return (symbol, expressionForHeader);
        }
    }
}
