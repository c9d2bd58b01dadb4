/*
 * Turns a rule bound such as "<=100" or ">=0" into a Min or Max call wrapped around an expression.
 */
using System.Linq;

namespace ProcessCodeLexer.RuleHandling
{
    internal class MinMaxExpansion
    {
        const string MinOperator = "<=";
        const string MaxOperator = ">=";
        readonly string expression;
        readonly Rule rule;

        MinMaxExpansion(Rule rule, string expression)
        {
            this.rule = rule;
            this.expression = expression;
        }
        internal static string Expand(Rule rule, string expression, out string expanded)
        {
            var expander = new MinMaxExpansion(rule, expression);
            return expander.Expand(out expanded);
        }

        /// <summary>
        /// The first rule part containing "&lt;=" wins, and "&gt;=" is checked only if there is
        /// none. For example, expression "x" with part "&lt;=100" gives "Min(x;100)" and returns
        /// "&lt;=100". With neither operator, expanded is the unchanged expression and the result
        /// is null.
        /// </summary>
        string Expand(out string expanded)
        {
            expanded = expression;
            string min = rule.Parts.FirstOrDefault(p => p.Contains(MinOperator));
            if (min != null)
            {
                expanded = "Min(" + expression + ";";
                expanded += min.Replace(MinOperator, "") + ")";
                return min;
            }
            string max = rule.Parts.FirstOrDefault(p => p.Contains(MaxOperator));
            if (max != null)
            {
                expanded = "Max(" + expression + ";";
                expanded += max.Replace(MaxOperator, "") + ")";
                return max;
            }
            return null;
        }
    }
}
