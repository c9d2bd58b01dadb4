/*
 * Filters already expanded code lines by rule functions that name columns. A line whose property,
 * named after a function, holds a non-empty value is kept only when that value is one of the
 * function arguments. Lines without such a property pass unchanged.
 */
using System;
using System.Collections.Generic;
using ProcessCodeReader;
using Utl;

namespace ProcessCodeLexer
{
    internal class TableColumnExpansion
    {
        private readonly RuleFunctionCatalog ruleFunction;
        private TableColumnExpansion(IList<string> ruleFunctions) => ruleFunction = new (ruleFunctions);

        readonly HashSet<string> columnFunctionsIdentified = new ();

        /// <summary>
        /// Works on the caller's list: every function whose name appeared as a property on any
        /// line, kept or dropped, is removed from it. Example: with [Color(Red), Color(Blue)], a
        /// line with Color=Red stays and Color=Green is dropped.
        /// </summary>
        public static IList<SumoCode> Expand(IList<string> ruleFunctions, IList<SumoCode> source)
        {
            TableColumnExpansion colExpansion = new (ruleFunctions);
            IList<SumoCode> product = colExpansion.Expand(source);

            foreach (var fnIdentified in colExpansion.columnFunctionsIdentified)
            {
                // The loop runs backwards so that RemoveAt does not shift entries that have not
                // been visited yet.
                for (int i = ruleFunctions.Count - 1; i >= 0; i--)
                {
                    if (RuleFunctionCatalog.ExtractFnName(ruleFunctions[i]) == fnIdentified)
                    {
                        ruleFunctions.RemoveAt(i);
                    }
                }
            }

            return product;
        }

        private IList<SumoCode> Expand(IList<SumoCode> expansion)
        {
            var result = new List<SumoCode>();
            foreach (SumoCode code in expansion) 
            {
                var canExpand = true;
                foreach (string fn_name in ruleFunction.FunctionNames)
                {
                    var attr_value = code.GetProperty(fn_name);
                    if (!string.IsNullOrEmpty(attr_value))
                    {
                        columnFunctionsIdentified.Add(fn_name);
                        // Args pools the arguments of all function names, so a value passes when
                        // it matches the argument of any function.
                        if (!ruleFunction.Args.Contains(attr_value))
                        {
                            canExpand = false;
                            break;
                        }
                    }
                }
                if (canExpand)
                {
                    result.Add(code);
                }
            }
            return result;
        }
    }
}
