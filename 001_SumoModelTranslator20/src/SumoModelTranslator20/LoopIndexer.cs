/*
 * Rewrites a source snippet for a list of loop expressions and collects the results. ApplyRegTest
 * first replaces qualifying uses of the first non-empty indexer with that indexer plus one, then
 * runs every match of ModelCodeBase.IndexedIdentifierPattern through ReplaceIndexedIdentifier,
 * which inserts the loop indices. ReplaceIndexedIdentifier reads the expressions stored by the
 * current ApplyRegTest call. Output of every call is appended to one buffer that ToString returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class LoopIndexer
    {
        private StringBuilder accumulator = new StringBuilder();

        private IList<LoopExpression> LoopExpressions;

        private static Regex TokensWithoutOpenBracket = new Regex(@"(?<!\[)([_a-zA-Z][\w.]*)", RegexOptions.Compiled);

        public void ApplyRegTest(IList<LoopExpression> loopExpressions, string source)
        {
            // With no loop expressions nothing is appended, not even the unchanged source.
            if (!loopExpressions.Any())
                return;
            LoopExpressions = loopExpressions;

            string newSource = ""; 
            var loopExpression = loopExpressions.FirstOrDefault(e => !String.IsNullOrEmpty(e.Indexer));
            if (loopExpression != null)
            {
                string indexExpression = "(" + loopExpression.Indexer + "+1)";
                int last = 0;
                foreach (Match match in TokensWithoutOpenBracket.Matches(source))
                {
                    if (match.Value == loopExpression.Indexer)
                    {
                        bool found = false;
                        int j = 0;
                        // Scans left from the token: a ']' or '=' reached first qualifies it, a
                        // '[' reached first disqualifies it, and reaching the start of the source
                        // also qualifies it. Example: in "y[] = i" the scan from i hits '=' first,
                        // so the text becomes "y[] = (i+1)".
                        for (j = match.Index - 1; j >= 0; j--)
                        {
                            if (source[j] == ']' || source[j] == '=')
                            {
                                found = true;
                                break;
                            }
                            if (source[j] == '[')
                                break;
                        }
                        // newSource is built from the text between qualifying matches, with each
                        // qualifying occurrence of the indexer replaced by the index expression.
                        if (found || j < 0)
                        {
                            newSource += source.Substring(last, match.Index - last) + indexExpression;
                            last = match.Index + match.Length;
                        }
                    }
                }
                if (newSource.Length > 0)
                    newSource += source.Substring(last);
            }
            
            // newSource stays empty when no occurrence qualified, and the original source is used
            // instead.
            if (!String.IsNullOrEmpty(newSource))
                source = newSource;
            accumulator.Append(ModelCodeBase.IndexedIdentifierPattern.Replace(source, ReplaceIndexedIdentifier));

        }

        public override string ToString()
        {
            return accumulator.ToString();
        }

        private string ReplaceIndexedIdentifier(Match match)
        {
            StringBuilder accum = new StringBuilder();
            string replacement;

            for (int i = 0; i < LoopExpressions.Count; i++)
            {
                // An expression with an empty To contributes its From, otherwise its Indexer.
                string loopIndex = string.IsNullOrEmpty(LoopExpressions[i].To) ? LoopExpressions[i].From : LoopExpressions[i].Indexer;
                // The pieces join as "a][b][c" for three expressions and just "a" for one, so
                // inserting after the '[' of "x[]" yields "x[a][b][c]" or "x[a]".
                if (i == 0)
                {
                    accum.Append(loopIndex);
                    if (LoopExpressions.Count > 1)
                        accum.Append("]");
                }
                if (i > 0 && i < LoopExpressions.Count - 1)
                    accum.Append('[').Append(loopIndex).Append("]");
                if (i == LoopExpressions.Count - 1 && i > 0)
                    accum.Append('[').Append(loopIndex);
            }

            replacement = Common.StringToCPP(accum.ToString());

            return match.Value.Insert(match.Value.IndexOf("[]") + 1, replacement);
        }

    }
}
