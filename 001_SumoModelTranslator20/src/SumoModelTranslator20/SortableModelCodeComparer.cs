/*
 * Treats two code items as equal only when both are ModelCode of the same runtime type whose
 * left-hand sides are equal, which lets duplicate assignments to one target be detected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class SortableModelCodeComparer : IEqualityComparer<ISortableModelCode>
    {
        public Boolean Equals(ISortableModelCode code1, ISortableModelCode code2)
        {
            // Null, mixed types and any non-ModelCode item always compare unequal, even an item
            // compared with itself.
            if (code1 == null || code2 == null)
                return false;

            if (code1.GetType() != code2.GetType())
                return false;

            ModelCode mc1 = code1 as ModelCode;
            if (mc1 == null)
                return false;

            ModelCode mc2 = code2 as ModelCode;
            return mc1.LeftHandSide.Equals(mc2.LeftHandSide);
        }

        public int GetHashCode(ISortableModelCode code)
        {
            if (code is ModelCode)
                return (code as ModelCode).GetHashCode();
            return code.GetHashCode();
        }
    }
}
