/*
 * Wraps a string-keyed Dictionary so that every lookup, insert and removal first lowercases the
 * key with the invariant culture, which makes "Flow" and "FLOW" the same entry.
 */
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation
{
    class CaselessDictionary<V>
    {
        public V this[string key]
        {
            // A null key throws in ToLowerInvariant before the dictionary is reached; a missing
            // key throws KeyNotFoundException.
            get { return dict[key.ToLowerInvariant()]; }
            set { dict[key.ToLowerInvariant()] = value; }
        }

        public bool ContainsKey(string key)
        {
            return dict.ContainsKey(key.ToLowerInvariant());
        }

        public void Add(string key, V value)
        {
            // Throws if a key that differs only in case was already added.
            dict.Add(key.ToLowerInvariant(), value);
        }

        /// <summary>
        /// Keys are exposed in their stored lowercase form, not as they were passed in.
        /// </summary>
        public Dictionary<string, V>.KeyCollection Keys
        {
            get { return dict.Keys; }
        }

        public Dictionary<string, V>.ValueCollection Values
        {
            get { return dict.Values; }
        }

        public void Remove(string key)
        {
            dict.Remove(key.ToLowerInvariant());
        }

        public void Clear()
        {
            dict.Clear();
        }

        public Dictionary<string, V>.Enumerator GetEnumerator()
        {
            return dict.GetEnumerator();
        }

        public int Count { get { return dict.Count; } }

        private Dictionary<string, V> dict = new Dictionary<string, V>();
    }
}
