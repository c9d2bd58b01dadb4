/*
 * Keeps lists of elements under string group names. Add and AddRange create a group's list on
 * first use and append to it afterwards.
 */
namespace Utl
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class GroupedList<T>
	{
		public IEnumerable<string> GroupNames
		{
			get { return listGroups.Keys; }
		}

		public int GroupCount
		{
			get { return listGroups.Keys.Count; }
		}

		public int TotalListCount
		{
			get { return listGroups.Sum(kvp => kvp.Value.Count); }
		}

		public void AddRange(string groupName, IEnumerable<T> elements)
		{
			if (elements == null)
			{
				throw new ArgumentNullException();
			}

			if (listGroups.Keys.Contains(groupName))
			{
				listGroups[groupName].AddRange(elements);
			}
			else
			{
				// ToList copies the sequence, so later changes to the caller's collection are not
				// seen.
				listGroups[groupName] = elements.ToList();
			}
		}

		public void Add(string groupName, T element)
		{
			if (listGroups.Keys.Contains(groupName))
			{
				listGroups[groupName].Add(element);
			}
			else
			{
				listGroups[groupName] = new List<T>() { element };
			}
		}

		public IList<T> GetRange(string groupName)
		{
			if (!listGroups.Keys.Contains(groupName))
			{
				// An unknown group gives null here, whereas RangeTo gives an empty sequence.
				return null;
			}

			// Returns the stored list itself, so changes made through it change the group.
			return listGroups[groupName];
		}

		private Dictionary<string, List<T>> listGroups = new Dictionary<string, List<T>>();

		public IEnumerable<TTarget> RangeTo<TTarget>(string groupName, Func<T, TTarget> factory)
		{
			if (!listGroups.Keys.Contains(groupName))
			{
				return Empty<TTarget>.Elements;
			}

			// Select is lazy: factory runs each time the result is enumerated, against the list's
			// contents at that moment.
			return listGroups[groupName].Select(element => factory(element));
		}

		public void Clear()
		{
			// The dictionary itself is emptied, so the instance stays usable after this.
			foreach (var key in listGroups.Keys.ToList())
			{
				listGroups[key] = null;
			}

			listGroups.Clear();
		}
	}
}
