/*
 * Describes a model code entry by its left-hand symbol and typed identifiers, its right-hand
 * identifiers, a loop-breaker flag and a settable CodeLocation, and lets it write its C++ form
 * into a caller's StringBuilder.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SumoModelTranslator20.Interfaces
{
    [ComVisible(false)]
    public interface ISortableModelCode
    {
        bool CanBeLoopbreaker { get; }
        CodeLocation CodeLocation { get; set; }
        string GetLHSsymbol();
        IList<TypedIdentifier> GetLHSIdentifiers();
        IList<Identifier> GetRHSIdentifiers();
        void ToCPPString(ref StringBuilder strBuilder);
    }
}
