using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SumoModelTranslator20
{
    public static class StringExtensions
    {
        /// <summary>
        /// Converts string to <see cref="double"/> value using <see cref="CultureInfo.InvariantCulture"/>.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>Converted value.</returns>
        public static double ToDouble(this string source)
        {
            return double.Parse(source, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts string to <see cref="bool"/> value or default is returned.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <param name="defaultValue">Optional default value if unable to convert.</param>
        /// <returns>Converted value or default.</returns>
        public static bool ToBool(this string source, bool defaultValue = default(bool))
        {
            bool result;
            return bool.TryParse(source, out result) ? result : defaultValue;
        }

        private static Regex ArrayIdentifier = new Regex("[a-zA-Z_]\\w*\\[\\]", RegexOptions.Compiled);
        private static Regex SafeFileName = new Regex(@"[^a-zA-Z0-9\\/#]", RegexOptions.Compiled);

        /// <summary>
        /// The "to" between the bounds of an index range, when it is not part of an identifier.
        /// </summary>
        public static readonly Regex IndexRangeSeparator = new Regex("(?<![A-Za-z_])to(?![A-Za-z_])", RegexOptions.Compiled);

        /// <summary>
        /// Determines if source is array.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>True if array, false otherwise.</returns>
        public static bool IsArray(this string source)
        {
            return ArrayIdentifier.IsMatch(source);
        }

        /// <summary>
        /// Determines if source is indexed array.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>True if indexed array, false otherwise.</returns>
        public static bool IsIndexedArray(this string source)
        {
            // "a[i]" splits into "a", "i", "" and counts as indexed, while "a[]" leaves an empty
            // middle part and does not.
            string[] symbolparts = source.Split("[]".ToCharArray());
            return symbolparts.Length > 2 && symbolparts[1] != "";
        }

        /// <summary>
        /// Converts source string to array indexers enumeration. 
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>Enumeration of array indexers.</returns>
        public static IEnumerable<string> ToArrayIndexers(this string source)
        {
            return source.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .Where(s => !string.IsNullOrWhiteSpace(s));
        }

        /// <summary>
        /// Converts source string to array index range.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>Array of string index range.</returns>
        public static Tuple<string, string> ToArrayIndexRange(this string source)
        {
            // A "to" is replaced only when it is not part of an identifier.
            source = IndexRangeSeparator.Replace(source, ",");
            var rawIndexParts = source.Split(",()".ToCharArray())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Reverse()
                .ToArray();

            // A single part only yields an index when it contains a space; the last word is
            // returned as the start and the end is left empty.
            if (rawIndexParts.Length == 1) // converts xxx[i] into -> (i,)
            {
                var indexSplit = rawIndexParts[0].Split(' ');
                return indexSplit.Length == 1
                    ? Tuple.Create("", "")
                    : Tuple.Create(indexSplit.Last(), string.Empty);
            }

            // The parts were reversed, so index 1 is the first bound and index 0 the second; "(1
            // to n)" gives ("1", "n").
            return Tuple.Create(rawIndexParts[1].Trim(), rawIndexParts[0].Trim()); // Last index calculated first ([15 to i]) 1=sec; 0=first
        }

        /// <summary>
        /// Converts source string to array of typed rules.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>List of rules.</returns>
        public static List<string> ToRules(this string source)
        {
            // Parenthesised parameter lists are swapped for placeholders p0, p1… so that ";"
            // inside them does not split rules, then restored afterwards.
            if (String.IsNullOrEmpty(source))
                return new List<string>();

            var rulesMatchers = source.ToRuleParameters();
            foreach (var m in rulesMatchers)
            {
                source = source.Replace(string.Format("({0})", m.Value), string.Format("({0})", m.Key));
            }
            var rules = source.Split(';')
                .Select(r =>
                {
                    string rule = r.Trim();

                    // Bare inherited parameter names are qualified with the "MODEL_1.." prefix.
                    bool found = StringConstants.InheritParams.Any(p => p == rule);
                    return found ? string.Format("{0}{1}{2}", "MODEL_1", "..", rule) : rule;
                })
                .ToList();

            var newRules = new List<string>();
            foreach (var rule in rules)
            {
                string newRule = rule;
                // Every placeholder found in each rule is restored.
                foreach (var m in rulesMatchers)
                {
                    string orig = string.Format("({0})", m.Key);
                    if (newRule.Contains(orig))
                    {
                        newRule = newRule.Replace(orig, string.Format("({0})", m.Value));
                    }
                }
                newRules.Add(newRule);
            }
            return newRules;
        }

        /// <summary>
        /// Keys are "p" plus the position among the non-empty "(...)" groups, counted in order of
        /// appearance.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ToRuleParameters(this string source)
        {
            return source.Split('(')
                .Select(p => new { p, paramList = p.Split(')').FirstOrDefault() })
                .Where(a => a.p.Contains(")") && !String.IsNullOrEmpty(a.paramList))
                .Select(a => a.paramList)
                .Select((p, i) => new { ParameterList = p, Index = i })
                .ToDictionary(k => $"p{k.Index}", v => v.ParameterList);
        }

        /// <summary>
        /// Converts a string "Integrated#1" or "Algebraic" to a CodeLocation (e.g. name="Integrated", offset="1" if there is no "#x" given, default is "1").
        /// </summary>
        /// <param name="source">source string.</param>
        /// <returns>CodeLocation. </returns>
        public static CodeLocation ToSolverCodeLocation(this string source)
        {
            var loc = source.Split('#');
            string name = loc[0];
            // Without "#x" the offset defaults to "1"; the name is checked with Contains, so any
            // text holding "Integrated" qualifies, and that is tested before "Algebraic".
            string offset = loc.Length > 1 ? loc[1].Trim() : "1";
            if (name.Contains("Integrated"))
            {
                return new CodeLocation("Integrated", offset);
            }
            if (name.Contains("Algebraic"))
            {
                return new CodeLocation("Algebraic", offset);
            }

            throw new Exception($"The systemcode/systemsettings contains an invalid solver code location: {name}");
        }

        public static IReadOnlyList<CodeLocation> ToCodeLocations(this string source)
        {
            // Handle string not starting with "Codelocations()"
            if (!source.StartsWith("Codelocation"))
                return new List<CodeLocation>();

            // Only the text up to the first ")" is read, and an empty list throws.
            var codeLocations = source.GetFnParams().Split(';');

            // Handle just one code location parameter
            if (codeLocations.Length == 1)
            {
                return new List<CodeLocation> { ToCodeLocation(codeLocations[0]) };
            }

            return codeLocations.Select(b => ToCodeLocation(b)).ToList();
        }

        private static CodeLocation ToCodeLocation(this string source)
        {
            var codeLocationParameters = source.Split(',');
            var codeBlockName = codeLocationParameters[0].Trim();
            var offset = codeLocationParameters.Length > 1 ? codeLocationParameters[1].Trim() : "1";
            if (StringConstants.CodeLocations.Contains(codeBlockName))
            {
                return new CodeLocation(codeBlockName, offset);
            }

            throw new Exception($"Invalid code block name: {codeBlockName}");
        }

        
        public static string GetFnParams(this string source)
        {
            var start = source.IndexOf("(") + 1;
            var end = source.IndexOf(")");
            // Math.Max keeps the length at zero or more when ")" is missing or comes before "(",
            // which then ends in the empty-parameter exception.
            var parameter = source.Substring(start, Math.Max(0, (end - start))).Trim();
            if (string.IsNullOrEmpty(parameter))
                throw new Exception($"Invalid parameter syntax: {source}");

            return parameter;
        }

        /// <summary>
        /// Extracts Simulink SV attribute name.
        /// </summary>
        /// <param name="symbol">String with symbol.</param>
        /// <returns>Symbol or empty string.</returns>
        public static string ExtractSvAttributeName(this string symbol)
        {
            // Returns the text between "MODEL_" and the first following "_SV"; for "MODEL_abc_SV"
            // that is "abc", and anything else gives "".
            if (!symbol.StartsWith("MODEL_", false, System.Globalization.CultureInfo.InvariantCulture))
                return "";

            int start = "MODEL_".Length;
            int end = symbol.IndexOf("_SV", start, StringComparison.InvariantCulture);
            return end < 0 ? "" : symbol.Substring(start, end - start);
        }

        /// <summary>
        /// Extracts Simulink PAR attribute name.
        /// </summary>
        /// <param name="symbol">String with symbol.</param>
        /// <returns>Symbol or empty string.</returns>
        public static string ExtractParAttributeName(this string symbol)
        {
            if (!symbol.StartsWith("MODEL_", false, System.Globalization.CultureInfo.InvariantCulture))
                return "";

            int start = "MODEL_".Length;
            int end = symbol.IndexOf("_PAR", start, StringComparison.InvariantCulture);
            return end < 0 ? "" : symbol.Substring(start, end - start);
        }

        public static string GetSubStringLimitedBy(this string source, char begin, char end, out int beginPos, out int endPos)
        {
            // beginPos is found first; when the end char is missing, null is returned while
            // beginPos still holds the found position. End is searched from the start, so if it
            // comes before begin, Substring throws.
            endPos = 0; // Set beginPos and endPos to zero to signal that the string was not found.
            beginPos = source.IndexOf(begin);
            if (beginPos < 0)
            {
                return null;
            }

            endPos = source.IndexOf(end);
            if (endPos < 0)
            {
                return null;
            }

            return source.Substring(beginPos+1, endPos-beginPos-1);
        }

        public static string ToSafePath(this string source)
        {
            // Every character other than letters, digits, slashes and "#" becomes "_".
            return SafeFileName.Replace(source, "_");
        }
    }
}
