/*
 * Builds a new dictionary of the caller's type from the caller and the others in order, so later
 * values win on duplicate keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utl
{
	public static class DictionaryExtension
	{
		public static T MergeLeft<T,K,V>(this T me, params IDictionary<K,V>[] others)
			where T : IDictionary<K,V>, new()
		{
			T newMap = new T();
			foreach (IDictionary<K,V> src in Enumerable.Concat(new IDictionary<K,V>[] { me }, others))
			{
				foreach (KeyValuePair<K,V> p in src)
				{
					newMap[p.Key] = p.Value;
				}
			}
			return newMap;
		}
	}
}
