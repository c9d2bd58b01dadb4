/*
 * Declares RhsReplace, which receives a string-to-string reverse alias catalog to apply.
 */
using System.Collections.Generic;

namespace SumoModelTranslator20.Interfaces
{
    public interface IAlias
    {
        void RhsReplace(Dictionary<string, string> reverseAliasCatalog);
    }
}
