/*
 * Stores algebraic loop settings per loop breaker, keyed by the ScalarCPPSymbol of its first
 * left-hand-side identifier, so different code objects with the same first identifier share one
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20.Utilities
{
    public class AlgebraicLoopConfiguration
    {
        public void Add(ISortableModelCode modelCode, ConfigurationData configData)
        {
            IList<TypedIdentifier> lhsIds = modelCode.GetLHSIdentifiers();
            if (!lhsIds.Any())
            {
                return;
            }

            // A code object without left-hand-side identifiers is ignored, and a later Add with
            // the same key overwrites the earlier one.
            string key = lhsIds.First().ScalarCPPSymbol;
            config[key] = configData;
        }

        public bool Contains(ISortableModelCode loopBreaker)
        {
            IList<TypedIdentifier> lhsIds = loopBreaker.GetLHSIdentifiers();
            if (!lhsIds.Any())
            {
                return false;
            }
            string key = lhsIds.First().ScalarCPPSymbol;
            return config.ContainsKey(key);
        }

        public ConfigurationData GetConfigData(ISortableModelCode loopBreaker)
        {
            var result = new ConfigurationData();
            IList<TypedIdentifier> lhsIds = loopBreaker.GetLHSIdentifiers();
            if (!lhsIds.Any())
            {
                return result;
            }

            // On a miss TryGetValue sets result to the default struct, so both failure paths
            // return all fields null.
            config.TryGetValue(lhsIds.First().ScalarCPPSymbol, out result);
            return result;
        }

        public struct ConfigurationData
        {
            public string SectionName;
            public string Target;
            public string Value;
            public string Minimum;
            public string Maximum;
        }

        private readonly Dictionary<string, ConfigurationData> config = new Dictionary<string, ConfigurationData>();
    }
}
