/*
 * Wraps a symbol together with C++ forms derived from it: CPPSymbol is produced by
 * Common.StringToCPP, and CPPVariableName and ScalarCPPSymbol are that text cut before its first
 * "[". Equality and hashing use only CPPSymbol, so two symbols that convert to the same C++ text
 * are equal; SumoSymbol plays no part.
 */
using System;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class Identifier : IEquatable<Identifier>
    {
        public Identifier(string idText)
        {
            SetSymbol(idText);
        }

        /// <summary>
        /// Copies every derived form but not SumoSymbol.
        /// </summary>
        public Identifier(Identifier identifier)
        {
            Symbol = identifier.Symbol;
            CPPSymbol = identifier.CPPSymbol;
            CPPVariableName = identifier.CPPVariableName;
            ScalarCPPSymbol = identifier.ScalarCPPSymbol;
        }

        public string Symbol { get; private set; }

        public string CPPVariableName { get; private set; }

        public string CPPSymbol { get; private set; }

        public string ScalarCPPSymbol { get; private set; }

        public string SumoSymbol { get; set; }

        public void SetSymbol(string symbol)
        {
            // Re-setting the same symbol skips the conversion.
            if (Symbol == symbol)
            {
                return;
            }
            Symbol = symbol;
            CPPSymbol = Common.StringToCPP(symbol);
            SetCPPVariableName();
        }


        private void SetCPPVariableName()
        {
            // Example: CPPSymbol "a[i][j]" gives variable name "a"; text without "[" is kept
            // whole.
            var idxOfArrPartBegin = CPPSymbol.IndexOf('[');
            CPPVariableName = idxOfArrPartBegin < 0 ? CPPSymbol : CPPSymbol.Remove(idxOfArrPartBegin);
            ScalarCPPSymbol = CPPVariableName;
        }

        public override string ToString()
        {
            return CPPSymbol;
        }

        public override int GetHashCode()
        {
            return CPPSymbol.GetHashCode();
        }

        public bool Equals(Identifier other)
        {
            return other != null && CPPSymbol.Equals(other.CPPSymbol);
        }
    }
}
