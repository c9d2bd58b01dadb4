/*
 * Expands a sheet's tables by rule functions written as table header values. For each header
 * property whose value is exactly one of the rule's function-with-argument forms, the table's code
 * lines are tagged and collected, across all tables in their given order. Function names seen in
 * any header count as identified, even when the argument did not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using Utl;

namespace ProcessCodeLexer
{
    internal class TableHeaderExpansion
    {
        readonly RuleFunctionCatalog ruleFunction;
        readonly HashSet<string> functionNamesIdentified = new();
        readonly IList<SumoTable> sheetTables;
        private TableHeaderExpansion(IList<string> ruleFunctions, IList<SumoTable> sheetTables)
        {
            ruleFunction = new RuleFunctionCatalog(ruleFunctions);
            this.sheetTables = sheetTables;
        }

        /// <summary>
        /// Replaces the caller's list through ref with a new list, rather than editing it. The test
        /// is a prefix test, so identifying "Col" also drops "Color(x)". The caller treats an empty
        /// list as all functions consumed.
        /// </summary>
        internal static IList<SumoCode> Expand(ref IList<string> ruleFunctions, IList<SumoTable> sheetTables)
        {
            TableHeaderExpansion headerExpansion = new (ruleFunctions, sheetTables);
            IList<SumoCode> product = headerExpansion.Expand();
            
            foreach(var fnName in headerExpansion.functionNamesIdentified)
            {
                ruleFunctions = ruleFunctions.Where(rf => !rf.StartsWith(fnName)).ToList();
            }
            return product;
        }

        private IList <SumoCode> Expand()
        {
            var expansion = new List<SumoCode>();
            foreach (var sheetTable in sheetTables)
            {
                expansion.AddRange(ProcessTableHeader(sheetTable));
            }
            return expansion;
        }

        /// <summary>
        /// A table is added once for each header property that matches, so two matching properties
        /// add its lines twice.
        /// </summary>
        private IEnumerable<SumoCode> ProcessTableHeader(SumoTable table)
        {
            var expansion = new List<SumoCode>();
            foreach (var propName in table.Header.PropertyNames)
            {
                string inputProp = table.Header.GetProperty(propName);
                // The name is recorded before the full form is checked, so a header value f(z)
                // marks f as identified even when the rule only has f(a).
                var fnName = RuleFunctionCatalog.ExtractFnName(inputProp);
                if (ruleFunction.FunctionNames.Contains(fnName))
                {
                    functionNamesIdentified.Add(fnName);
                }

                // Only an exact match with a catalogued form such as f(a), as the catalog rebuilt
                // it from the rule functions, takes the table's lines.
                if (!ruleFunction.Functions.Contains(inputProp)) continue;
                
                IList<SumoCode> tableCode = table.GetCodeLines();
                TagExpansionCodeLines(table, propName, inputProp, tableCode);
                expansion.AddRange(tableCode);
            }
            return expansion;
        }

        /// <summary>
        /// Tag needed properties for income expansion or component evaluation by handling default values (e.g. "$name")
        /// Other properties, will not yet be needed for expansion by table header function
        /// </summary>
        private static void TagExpansionCodeLines (SumoTable table, string headerProperty, string headerValue, IList<SumoCode> tableCode)
        {
            // $type and $name are copied only when the header has them. The matching header
            // property is always written, so header property P = "f(a)" gives every line P =
            // "f(a)".
            foreach (var codeLine in tableCode)
            {
                var type = table.Header.GetProperty("$type");
                if (type != null)
                {
                    codeLine.SetProperty("$type", type);
                }

                var ptr = table.Header.GetProperty("$name");
                if (ptr != null)
                {
                    codeLine.SetProperty("$name", ptr);
                }

                codeLine.SetProperty(headerProperty, headerValue); //load for use by the succeeding expansion
            }

        }
    }
}
