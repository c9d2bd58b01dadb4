/*
 * Declares Relocate, which takes puName, a symbol, a relocation list of model code and a
 * string-keyed lookup of model code lists.
 */
using System.Collections.Generic;

namespace SumoModelTranslator20.Interfaces
{
    public interface IRelocateCVAR
    {
        void Relocate(string puName, string symbol, List<ISortableModelCode> relocationTable, Dictionary<string, List<ISortableModelCode>> lookupTable);
    }
}
