/*
 * Defines the expansion outcomes and the calculator contract: register derivative and state lines,
 * then emit generated lines into an accumulator.
 */
using System.Collections.Generic;
using ProcessCodeReader;

namespace ProcessCodeLexer
{
    public enum ExpansionStatus
    {
        NotNeeded,
        Successful,
        Failed
    }
    public interface IProcessStateVariable
    {
        bool AddDerivative(SumoCode codeLine);
        bool AddNonExpandable(SumoCode codeLine);
        bool AddExpandable(SumoCode codeLine);
        void Execute(List<SumoCode> accumulator);
    }
}
