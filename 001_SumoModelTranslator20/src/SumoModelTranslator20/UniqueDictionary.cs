/*
 * Dictionary whose own Add ignores a key that is already present, keeping the first value.
 */
using System.Collections.Generic;

namespace SumoModelTranslator20
{
    public class UniqueDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public UniqueDictionary()
        {
        }

        public UniqueDictionary(IDictionary<TKey, TValue> source)
            : base(source)
        {
        }

        /// <summary>
        /// This hides the base Add, so calls made through a Dictionary or IDictionary reference
        /// still throw on duplicate keys.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (!ContainsKey(key))
            {
                base.Add(key, value);
            }
        }
    }
}
