/*
 * Wraps a List<T> with a size cap: Add and Insert do nothing once Count reaches MaxCount, and
 * lowering MaxCount trims items from the end. Every other member passes straight to the inner
 * list, so the indexer setter only replaces an item and never adds one.
 */
using System.Collections;
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// A list that guarantees that no more than <code>MaxCount</code> objects
    /// are contained in it. 
    /// </summary>
    class MaxedList<T> : IList<T>
    {
        public MaxedList(int maxcount)
        {
            _maxcount = maxcount;
        }

        public int MaxCount
        {
            get { return _maxcount; }
            // Shrinking a list of 5 items to MaxCount 3 removes the last two; a cap of zero or
            // less empties it.
            set
            {
                _maxcount = value;
                while (_lst.Count > 0 && _lst.Count > _maxcount)
                    _lst.RemoveAt(_lst.Count - 1);
            }
        }
        
        public T this[int index] 
        { 
            get { return _lst[index]; }
            set { _lst[index] = value; } 
        }
        public int Count { get { return _lst.Count; } }
        public bool IsReadOnly { get { return false; } }
        
        public void Add(T item)
        {
            // No exception or return value signals a dropped item; a cap of 0 stores nothing.
            if (_maxcount > _lst.Count)
                _lst.Add(item);
        }
        
        public void Clear() { _lst.Clear(); }
        
        public bool Contains(T item) { return _lst.Contains(item); }
        
        public void CopyTo(T[] array, int arrayIndex) { _lst.CopyTo(array, arrayIndex); }
        
        public IEnumerator<T> GetEnumerator() { return _lst.GetEnumerator(); }
        
        public int IndexOf(T item) { return _lst.IndexOf(item); }
        
        public void Insert(int index, T item)
        {
            if (_maxcount > _lst.Count) 
                _lst.Insert(index, item);
        }
        
        public bool Remove(T item) { return _lst.Remove(item); }
        
        public void RemoveAt(int index) { _lst.RemoveAt(index);  }

        private int _maxcount = 0;
        private List<T> _lst = new List<T>();

        IEnumerator IEnumerable.GetEnumerator() { return _lst.GetEnumerator(); }
    }
}
