/*
 * Interprets a rule that the base class has split into parts, and uses it to turn a model sheet
 * into SumoCode lines. Each step reads the parts it handles, removes them, and usually writes the
 * remaining rule text back into the line's "Rule" property, so later steps only see what is left.
 * Expand gathers candidate lines through table header functions, handling overrides and table
 * column functions, then filters them by the Exempt and Only arguments and by each line's own rule
 * validated against the attribute switches. EvaluateSumMulRules replaces a sum or mul argument in
 * the line's expressions with one parenthesised term per expanded symbol, joined by the operator.
 * Function parts consumed during expansion collect in markedToDelete and leave the parts set only
 * when RemoveConsumedFunctions runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ProcessCodeReader;
using ProcessCodeLexer.RuleHandling;
using Utl;

namespace ProcessCodeLexer
{
    /// <summary>
    /// CreateFrom, UnionWith and the copy constructor all pass on the same attributes and handlings
    /// references, so every rule derived from this one uses the same switch definitions and
    /// handling groups.
    /// </summary>
    public sealed class Rule : RuleBase, IClone<Rule>
    {
        /// <summary>
        /// Switch definitions: each item's "Symbol" property names a switch part and its "Default"
        /// property gives the switch's boolean state. When this is null or empty,
        /// ValidateByAttributes accepts the rule without checking any part.
        /// </summary>
        private IList<SumoCode> attributes;
        /// <summary>
        /// Handling groups looked up under the keys "Scope(&lt;model name&gt;)" and
        /// "Scope(Instance)". When this is null, ProcessHandlings leaves the lines' Handling
        /// untouched.
        /// </summary>
        private GroupedList<SumoCode> handlings;

        /// <summary>
        /// Function parts consumed by an expansion. They stay in parts, and GetFunctionSyntaxParts
        /// still returns them, until RemoveConsumedFunctions removes them and clears this set.
        /// </summary>
        private readonly HashSet<string> markedToDelete = [];

        public Rule(string source, IList<SumoCode> attributes = null, GroupedList<SumoCode> handlings = null) : base(source)
        {
            this.attributes = attributes;
            this.handlings = handlings;

            // Each entry is split by RuleFunctionCatalog into one part per semicolon-separated
            // argument, with surrounding whitespace trimmed, so an entry f(a; b) adds the parts
            // f(a) and f(b).
            if (multiArgFunctions != null)
            {
                parts.UnionWith(new RuleFunctionCatalog(multiArgFunctions).Functions);
            }

            // With no parts, the flags stay false and sumoSymbolReplacement stays null. The symbol
            // sets then come back empty, and ApplySumoSymbolTo returns a non-empty sumo symbol
            // unchanged.
            if (parts.Count == 0)
            {
                return;
            }

            isArray = !string.IsNullOrEmpty(PeekFirstArrayRule());
            hasExpressionSumoSymbol = parts.Any(p => p.Contains("FromSumoSymbols"));
            hasSumoSymbol = parts.Any(p => p.Contains("ToSumoSymbol"));
            // This must come after the two flags are set, because the SumoSymbolReplacement
            // constructor reads HasExpressionSumoSymbol and HasSumoSymbol to decide which parts to
            // catalog.
            sumoSymbolReplacement = new SumoSymbolReplacement(this);
        }

        /// <summary>
        /// The parts are copied into a new collection, so removals on the clone leave the source
        /// rule unchanged. markedToDelete starts empty. sumoSymbolReplacement is not assigned and
        /// stays null on the clone.
        /// </summary>
        private Rule (Rule source) : base("")
        {
            attributes = source.attributes;
            handlings = source.handlings;

            if (source.parts.Count == 0)
            {
                return;
            }

            this.parts = new(source.parts);
            this.isArray = source.isArray;
            this.hasSumoSymbol = source.hasSumoSymbol;
            this.hasExpressionSumoSymbol = source.hasExpressionSumoSymbol;
        }

        public Rule CreateFrom (string source) => new (source, attributes, handlings);
        /// <summary>
        /// Appends the new source to the current rule text after a semicolon and parses the result
        /// as a new rule. The current rule is not changed.
        /// </summary>
        public Rule UnionWith (string source) => new (ToString() + ";" + source, attributes, handlings);
        public IReadOnlyList<string> Parts => ToList();
        public bool IsArray => isArray; private bool isArray = false;
        public bool HasExpressionSumoSymbol => hasExpressionSumoSymbol; private bool hasExpressionSumoSymbol;
        public bool HasSumoSymbol => hasSumoSymbol; private bool hasSumoSymbol;
        /// <summary>
        /// Returns the first part, in the set's iteration order, that matches the sum pattern
        /// (paired with "+") or the mul pattern (paired with "*"). Sum is tested before mul for
        /// each part, and ("", "") is returned when no part matches.
        /// </summary>
        public (string, string) GetSumMulOperator()
        {
            foreach (string part in parts)
            {
                if (Constants.Rule.RegexSum.IsMatch(part))
                {
                    return (part, "+");
                }

                if (Constants.Rule.RegexMul.IsMatch(part))
                {
                    return (part, "*");
                }
            }

            return ("", "");
        }

        /// <summary>
        /// True only for a bare "sum" part; a part with arguments such as sum(x) does not count
        /// here.
        /// </summary>
        public bool HasSum => parts.Contains("sum");

        private readonly SumoSymbolReplacement sumoSymbolReplacement;
        public ISet<string> ToSumoSymbols => sumoSymbolReplacement != null ? sumoSymbolReplacement.ToSumoSymbols : new HashSet<string>();
        public ISet<string> FromSumoSymbols => sumoSymbolReplacement != null ? sumoSymbolReplacement.FromSumoSymbols : new HashSet<string>();

        private static HashSet<string> functionKeywords = new () {"Exempt", "Only", "sum", "mul", "ToSumoSymbol", "Section", "SumTo" };

        /// <summary>
        /// Keeps parts that match the function pattern, except those starting with a keyword.
        /// StartsWith is a prefix test, so a part such as SumTotal(x) is also excluded by "SumTo",
        /// while "Sum(x)" is kept because "sum" is lowercase.
        /// </summary>
        public IList<string> GetFunctionSyntaxParts() =>
            parts.Where(p => RegexFunction.IsMatch(p) && !functionKeywords.Any(kw => p.StartsWith(kw))).ToList();

        public void RemoveConsumedFunctions()
        {
            parts.RemoveWhere(p => markedToDelete.Contains(p));
            markedToDelete.Clear();
        }

        /// <summary>
        /// Mutates parts by removing every switch part it evaluates. Any caller that writes
        /// ToString() afterwards therefore writes the rule without those switches.
        /// </summary>
        public bool ValidateByAttributes()
        {
            if (!parts.Any() || attributes == null || !attributes.Any())
            {
                return true;
            }
            //list all supported switches
            List<string> switchesInAttributes = new List<String>();
            foreach (var attribute in attributes)
            {
                switchesInAttributes.Add(attribute.GetProperty("Symbol"));
            }

            //get specified part of the rules;
            var specifiedSwitches = new List<string>();
            foreach (var part in parts)
            {
                // "Non-" is stripped from the part before lookup, so both "X" and "Non-X" count as
                // switches when an attribute has Symbol "X".
                if (switchesInAttributes.Contains(part.Replace("Non-", "")))
                {
                    specifiedSwitches.Add(part);
                }
            }

            //evaluate and remove those specified parts partified earlier
            var result = true;
            foreach (var specifiedSwitch in specifiedSwitches)
            {
                parts.Remove(specifiedSwitch);
                var strippedRule = specifiedSwitch.Replace("Non-", "");
                var defaultValue = attributes
                    .First(a => a.GetProperty("Symbol") == strippedRule)
                    .GetProperty("Default")
                    .ToBooly();
                //a negative rule takes the opposite of the default switch state
                result &= strippedRule.Length == specifiedSwitch.Length ? defaultValue.Value : !defaultValue.Value; 
            }

            bool partsValidity = true;
            // Every part left after the switches must be one of the allowed kinds. The first part
            // of any other kind rejects the rule, and a "Non-" part that matched no attribute
            // still counts as allowed.
            foreach (string part in parts)
            {
                //if any: Array, function, sum, or handling is a part of the rule,
                //remaining rule is called to reject
                if (RegexArray.Match(part).Success) continue;
                if (part.Contains('(') && RegexFunction.IsMatch(part)) continue;
                if (part == "Call" || part == "sum" || part == "Section" || part == "Damping" || part == "PlusOne" || part.Contains("Dimension") || part.Contains("Integer") || part.Contains("Boolean") || part.Contains("String") || part == "one" || part.Contains("Non-")) continue;

                partsValidity = false;
                break;
            }
            return result && partsValidity;
        }

        /// <summary>
        /// Checks exact parts in a fixed precedence: Dimension, then Integer, then Boolean, then
        /// String. Returns null when none of them is present.
        /// </summary>
        public string GetVariableType()
        {
            if (parts.Contains("Dimension"))
                return "Dimension";
            if (parts.Contains("Integer"))
                return "Integer";
            if (parts.Contains("Boolean"))
                return "Boolean";
            if (parts.Contains("String"))
                return "String";
            return null;
        }

        /// <summary>
        /// Returns true only when a bare "sum" part was present and has been removed.
        /// </summary>
        public bool RemoveArraySum() => parts.Remove("sum");

        /// <summary>
        /// Does nothing when the source has no Expression. MinMaxExpansion.Expand returns the array
        /// part it consumed, or null; only on a non-null result is that part removed and the
        /// expanded expression and the remaining rule written back.
        /// </summary>
        public void EvaluateMinMax(SumoCode source)
        {
            string expression = source.GetProperty("Expression");
            if (string.IsNullOrEmpty(expression))
            {
                return;
            }

            string expandedExpression;
            var expandedArray = MinMaxExpansion.Expand(this, expression, out expandedExpression);
            if (expandedArray != null)
            {
                parts.Remove(expandedArray);
                expression = expandedExpression;
                source.SetProperty("Expression", expression);
                source.SetProperty("Rule", this.ToString());
            }
        }

        /// <summary>
        /// Scans for a SumN part and a SumN handling part and stops once both are found. The line
        /// gets the property "$" + the SumN part, set to the handling part, or to the first entry
        /// of SumNhandlings when no handling part was found. Example: a SumN part P with no
        /// handling part gives "$P" = SumNhandlings.First().
        /// </summary>
        internal void DistributeArray(SumoCode source)
        {
            string sumNInRule = null;
            string sumHandling = null;
            foreach (string part in parts)
            {
                if (Constants.Rule.RegexSumN.IsMatch(part))
                {
                    sumNInRule = part;
                }
                else if (Constants.Rule.SumNhandlings.Contains(part))
                {
                    sumHandling = part;
                }

                if (!string.IsNullOrEmpty(sumNInRule) && !string.IsNullOrEmpty(sumHandling))
                {
                    break;
                }
            }

            if (string.IsNullOrEmpty(sumNInRule))
            {
                return;
            }

            source.SetProperty("$" + sumNInRule, string.IsNullOrEmpty(sumHandling) ? Constants.Rule.SumNhandlings.First() : sumHandling);
            parts.Remove(sumNInRule);
            if (!string.IsNullOrEmpty(sumHandling))
            {
                parts.Remove(sumHandling);
            }
            source.SetProperty("Rule", this.ToString());
        }

        /// <summary>
        /// rule is the sum or mul part to expand and op is its joining operator. Every property
        /// whose name starts with "Expression" is rewritten, and the property names are copied to a
        /// list first because SetProperty is called inside the loop.
        /// </summary>
        public bool EvaluateSumMulRules(SumoCode source, ExpansionSource modelController, string rule, string op)
        {
            // Finds the function part that mentions the expandable argument and marks it consumed.
            // That part's argument must split at ':' into exactly two pieces, otherwise a syntax
            // error is thrown. It returns a new rule from the part with its argument replaced by
            // the text after the colon, so f(A:B) becomes f(B).
            Rule complementary_rule_from(string expandable)
            {
                string expandableWithArg = GetFunctionSyntaxParts().FirstOrDefault(p => p.Contains(expandable));
                if (string.IsNullOrEmpty(expandableWithArg))
                {
                    return null;
                }

                markedToDelete.Add(expandableWithArg);
                string arg = SourceCodeExtension.RegexArg.Match(expandableWithArg).Value;
                var details = arg.Split(':');
                if (details.Length != 2)
                {
                    throw new GUIFriendlyException("Syntax Error in rule", "@ERROR_SMT_SYNTAXERRORINRULE", ExceptionSource.ProcessCode)
                    {
                        Data = { [ExDataKey.PropertyName] = "Rule", [ExDataKey.PropertyValue] = expandableWithArg }
                    };
                }

                return new Rule(SourceCodeExtension.RegexArg.Replace(expandableWithArg, details[1]), attributes, handlings);
            }

            bool any_expanded = false;
            foreach (string property in source.PropertyNames.ToList())
            {
                if (property.StartsWith("Expression"))
                {
                    string expression = source.GetProperty(property);

                    // With argument text A and expanded symbols s1 and s2, an expression e becomes
                    // "(e with A replaced by s1)" + op + "(e with A replaced by s2)". The model
                    // lookup and the rule expansion run again for each Expression property.
                    string sum_expand()
                    {
                        string fnWithArgs = SourceCodeExtension.RegexArg.Match(rule).Value;
                        string modelId = modelController.ModelIdFrom(fnWithArgs);
                        if (modelId == null)
                        {
                            throw new GUIFriendlyException("Model cannot be extracted from rule", "@ERROR_SMT_SYNTAXERRORINRULE", ExceptionSource.ProcessCode)
                            {
                                Data = { [ExDataKey.PropertyName] = "Rule", [ExDataKey.PropertyValue] = rule }
                            };
                        }

                        var expandable___ = Expandable.ExtractInfo(fnWithArgs, modelController.GetModelPattern(modelId));
                        var expression_____ = expandable___.Item1;
                        string property___ = expandable___.Item2;

                        //Evaluate fn here: sum() or mul() predicate may not reference the headers of the logic evaluated,
                        //but here it may contain references
                        var Applicable_Rule___ = complementary_rule_from(fnWithArgs) ?? this;

                        var expandable_source_line = Applicable_Rule___.Expand(modelController.Get(modelId), expression_____);
                        if (fnWithArgs.Contains("SV"))
                        {
                            expandable_source_line = Expandable.GetSVSubset(expandable_source_line, fnWithArgs);
                        }

                        // An empty expansion returns "", which leaves the property unchanged and
                        // does not count as an expansion.
                        if (expandable_source_line.Count == 0)
                        {
                            return "";
                        }
                        List<string> final_expansion = new List<string>();
                        string fnArg = property___ ?? "Symbol";
                        foreach (SumoCode code in expandable_source_line)
                        {
                            string symbol = code.GetProperty(fnArg);
                            // Sumo symbol substitution applies only when the Symbol column is read
                            // and the applicable rule has ToSumoSymbol parts. The line's own
                            // $sumoSymbol supplies the replacement.
                            if (fnArg == "Symbol" && Applicable_Rule___.HasSumoSymbol)
                            {
                                symbol = Applicable_Rule___.ApplySumoSymbolTo(symbol, code.GetProperty("$sumoSymbol"));
                            }

                            //instead of syntactic analysis just add parenthesis
                            final_expansion.Add(expression.Replace(fnWithArgs, symbol).WrapIn('(', ')'));
                        }
                        return string.Join(op, final_expansion);
                    }

                    string op_expanded = sum_expand();
                    if (!string.IsNullOrEmpty(op_expanded))
                    {
                        any_expanded = true;
                        source.SetProperty(property, op_expanded);
                    }
                }
            }
            // The sum or mul part is removed even when nothing was expanded. The parts marked by
            // complementary_rule_from are purged here as well.
            parts.Remove(rule);
            RemoveConsumedFunctions();
            // $defer is set and the rule is rewritten only when at least one expression changed;
            // the return value reports the same condition.
            if (any_expanded)
            {
                source.SetProperty("$defer", "1");
                source.SetProperty("Rule", this.ToString());
            }
            return any_expanded;
        }

        //This may perform multi-expansion of Expandables in Rule and will produce multiple attribute symbols in the rule
        public void ExpandRuleArgs(ExpansionSource modelController) => this.Import(ExemptExpansion.Expand(modelController, this));

        /// <summary>
        /// Handles only the first ToSumoSymbol part found. It removes that part, rewrites the
        /// line's rule, and stores the part's argument text as $sumoSymbol on the line.
        /// </summary>
        internal void AddSumoSymbolTo(SumoCode source)
        {
            if (this.parts.Count == 0) return;
            var funct = this.parts.FirstOrDefault(p => p.Contains("ToSumoSymbol"));
            if (funct != null)
            {
                this.parts.Remove(funct);
                source.SetProperty("Rule", this.ToString());
                funct = SourceCodeExtension.RegexArg.Match(funct).Value;
                source.SetProperty("$sumoSymbol", funct);
            }
        }

        /// <summary>
        /// The symbol could still contain another sumo symbol that hasn't been converted yet.
        /// </summary>
        internal string ApplySumoSymbolTo(string symbol, string sumoSymbol)
        {
            // An empty sumo symbol leaves the symbol unchanged. Without a replacement object, the
            // whole sumo symbol is returned instead of the symbol.
            if (string.IsNullOrEmpty(sumoSymbol)) 
                return symbol;

            return sumoSymbolReplacement == null ? sumoSymbol : sumoSymbolReplacement.ReplaceSymbol(symbol, sumoSymbol);
        }

        internal string ApplyExpressionSumoSymbolTo(string expression, Dictionary<string, string> toSumoSymbols)
            => sumoSymbolReplacement == null ? expression : sumoSymbolReplacement.ReplaceExpression(expression, toSumoSymbols);

        /// <summary>
        /// Collects the argument text of every part containing "Exempt"; the test is a substring
        /// test, not a prefix test. Expand uses the result to skip matching lines.
        /// </summary>
        internal ISet<string> GenerateExempts()
        {
            HashSet<string> exempts = new();
            foreach (var part in parts)
            {
                if (part.Contains("Exempt"))
                {
                    exempts.Add(SourceCodeExtension.RegexArg.Match(part).Value);
                }
            }
            return exempts;
        }

        /// <summary>
        /// Same as GenerateExempts, but for parts containing "Only"; Expand uses the result to skip
        /// lines that do not match.
        /// </summary>
        internal ISet<string> GenerateNonExempts()
        {
            HashSet<string> exempts = new();
            foreach (var part in parts)
            {
                if (part.Contains("Only"))
                {
                    exempts.Add(SourceCodeExtension.RegexArg.Match(part).Value);
                }
            }
            return exempts;
        }

        public IList<SumoCode> Expand(SourceCode model, string sheetName)
        {
            IList<SumoCode> expansion;
            // A GUIFriendlyException gets the model name added and is rethrown with its stack
            // intact. Any other exception is wrapped with the model name and its message.
            try
            {
                expansion = ExpandByFunctionSyntax(model, sheetName);
            }
            catch (GUIFriendlyException gfe)
            {
                //pass along super
                gfe.Data[ExDataKey.Model] = model.Name;
                throw;
            }
            catch (Exception ex)
            {
                throw new GUIFriendlyException(ex.Message, "@ERROR_SMT_MODELERROR", ExceptionSource.Sumo)
                {
                    Data = { [ExDataKey.Model] = model.Name, [ExDataKey.ExceptionMessage] = ex.Message }
                };
            }

            var expansionResult = new List<SumoCode>();

            var exempts = GenerateExempts();
            var nonExempts = GenerateNonExempts();

            foreach (var codeLine in expansion)
            {
                // Lines whose symbol falls under Exempt or outside Only are skipped, and lines
                // with no rule of their own are kept as they are.
                if (ExpansionSymbol.SkipExemptMatch(codeLine, exempts) || ExpansionSymbol.SkipNonExemptMatch(codeLine, nonExempts))
                {
                    continue;
                }

                string rule = codeLine.GetProperty("Rule");
                if (string.IsNullOrEmpty(rule))
                {
                    expansionResult.Add(codeLine);
                    continue;
                }

                var r = CreateFrom(rule);

                // The line's own rule shares this rule's attributes. Validation strips its switch
                // parts, so if AddSumoSymbolTo then rewrites the line's Rule, the rewritten rule
                // no longer contains those switches.
                if (r.ValidateByAttributes())
                {
                    r.AddSumoSymbolTo(codeLine);
                    // The exempt checks are repeated because AddSumoSymbolTo may have set
                    // $sumoSymbol and rewritten the line's Rule.
                    if (ExpansionSymbol.SkipExemptMatch(codeLine, exempts) || ExpansionSymbol.SkipNonExemptMatch(codeLine, nonExempts))
                    {
                        continue;
                    }                    
                    expansionResult.Add(codeLine);
                }
            }

            return expansionResult;
        }

        private IList<SumoCode> ExpandByFunctionSyntax(SourceCode model, string sheetName)
        {
            var filter = new CodeQueryFilter();
            filter.SetProperty("$name", null);

            // Colon-style functions are left out here, because EvaluateSumMulRules resolves them
            // through complementary_rule_from.
            IList<string> multiArgFunctions = GetFunctionSyntaxParts()
                .Where(part => !part.Contains(':')).ToList();

            // With no function parts, the result is the sheet's tagged code (filtered by $name
            // against null using NotEqual) with handlings applied.
            if (multiArgFunctions.Count == 0)
            {
                return ProcessHandlings(model.GetTaggedCode<SumoCode>(sheetName, filter, SourceCodeExtension.NotEqual), model.Name);
            }

            var sheetTables = model.GetTablesOf(sheetName);
            if (sheetTables.Count == 0)
            {
                return Empty<SumoCode>.Elements;
            }
            // A snapshot of the full function parts is kept because TableHeaderExpansion.Expand
            // replaces multiArgFunctions through ref.
            var functionNames = multiArgFunctions.ToList();

            
            var expansion = TableHeaderExpansion.Expand(ref multiArgFunctions, sheetTables);
            // All functions were consumed by table headers, so every original function part is
            // marked for deletion. When only some are consumed, none are marked.
            if (multiArgFunctions.Count == 0)
            {
                markedToDelete.UnionWith(functionNames);
                return ProcessHandlings(expansion, model.Name);
            }

            //in case there are no expansions made, expand it as is
            if (!expansion.Any())
            {
                // If no table header matched, the sheet's tagged code is used instead, and the
                // remaining functions then act as column filters on it.
                expansion = model.GetTaggedCode<SumoCode>(sheetName, filter, SourceCodeExtension.NotEqual);
            }

            //post process
            expansion = ProcessHandlings(expansion, model.Name);

            // Column expansion keeps only lines whose function-named properties hold one of the
            // function arguments. It removes the consumed functions from the list in place.
            expansion = TableColumnExpansion.Expand(multiArgFunctions, expansion);
            if (multiArgFunctions.Count == 0)
            {
                markedToDelete.UnionWith(functionNames);
                return expansion;
            }


            return expansion;
        }

        /// <summary>
        /// Applies the model-scoped handlings first and then the Instance-scoped ones. The model
        /// key is "Scope(arg)" with its argument replaced by the model name.
        /// </summary>
        private IList<SumoCode> ProcessHandlings(IList<SumoCode> expansion, string modelName)
        {
            IList<SumoCode> handlingOverrides = Empty<SumoCode>.Elements;
            IList<SumoCode> handlingDefaults = Empty<SumoCode>.Elements;
            if (handlings != null)
            {
                var modelHandlingKey = SourceCodeExtension.RegexArg.Replace("Scope(arg)", modelName);
                handlingOverrides = handlings.GetRange(modelHandlingKey);
                handlingDefaults = handlings.GetRange("Scope(Instance)");
            }

            ReplaceHandlings(expansion, handlingOverrides);
            ReplaceHandlings(expansion, handlingDefaults);
            return expansion;
        }

        /// <summary>
        /// Updates the lines in place: each line whose Symbol equals a handling's Symbol gets that
        /// handling's Default as its Handling, using the first match only.
        /// </summary>
        private static void ReplaceHandlings(IList<SumoCode> expansion, IList<SumoCode> handlingOverrides)
        {
            if (handlingOverrides == null || !handlingOverrides.Any())
            {
                return;
            }

            foreach (var codeLine in expansion)
            {
                var handling = handlingOverrides.FirstOrDefault(ho => ho.GetProperty("Symbol") == codeLine.GetProperty("Symbol"));
                if (handling != null)
                {
                    codeLine.SetProperty("Handling", handling.GetProperty("Default"));
                }
            }
        }

        public Rule Clone() => new (this);
    }
}
