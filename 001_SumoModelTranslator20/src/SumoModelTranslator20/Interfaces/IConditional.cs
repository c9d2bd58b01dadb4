/*
 * Exposes a list of condition identifiers for conditional model constructs.
 */
using System.Collections.Generic;

namespace SumoModelTranslator20.Interfaces
{
    public interface IConditional
    {
        IList<Identifier> ConditionIds { get; }
    }
}
