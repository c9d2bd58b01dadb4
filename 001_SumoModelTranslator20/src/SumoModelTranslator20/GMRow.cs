/*
 * Holds row data: each GMRow has a symbol, a name, a row index, a list of GMRowElement pairs of
 * state variable and expression, and a rate expression that is normalized when assigned. Both
 * classes replace commas with underscores and pass expressions through Common.InfixToPrefix.
 * ScientificNr2Pattern is also used by FunctionDefinition.
 */
using System;

#region Using directives

using System.Collections.Generic;
using System.Runtime.InteropServices;
using SumoModelTranslator20.Interfaces;
using System.Text.RegularExpressions;

#endregion

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class GMRowElement : ITypeInfoProvider
    {
        public string StateVariable;
        public string Expression;

        /// <summary>
        /// Commas are replaced before the prefix conversion, so a,b becomes a_b before
        /// Common.InfixToPrefix sees it.
        /// </summary>
        public GMRowElement(string stateVariable, string expression)
        {
            StateVariable = stateVariable.Replace(",", "_");
            Expression = expression.Replace(",", "_");
            Expression = Common.InfixToPrefix(Expression, '^', "pow");
        }

        /// <summary>
        /// Element type information is fixed: every element reports a REAL scalar, and its
        /// dimension lists are new empty lists on each call.
        /// </summary>
        public DataType DataType { get { return DataType.REAL; } }
        public ValueType ValueType { get { return ValueType.SCALAR; } }

        // Currently only scalar state variables are supported as a terms
        public IList<string> ArrayDimensionVariables
        {
            get
            {
                return new List<string>();
            }
        }

        public IList<string> InitialDimensions { get { return new List<string>(); } }
    }

    [ComVisible(false)]
    public class GMRow
    {
        // Constructor
        public GMRow()
        {
            RowElements = new List<GMRowElement>();
            Name = String.Empty;
            Symbol = String.Empty;
        }
        public IList<GMRowElement> RowElements { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        private string _rateExpression = String.Empty;
        public string RateExpression
        {
            get
            {
                return _rateExpression;
            }
            set
            {
                // Order matters: commas become underscores before semicolons become commas, so
                // k,1;k2 turns into k_1,k2 and only the original semicolons act as separators. An
                // exponent sign is then inserted, so 2e5 becomes 2e+5.
                _rateExpression = value;
                _rateExpression = _rateExpression.Replace(",", "_");
                // Rate expression is an algebraic expression separated with ";" - here this is replaced by ","
                _rateExpression = _rateExpression.Replace(";", ",");
                _rateExpression = Common.InfixToPrefix(_rateExpression, '^', "pow");
                _rateExpression = ScientificNr2Pattern.Replace(_rateExpression, InsertPlusSign);
            }
        }
        public int RowIndex { get; set; }

        /// <summary>
        /// Provides a regex match that inserts a + sign in scientific number
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public string InsertPlusSign(Match match)
        {
            var str = match.Value;
            var index = match.Value.IndexOf("e");
            if (index < 0)
                index = match.Value.IndexOf("E");
            return str.Insert(index + 1, "+");
        }

        public GMRow Clone()
        {
            // The backing field is copied directly, so the already normalized rate expression is
            // not processed again. RowElements is a fresh empty list from the constructor.
            return new GMRow { Name = Name, Symbol = Symbol, RowIndex = RowIndex, _rateExpression = _rateExpression };
        }

        public static Regex ScientificNr2Pattern = new Regex("[0-9]+(\\.[0-9]+)?[E|e]([0-9]+)+", RegexOptions.Compiled);

    }
}
