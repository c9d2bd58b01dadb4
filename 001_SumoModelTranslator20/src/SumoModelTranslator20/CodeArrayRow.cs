/*
 * One row of an array code table: symbol, name, rules, unit and comment, plus cell expressions
 * keyed by their column header text. CreateExpressionHeaders turns each column header into a
 * LoopExpression. ExtendExpressions pads the row to a shared column set, so all rows of a
 * CodeArrayTable can be read by the same column index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20 {
    [ComVisible(false)]
    public class CodeArrayRow {
        public string Symbol { get; set; }

        public string Name { get; set; }

        public IList<string> Expressions { get; set; }

        public Dictionary<string, string> ExpressionsWithColumn { get; set; }

        public IList<string> Rules { get; set; }

        public string Unit { get; set; }

        public string Comment { get; set; }

        public CodeArrayRow()
        {
            Expressions = new List<string>();
            ExpressionsWithColumn = new Dictionary<string, string>();
        }

        public IEnumerable<LoopExpression> CreateExpressionHeaders()
        {
            // Lazy: the headers are built when enumerated, in the dictionary's enumeration order.
            return ExpressionsWithColumn.Select(expCell =>
            {
                // For a header "Expression j", child is "j", which gives indexer "j" with empty
                // From and To. For "Expression i (...)", the text before "(" is the indexer, and
                // the inside of the parentheses is split into From and To.
                string child = expCell.Key.Replace("Expression", string.Empty).Trim();
                string expressionIndexer;
                string expressionFrom = string.Empty, expressionTo = string.Empty;

                if (child.Contains("("))
                {
                    expressionIndexer = new string(child.Remove(child.IndexOf("(")).Trim().ToArray());

                    string[] expressionInterval = StringExtensions.IndexRangeSeparator.Split(child.Substring(child.IndexOf("("), child.Length - child.IndexOf("("))
                                                              .Replace("(", string.Empty).Replace(")", string.Empty)
                                                              .Trim());
                    // The text in the parentheses must split into at least two parts through
                    // StringExtensions.IndexRangeSeparator; with a single part, reading element 1
                    // throws.
                    expressionFrom = expressionInterval[0].Trim();
                    expressionTo = expressionInterval[1].Trim();
                }
                else
                {
                    expressionIndexer = new string(child.Trim().ToArray());
                }

                return new LoopExpression(expressionIndexer, expressionFrom, expressionTo);
            });
        }

        /// <summary>
        /// If a rowcell is empty
        /// </summary>
        /// <param name="allExpressionColumns"></param>
        public void ExtendExpressions(IEnumerable<string> allExpressionColumns)
        {
            string expression = "";
            // Each listed column takes this row's cell, or an empty string if the row has none.
            // Columns not in allExpressionColumns are dropped. Expressions is then rebuilt from
            // the new values.
            ExpressionsWithColumn = allExpressionColumns.ToDictionary(k => k, v => ExpressionsWithColumn.TryGetValue(v, out expression) ? expression : "");
            Expressions = ExpressionsWithColumn.Values.ToList();
        }
    }
}
