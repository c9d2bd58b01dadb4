/*
 * Validates and expands the code lines of one sheet into a flat list. ExpandCodeLines walks the
 * source in order. For each line it stamps the line's position and sheet, checks conditions and
 * array-table indexing, and builds a Rule. It then absorbs the line into a CompositArray, hands it
 * to the Expander, or passes it through with its symbol mapped via the default SV expansion.
 * Failures surface as GUIFriendlyException carrying the line's $row. ExpansionSymbol handles
 * ';'-joined symbol lists and the exempt filters that test a line's Symbol, $sumoSymbol and
 * $expSymbol properties.
 */
using ProcessCodeReader;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Utl;
using System.IO;

namespace ProcessCodeLexer {
    /// <summary>
    /// Treats text of symbols joined by ';' as a small set, and matches code lines against such
    /// lists or against exempt symbol sets.
    /// </summary>
    internal static class ExpansionSymbol {
        const string Separator = ";";
        const char SeparatorChar = ';';

        /// <summary>
        /// Adds source unless target already contains it; this is a substring test on the joined
        /// text, so target "ab;c" with source "b" returns "ab;c" unchanged. An empty target yields
        /// source alone.
        /// </summary>
        internal static string Append (string target, string source) {
            if (target.Contains (source)) return target;
            return string.IsNullOrEmpty (target) ? source : target + Separator + source;
        }

        /// <summary>
        /// Empty source gives a single empty element, not an empty sequence.
        /// </summary>
        internal static IEnumerable<string> Split (string source) {
            return source.Split (SeparatorChar);
        }

        /// <summary>
        /// Tries each symbol of the list in order and returns the first code line whose Symbol
        /// property equals it, paired with that symbol, so earlier symbols take priority; null when
        /// no symbol matches any line.
        /// </summary>
        internal static Tuple<SumoCode, string> FindBySymbol (string expansionSymbol, IList<SumoCode> expansionCodeLines) {
            foreach (var symbol in Split(expansionSymbol)) {
                var expansionLine = expansionCodeLines.FirstOrDefault(item => item.GetProperty("Symbol") == symbol);
                if (expansionLine != null) {
                    return Tuple.Create(expansionLine, symbol);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first symbol of the list that is also a property name of codeLine, or null.
        /// </summary>
        internal static string FindByProperty (string expansionSymbol, SumoCode codeLine) {
            foreach (var symbol in Split (expansionSymbol)) {
                var found = codeLine.PropertyNames.FirstOrDefault(pn => pn == symbol);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// True when any symbol in the line's ';'-joined $expSymbol is in exempts; a null set never
        /// matches and a missing $expSymbol is read as empty text.
        /// </summary>
        internal static bool IsExemptMatch (this SumoCode codeLine, ISet<string> exempts) {
            if (exempts == null) return false;
            return exempts.Intersect((codeLine.GetProperty("$expSymbol") ?? "").Split(SeparatorChar)).Any();
        }

        /// <summary>
        /// True when the line's Symbol, or failing that its $sumoSymbol, is listed in exempts. A
        /// null or empty set never skips.
        /// </summary>
        internal static bool SkipExemptMatch (this SumoCode codeLine, ISet<string> exempts) {
            if (exempts == null || exempts.Any() == false) return false;
            var symbol = codeLine.GetProperty("Symbol");
            if (exempts.Contains(symbol)) return true;
            symbol = codeLine.GetProperty("$sumoSymbol");
            return exempts.Contains(symbol);
        }

        /// <summary>
        /// Inverse filter: a non-empty set keeps only lines whose Symbol or $sumoSymbol it lists
        /// and returns true (skip) for all others; a null or empty set skips nothing.
        /// </summary>
        internal static bool SkipNonExemptMatch (this SumoCode codeLine, ISet<string> nonExempts) {
            if (nonExempts == null || nonExempts.Any() == false) return false;
            var symbol = codeLine.GetProperty("Symbol");
            if (nonExempts.Contains(symbol) == false) {
                symbol = codeLine.GetProperty("$sumoSymbol");
                if (nonExempts.Contains(symbol) == false) return true;
            }
            return false;
        }
    }

    public static class LexerExtension {
        /// <summary>
        /// Takes the index from group 2 of the array indexer pattern. If the name does not match,
        /// it falls back to the trimmed text after prefix, or to empty text when the name is no
        /// longer than prefix. Example: a non-matching "Expression k" with prefix "Expression"
        /// gives "k".
        /// </summary>
        private static string ExtractArrayIndexPart (SumoCode arrayBlock, string propertyName, string prefix) {
            var m = ProcessCodeLexer.Constants.Expansion.RegexArrayExpressionIndexer.Match (propertyName);
            return m.Success ? m.Groups[2].Value : prefix.Length < propertyName.Length ? propertyName.Substring (prefix.Length).Trim () : "";
        }

        /// <summary>
        /// Scans Expression* and Default* property names in order and returns the index (group 2)
        /// of the first one matching the array indexer pattern, reporting that name through
        /// propertyName; returns empty text with propertyName left empty when none match.
        /// </summary>
        public static string ExtractIndexSymbol (SumoCode arrayBlock, out string propertyName) {
            propertyName = "";
            foreach (var pn in arrayBlock.PropertyNames.Where (pn => pn.StartsWith ("Expression") || pn.StartsWith ("Default"))) {
                var m = ProcessCodeLexer.Constants.Expansion.RegexArrayExpressionIndexer.Match (pn);
                if (m.Success) {
                    propertyName = pn;
                    return m.Groups[2].Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Drills through three patterns: the indexer's group 3, then group 4 of the boundaries
        /// pattern within it, then the first expression token there. Any failed match yields empty
        /// text, which ValidateBoundaryUsage treats as nothing to check.
        /// </summary>
        private static string ExtractBoundarySymbol (string propertyName) {
            var m = ProcessCodeLexer.Constants.Expansion.RegexArrayExpressionIndexer.Match (propertyName);
            if (m.Success) {
                m = ProcessCodeLexer.Constants.Expansion.RegexArrayBoundaries.Match (m.Groups[3].Value);
                if (m.Success) {
                    m = ProcessCodeLexer.Constants.Rule.RegexExpressionTokens.Match (m.Groups[4].Value);
                    if (m.Success) return m.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Ensuring from explicit text that for Array table
        /// 1. there is index expression in any property namely expression or default.
        /// 2. any expression that uses an expansion function, the expression must contain index variable.
        /// 3. the indexer variable must match with the dimension variable.
        /// </summary>
        /// <param name="codeLine"></param>
        /// <param name="rule"></param>
        private static void ValidateArrayTableIndexer (SumoCode codeLine, Rule rule) {
            if (codeLine.GetProperty("$type") != "Array") return; //// no matter if it is expandable or not.
            // The dimension is read before the loop, so a missing array rule fails before any
            // property is examined. Example: array rule "[0..N]" gives "N", which is then trimmed
            // of ArrayNotationChars.
            var dimensionVariable = get_dimension().Trim(Constants.Expansion.ArrayNotationChars);
            // ToList fixes the names before the loop writes $indexes onto the same line. A bare
            // Expression or Default name yields an empty index and is rejected by
            // ValidateEmptyIndex, so each such property of an Array line must carry an index.
            foreach (var propertyName in codeLine.PropertyNames.Where(pn => pn.StartsWith("Expression") || pn.StartsWith("Default")).ToList()) {
                var index = extract_array_index(codeLine, propertyName);
                ValidateEmptyIndex(codeLine, index, propertyName);
                // Names matching the expression function pattern must use their index in the value
                // and agree with the dimension at their boundary; when several match, $indexes
                // keeps the last one's index. Other names need a numeric index or one containing
                // the dimension variable.
                if (ProcessCodeLexer.Constants.Rule.RegexExpressionFunctions.Match(propertyName).Success) {
                    ValidateIndexUsage(codeLine, index, propertyName);
                    ValidateBoundaryUsage(codeLine, dimensionVariable, propertyName);
                    codeLine.SetProperty("$indexes", index);
                } else
                    ValidateIndexer(codeLine, index, dimensionVariable, propertyName);
            }
            // Returns the upper bound of the first array rule by stripping brackets, splitting on
            // ".." and taking the last part. With no array rule, a line with a Symbol is an error,
            // while one without a Symbol gets the empty rule back.
            string get_dimension() {
                var arrayRule = rule.PeekFirstArrayRule();
                if (string.IsNullOrEmpty(arrayRule)) {
                    if (string.IsNullOrEmpty(codeLine.GetProperty("Symbol")) == false)
                        throw new GUIFriendlyException(Messages.MissingArrayRule, "@ERROR_SMT_MISSINGARRAYRULE", ExceptionSource.ProcessCode) { Data = { { ExDataKey.Row, codeLine.GetProperty("$row") } } };
                } else
                    return arrayRule.Trim(new[] { '[', ']' }).Split(new[] { ".." }, StringSplitOptions.RemoveEmptyEntries).Last();
                return arrayRule;
            }
            // Tries the text after "Expression" first and only then the text after "Default", so a
            // Default* name is resolved by the second attempt when the first yields empty text.
            string extract_array_index (SumoCode arrayBlock, string propertyName) {
                if (propertyName == "Expression" || propertyName == "Default") return "";
                var index = ExtractArrayIndexPart (arrayBlock, propertyName, "Expression");
                return string.IsNullOrEmpty(index) ? ExtractArrayIndexPart (arrayBlock, propertyName, "Default") : index;
            }
        }

        private static void ValidateEmptyIndex (SumoCode codeLine, string index, string propertyName) {
            // Rejects an empty index and any index containing a space.
            if (string.IsNullOrEmpty(index) || index.Contains(' '))
                throw new GUIFriendlyException(Messages.MissingIndexArrayTable, "@ERROR_SMT_MISSINGINDEXARRAYTABLE", ExceptionSource.ProcessCode) {
                    Data = {
                        { ExDataKey.Row, codeLine.GetProperty("$row")  },
                        { ExDataKey.PropertyName, propertyName }
                    }
                };
        }

        /// <summary>
        /// Scans the property's value for array index parts and throws when any of them is exactly
        /// "[]", brackets with nothing between them. A value with no index parts passes.
        /// </summary>
        private static void ValidateIndexUsage (SumoCode codeLine, string index, string propertyName) {
            var expression = codeLine.GetProperty(propertyName);
            var matches = ProcessCodeLexer.Constants.Expansion.RegexArrayIndexPart.Matches(expression);
            if (matches.Count == 0) return;
            if (matches.OfType<Match>().Select(m => m.Value).Distinct().ToList().Contains("[]")) {
                throw new GUIFriendlyException(Messages.MissingIndexUsage, "@ERROR_SMT_MISSINGINDEXUSAGE", ExceptionSource.ProcessCode) {
                    Data = {
                        { ExDataKey.Row, codeLine.GetProperty("$row") },
                        { ExDataKey.PropertyName, propertyName },
                        { ExDataKey.Code, expression }
                    }
                };
            }
        }

        /// <summary>
        /// Lines without a Symbol are skipped. Otherwise the boundary named in the property name
        /// must equal the dimension variable: with dimension "N", boundary "M" throws and an empty
        /// boundary passes.
        /// </summary>
        private static void ValidateBoundaryUsage (SumoCode codeLine, string dimensionVariable, string propertyName) {
            if (string.IsNullOrEmpty(codeLine.GetProperty("Symbol"))) return; //// adhoc formula
            var boundarySymbol = ExtractBoundarySymbol(propertyName);
            if (!string.IsNullOrEmpty(boundarySymbol) && boundarySymbol != dimensionVariable) {
                throw new GUIFriendlyException(Messages.ArrayBoundaryMismatch, "@ERROR_SMT_ARRAYBOUNDARYMISMATCH", ExceptionSource.ProcessCode) {
                    Data = {
                        { ExDataKey.Row, codeLine.GetProperty("$row") },
                        { ExDataKey.PropertyName, propertyName },
                        { ExDataKey.Code, boundarySymbol },
                        { ExDataKey.CodeAlternative, dimensionVariable }
                    }
                };
            }
        }

        /// <summary>
        /// A numeric index always passes. Otherwise the check is a substring test: with dimension
        /// "N", index "N-1" passes, while "i" throws, reporting its first expression token "i"
        /// against "N".
        /// </summary>
        private static void ValidateIndexer (SumoCode codeLine, string index, string dimensionVariable, string propertyName) {
            int i = 0;
            if (int.TryParse(index, out i)) return;
            if (index.Contains(dimensionVariable) == false) {
                var boundarySymbol = ProcessCodeLexer.Constants.Rule.RegexExpressionTokens.Matches(index).OfType<Match>().Select(m => m.Value).Distinct().First();
                throw new GUIFriendlyException(Messages.ArrayBoundaryMismatch, "@ERROR_SMT_ARRAYBOUNDARYMISMATCH", ExceptionSource.ProcessCode) {
                    Data = {
                        { ExDataKey.Row, codeLine.GetProperty("$row") },
                        { ExDataKey.PropertyName, propertyName },
                        { ExDataKey.Code, boundarySymbol },
                        { ExDataKey.CodeAlternative, dimensionVariable }
                    }
                };
            }
        }

        /// <summary>
        /// Maps each sumo symbol that a line's Rule declares to that line's Symbol, building the
        /// Rule without attributes or handlings. When two lines declare the same sumo symbol, the
        /// later line wins.
        /// </summary>
        public static Dictionary<string, string> ExtractToSumoSymbols (IList<SumoCode> codeLines) {
            var dct = new Dictionary<string, string>();
            foreach(var cl in codeLines) {
                var rule = new Rule(cl.GetProperty("Rule"), null, null);
                foreach(var sv in rule.ToSumoSymbols) {
                    dct[sv] = cl.GetProperty("Symbol");
                }
            }
            return dct;
        }

        /// <summary>
        /// Overload for callers that need only the index, not the property name it came from.
        /// </summary>
        public static string ExtractIndexSymbol(SumoCode arrayBlock) {
            string propertyName = "";
            return ExtractIndexSymbol(arrayBlock, out propertyName);
        }

        /// <summary>
        /// Matches a single '=' with a character before it other than !, &lt;, &gt; or = and a
        /// character after it other than '='. So "a = b" matches while "a == b", "a &lt;= b" and "a
        /// != b" do not; a '=' at the very start or end is not matched.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex RegexCStyleEquality = new System.Text.RegularExpressions.Regex("[^!<>=]=[^=]", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Applies to every line except C++ Code, not only to If rows: each Expression* property
        /// and the Condition property are checked, and the first match throws.
        /// </summary>
        static void ValidateIfCondition(SumoCode codeLine) {
            if (codeLine.GetProperty("$type") != "C++ Code") {
                foreach (var propertyName in codeLine.PropertyNames)
                {
                    if (propertyName.StartsWith("Expression") || propertyName == "Condition")
                    {
                        var expression = codeLine.GetProperty(propertyName);
                        if (RegexCStyleEquality.IsMatch(expression))
                            throw new GUIFriendlyException("Please use '==' instead of '=' in If condition.", "@ERROR_SMT_IFCONDITION", ExceptionSource.ProcessCode)
                            {
                                Data = {
                            { ExDataKey.Row, codeLine.GetProperty("$row")  }
                        }
                            };
                    }
                }
            }
        }

        /// <summary>
        /// Appends results to expandedCodeAccumulator in source order. compositArray persists
        /// across iterations, so lines it absorbs produce no output until a later line is not
        /// absorbed.
        /// </summary>
        public static void ExpandCodeLines (this Expander exp, IPreProcess preprocessor, IList<SumoCode> source, string sheetName, List<SumoCode> expandedCodeAccumulator, IList<SumoCode> attributes = null, GroupedList<SumoCode> handlings = null) {
            // row counts positions in source from 1 and goes into $line; error reports use the
            // separate $row property.
            int row = 0;
            var compositArray = new CompositArray();
            // Built once per call from the expander's default SV expansion lines, and used below
            // to rename symbols of lines that need no expansion.
            var dct = ExtractToSumoSymbols(exp.GetDefaultSVExpansion ());
            foreach (var codeLine in source) {
                row++;
                codeLine.SetProperty("$line", row.ToString());
                codeLine.SetProperty("$sheet", sheetName);
                // Runs before the attribute check, so even lines later dropped by
                // ValidateByAttributes must pass it.
                ValidateIfCondition(codeLine);
                Rule rule = new Rule(codeLine.GetProperty("Rule"), attributes, handlings);
                rule.DistributeArray(codeLine);
                // A line failing the attribute check is dropped: it is neither expanded nor added
                // to the accumulator.
                if (rule.ValidateByAttributes()) {
                    rule.EvaluateMinMax(codeLine);
                    if (sheetName == "Parameters") codeLine.SetProperty("$role", "par");
                    // Checked after the Parameters test, so a Dimension line on the Parameters
                    // sheet ends with role dim.
                    if (rule.GetVariableType() == "Dimension") {
                        codeLine.SetProperty("$role", "dim");
                        // PlusOne raises by one each of Default, Low limit and High limit that
                        // parses as an integer, e.g. Default "5" becomes "6"; empty or non-integer
                        // values stay as they are.
                        if (rule.Contains("PlusOne")) {
                            int temp;
                            string str = codeLine.GetProperty("Default");
                            if (!string.IsNullOrEmpty(str) && int.TryParse(str, out temp)) {
                                str = (temp + 1).ToString();
                                codeLine.SetProperty("Default", str);
                            }
                            str = codeLine.GetProperty("Low limit");
                            if (!string.IsNullOrEmpty(str) && int.TryParse(str, out temp)) {
                                str = (temp + 1).ToString();
                                codeLine.SetProperty("Low limit", str);
                            }
                            str = codeLine.GetProperty("High limit");
                            if (!string.IsNullOrEmpty(str) && int.TryParse(str, out temp)) {
                                str = (temp + 1).ToString();
                                codeLine.SetProperty("High limit", str);
                            }
                        }
                    }
                    if (rule.IsArray) {
                        codeLine.SetProperty("$[]", "1");
                        // Array-type lines without a sum must show array notation in their Symbol.
                        if ((codeLine.GetProperty("$type") ?? "") == "Array" && rule.HasSum == false) {
                            var symbol = codeLine.GetProperty("Symbol") ?? "";
                            if (Constants.Expansion.RegexArrayIndexPart.Match(symbol).Success == false) {
                                throw new GUIFriendlyException("Missing array notation", "@ERROR_SMT_MISSINGARRAYNOTATION", ExceptionSource.Sumo, null) {
                                    Data = {
                                        { Utl.ExDataKey.Row, codeLine.GetProperty("$row") }
                                    }
                                };
                            }
                        }
                    }
                    // Runs after the array checks and before expansion, so $indexes is already on
                    // the line when the expander receives it.
                    ValidateArrayTableIndexer(codeLine, rule);
                    // True means the line was absorbed into the pending composite array and
                    // nothing more is done with it now. On false, a non-empty composite is
                    // expanded together with this line and then replaced by a fresh one.
                    if (compositArray.AddRow(codeLine) == false) {
                        ExpansionStatus expStatus;
                        IList<SumoCode> expansionCodeLines;
                        try {
                            if (compositArray.IsEmpty) {
                                expStatus = exp.Expand (codeLine, rule, out expansionCodeLines);
                            } else {
                                expStatus = compositArray.Expand (exp, codeLine, rule, out expansionCodeLines);
                                compositArray = new CompositArray();
                            }
                        } catch (GUIFriendlyException x) {
                            x.Data[ExDataKey.Row] = codeLine.GetProperty("$row");
                            throw;
                        } catch (Exception x) {
                            throw new GUIFriendlyException(x.Message, "@ERROR_SMT_EXPANDCODELINES", ExceptionSource.Sumo, x) {
                                Data = {
                                    { ExDataKey.Row, codeLine.GetProperty("$row") },
                                    { ExDataKey.ExceptionMessage, x.Message }
                                }
                            };
                        }
                        // A line needing no expansion is kept itself. When dct lists its Symbol,
                        // that Symbol is swapped for the sumo symbol and its Expression is
                        // rewritten through the same map. It is then registered with SVCalculator
                        // as a derivative, or else as non-expandable.
                        if (expStatus == ExpansionStatus.NotNeeded) {
                            var symbol = codeLine.GetProperty("Symbol");
                            if (!string.IsNullOrEmpty(symbol) && dct.TryGetValue (symbol, out var sumoSymbol)) {
                                codeLine.SetProperty("Symbol", sumoSymbol);
                                var expression = codeLine.GetProperty("Expression");
                                codeLine.SetProperty("Expression", rule.ApplyExpressionSumoSymbolTo(expression, dct));
                            }
                            if (exp.SVCalculator.AddDerivative(codeLine) == false) {
                                exp.SVCalculator.AddNonExpandable(codeLine);
                            }
                            // C++ Code lines are passed on without preprocessing.
                            if (codeLine.GetProperty("$type") != "C++ Code") {
                                preprocessor.ExecuteOn(codeLine, new[] { "Symbol", "Expression", "Default", "Condition" });
                            }
                            expandedCodeAccumulator.Add(codeLine);
                        } else {
                            // Only the generated lines are kept, preprocessed on the same four
                            // properties; the original line itself is not added.
                            if (expansionCodeLines.Count > 0) {
                                preprocessor.ExecuteOn(expansionCodeLines, new[] { "Symbol", "Expression", "Default", "Condition" });
                                expandedCodeAccumulator.AddRange(expansionCodeLines);
                                expansionCodeLines = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
