using System;
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Notifying list
    /// </summary>
    /// <typeparam name="T">Type of items</typeparam>
    internal class EventfulList<T> : List<T>
    {
        public class EventfulListEventArgs : EventArgs
        {
            public T Item
            {
                get;
                set;
            }

            public int Index
            {
                get;
                set;
            }

            public EventfulListEventArgs(T item, int index)
            {
                Item = item;
                Index = index;
            }
        }

        /// <summary>
        /// The true passed to these constructors has a meaning defined by Event, which is not shown
        /// here.
        /// </summary>
        public Event<EventfulListEventArgs> Event_Add = new Event<EventfulListEventArgs>(true);
        public Event<EventfulListEventArgs> Event_Remove = new Event<EventfulListEventArgs>(true);
        public Event Event_Clear = new Event(true);

        /// <summary>
        /// Adds new element to list and fires Event_Add event
        /// </summary>
        /// <param name="item">Item to be added to this array</param>
        public new void Add(T item)
        {
            base.Add(item);
            // The event fires after the item is stored, so handlers already see it at Count - 1.
            Event_Add.Invoke(this, new EventfulListEventArgs(item, Count - 1));
        }

        /// <summary>
        /// Inserts element to list and fires Event_Add event
        /// </summary>
        /// <param name="ix">Index of element to be inserted</param>
        /// <param name="item">Item to be inserted to this array</param>
        public new void Insert(int ix, T item)
        {
            // Handlers are only reached through these new methods. Calls made through a List<T> or
            // interface reference, or through AddRange, raise no events.
            base.Insert(ix, item);
            Event_Add.Invoke(this, new EventfulListEventArgs(item, ix));
        }

        /// <summary>
        /// Removes element from list and fires Event_Remove event
        /// </summary>
        /// <param name="ix">Index of item to be removed</param>
        public new void RemoveAt(int ix)
        {
            // The item is read before removal so the event can still report it. An invalid ix
            // throws before anything changes.
            T item = this[ix];
            base.RemoveAt(ix);
            Event_Remove.Invoke(this, new EventfulListEventArgs(item, ix));
        }

        /// <summary>
        /// Removes element from list and fires Event_Remove event
        /// </summary>
        /// <param name="item">Item to be removed</param>
        public new void Remove(T item)
        {
            base.Remove(item);
            // Index -1 means the position is unknown. The event fires even when the item was not
            // in the list.
            Event_Remove.Invoke(this, new EventfulListEventArgs(item, -1));
        }

        /// <summary>
        /// Clears list and fires event
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            Event_Clear.Invoke(this, EventArgs.Empty);
        }
    }
}
