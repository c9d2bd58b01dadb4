/*
 * Compares identifiers by a single symbol string, so two distinct objects with the same symbol
 * count as one key in hashed collections. Identifiers compare by Symbol and typed identifiers by
 * CPPSymbol, and each hash code uses the same string so equal items hash alike.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class IdentifierComparer : IEqualityComparer<Identifier>
    {
        public Boolean Equals(Identifier identifier1, Identifier identifier2)
        {
            return identifier1.Symbol == identifier2.Symbol;
        }

        public int GetHashCode(Identifier identifier)
        {
            return identifier.Symbol.GetHashCode();
        }
    }

    [ComVisible(false)]
    public class TypedIdentifierComparer : IEqualityComparer<TypedIdentifier>
    {
        public Boolean Equals(TypedIdentifier identifier1, TypedIdentifier identifier2)
        {
            return identifier1.CPPSymbol == identifier2.CPPSymbol;
        }

        public int GetHashCode(TypedIdentifier identifier)
        {
            return identifier.CPPSymbol.GetHashCode();
        }
    }
}
