/*
 * Catalogs the arguments of a rule's FromSumoSymbols and ToSumoSymbol parts and uses them for text
 * substitution in symbols and expressions. Each catalog stays null when the rule has no part of
 * that kind, and its argument set then comes back empty.
 */
using ProcessCodeReader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProcessCodeLexer
{
    internal class SumoSymbolReplacement
    {
        private RuleFunctionCatalog expressionRuleFunctions;
        private RuleFunctionCatalog symbolRuleFunctions;

        /// <summary>
        /// Reads rule.Parts and both flags, so the Rule must have set HasExpressionSumoSymbol and
        /// HasSumoSymbol before this constructor runs.
        /// </summary>
        internal SumoSymbolReplacement(Rule rule)
        {
            if (rule.HasExpressionSumoSymbol)
            {
                var expFns = rule.Parts.Where(p => p.Contains("FromSumoSymbols")).ToList();
                expressionRuleFunctions = new RuleFunctionCatalog(expFns);
            }

            if (rule.HasSumoSymbol)
            {
                var symFns = rule.Parts.Where(p => p.Contains("ToSumoSymbol")).ToList();
                symbolRuleFunctions = new RuleFunctionCatalog(symFns);
            }
        }

        public ISet<string> ToSumoSymbols => symbolRuleFunctions != null ? symbolRuleFunctions.Args : new HashSet<string>();
        public ISet<string> FromSumoSymbols => expressionRuleFunctions != null ? expressionRuleFunctions.Args : new HashSet<string>();

        /// <summary>
        /// Arguments with no entry in toSumoSymbols are left as they are. Replacements run in
        /// sequence, so with "A" mapped to "X", "A+1" becomes "X+1".
        /// </summary>
        internal string ReplaceExpression(string source, Dictionary<string, string> toSumoSymbols)
        {
            foreach (string fromSumoSymbol in this.FromSumoSymbols)
            {
                string symbol = "";
                if (source.Contains(fromSumoSymbol) && toSumoSymbols.TryGetValue(fromSumoSymbol, out symbol))
                {
                    source = source.Replace(fromSumoSymbol, symbol);
                }
            }
            return source;
        }

        /// <summary>
        /// Stops after the first argument found in the source. When several occur, the set's
        /// iteration order decides which one is replaced.
        /// </summary>
        internal string ReplaceSymbol(string source, string sumoSymbol)
        {
            foreach (string toSumoSymbol in this.ToSumoSymbols)
            {
                if (source.Contains(toSumoSymbol))
                {
                    source = source.Replace(toSumoSymbol, sumoSymbol);
                    break;
                }
            }

            return source;            
        }
    }
}
