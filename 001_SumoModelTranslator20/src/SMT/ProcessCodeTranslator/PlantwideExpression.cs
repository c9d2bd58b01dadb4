/*
 * Holds plant-wide expressions and turns the Sum-type ones into generated code entries. Every
 * contribution to the same calculated variable is merged into one equation whose right side joins
 * the involved variables with " + ". The merged entries become SumoCode property sets that are
 * added to a grouped cache under the caller's key. Outside callers cannot change an instance's
 * properties; only CreateEquations grows InvolvedVariable, and only on its own private copies.
 */
using System.Collections.Generic;
using Utl;
using ProcessCodeReader;

namespace SMT.ProcessCodeTranslator
{
    public class PlantwideExpression
    {
        public PlantwideExpressionType Type { get; private set; }
        public string CalculatedVariable { get; private set; }
        public string InvolvedVariable { get; private set; }
        public string Unit { get; private set; }

        public PlantwideExpression(string involvedVariable, string calculatedVariable, PlantwideExpressionType type, string unit)
        {
            Type = type;
            InvolvedVariable = involvedVariable;
            CalculatedVariable = calculatedVariable;
            Unit = unit;
        }

        /// <summary>
        /// Only Sum expressions are kept. All contributions to the same calculated variable
        /// are summed into one equation under that symbol. For example, A and B feeding N give "N =
        /// A + B".
        /// </summary>
        public static void CreateEquations(IEnumerable<PlantwideExpression> expressions,
            GroupedList<SumoCode> expansionCache,
            string key)
        {
            // Maps each calculated variable to a fresh copy of its first contribution.
            // Concatenating onto the copy leaves the caller's expression objects unchanged.
            var process_uses = new Dictionary<string, PlantwideExpression>();

            foreach (var expression in expressions)
            {
                // Expressions of any other type are dropped without notice.
                if (expression.Type == PlantwideExpressionType.Sum)
                {
                    // expression.CalculatedVariable is the N in the output equation
                    if (!process_uses.ContainsKey(expression.CalculatedVariable))
                    {
                        // The first contributor's Unit is the one kept. Units of later
                        // contributors to the same variable are ignored.
                        process_uses[expression.CalculatedVariable] = new PlantwideExpression(expression.InvolvedVariable, expression.CalculatedVariable, expression.Type, expression.Unit);
                    }
                    else
                    {
                        var pe = process_uses[expression.CalculatedVariable];
                        // For example, ("A" to "N") then ("B" to "N") turns the stored "A" into "A
                        // + B", so the equation reads N = A + B.
                        pe.InvolvedVariable += ($" + {expression.InvolvedVariable}");
                    }
                }
            }

            var cache = new List<SumoCode>();
            foreach (KeyValuePair<string, PlantwideExpression> pe in process_uses)
            {
                // Every merged equation gets the same fixed $info and $name values.
                SumoCode code = new SumoCode();
                code.SetProperty("Symbol", pe.Key);
                code.SetProperty("Expression", pe.Value.InvolvedVariable);
                code.SetProperty("Unit", pe.Value.Unit);
                code.SetProperty("$info", "Codelocation(Integrated)");
                code.SetProperty("$name", "Plantwide Expressions");
                cache.Add(code);
            }

            // Added under the key in one call, even when no Sum expressions were found and the
            // list is empty.
            expansionCache.AddRange(key, cache);
        }
    }
}
