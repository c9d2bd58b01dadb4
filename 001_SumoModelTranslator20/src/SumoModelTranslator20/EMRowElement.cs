/*
 * Holds one state variable and its expression, converted on construction: semicolons become
 * commas, ^ becomes pow(...) through InfixToPrefix, and InsertPlusSign puts '+' after the exponent
 * marker of each ScientificNr2Pattern match.
 */
using System;
using System.Text.RegularExpressions;

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EMRowElement : ICloneable
    {
        public string StateVariable;
        public string Expression;

        public EMRowElement(string stateVariable, string expression)
        {
            StateVariable = stateVariable;
            // Unlike ToSmtFormat, commas already present are kept as they are.
            Expression = expression.Replace(";", ",");

            Expression = Common.InfixToPrefix(Expression, '^', "pow", false);

            // Insert a + sign after the exponent marker of scientific numbers
            Expression = GMRow.ScientificNr2Pattern.Replace(Expression, InsertPlusSign);
        }

        public string InsertPlusSign(Match match)
        {
            var text = match.Value;
            var idxE = match.Value.IndexOf("e");
            if (idxE < 0)
            {
                idxE = match.Value.IndexOf("E");
            }
            text = match.Value.Insert(idxE + 1, "+");
            return text;
        }

        /// <summary>
        /// Clone passes the converted Expression back through the constructor, so the conversion
        /// runs on it again.
        /// </summary>
        public object Clone()
        {
            return new EMRowElement(StateVariable, Expression);
        }
    }
}
