/*
 * Normalises text in two stages: it first runs DefaultPreProcessor, then applies each key-to-value
 * replacement in the dictionary's order. The shared Default instance turns every comma and period
 * left after the first stage into an underscore, so "a.b,c" becomes "a_b_c".
 */
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;

namespace ProcessCodeLexer
{
    public class SimplePreprocessor
    {
        public static SimplePreprocessor Default => defaultPreprocessor;
        static SimplePreprocessor defaultPreprocessor = new (new() {

            {",", "_"},
            {".", "_"}            
        });

        readonly Dictionary<string, string> replacements;
        public SimplePreprocessor (Dictionary<string, string> replacements) => this.replacements = replacements;

        public string Replace(string source)
        {
            source = new DefaultPreProcessor().Replace(source);
            return replacements.Aggregate(source, (current, replacement) => current.Replace(replacement.Key, replacement.Value));
        }

        /// <summary>
        /// Checks only the replacement keys, not the values or anything done by
        /// DefaultPreProcessor.
        /// </summary>
        public bool Contains(string key) => replacements.ContainsKey(key);

    }
}
