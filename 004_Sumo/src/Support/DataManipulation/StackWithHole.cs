using System;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Pseudo stack implementation, allowing to use .Back() and .Forward() methods. This means,
    /// basically working as stack, but also preserving last N operations, so back and forward
    /// will work.
    /// </summary>
    /// <typeparam name="T">Type of stored items</typeparam>
    internal class StackWithHole<T> where T : class
    {
        /// <summary>
        /// Ring buffer of the last data.Length items; once full, the oldest entry is overwritten.
        /// </summary>
        private T[] data;
        private int bottom;
        private int count;

        /// <summary>
        /// Position of the current item counted from bottom; -1 means empty. Entries above index
        /// stay readable for Forward() until the next Add or Pop.
        /// </summary>
        private int index;

        public StackWithHole(int size)
        {
            this.data = new T[size];
            this.count = 0;
            this.bottom = 0;
            this.index = -1;
        }

        /// <summary>
        /// Wraps a relative offset into the ring; adding data.Length keeps a step of -1 from going
        /// negative. With length 5, Inc(4, 1) = 0 and Inc(0, -1) = 4.
        /// </summary>
        private int Inc(int indexer, int add)
        {
            return (indexer + add + data.Length) % data.Length;
        }

        /// <summary>
        /// Adds item to the stack
        /// </summary>
        /// <param name="item">Item to be added</param>
        public void Add(T item)
        {
            // While there is room, advance; once full, slide bottom so the new item replaces the
            // oldest one.
            if (index < (data.Length - 1))
            {
                index++;
            }
            else
            {
                bottom = Inc(bottom, 1);
            }

            // Adding after Back() drops every forward entry, because count is cut to the current
            // position.
            count = index + 1;
            data[Inc(bottom, index)] = item;
        }

        /// <summary>
        /// Removes last item from the stack
        /// </summary>
        public T Pop()
        {
            if (index < 0)
            {
                return null;
            }

            T val = data[Inc(bottom, index)];

            index--;
            count = index + 1;

            return val;
        }

        /// <summary>
        /// Returns last value. Removal from the stack needs to be implemented separately
        /// </summary>
        /// <returns>Last item on the stack</returns>
        public T Back()
        {
            // Stops at the first item rather than at empty, so Back() never leaves the history
            // without a current item.
            if (index <= 0)
            {
                return null;
            }

            index--;

            return data[Inc(bottom, index)];
        }

        /// <summary>
        /// Returns next item on the stack, if index is pointing somewhere in the middle of the stack.
        /// Removal need to be implemented separately
        /// </summary>
        /// <returns>Next item, if possible or null</returns>
        public T Forward()
        {
            // Forward is only possible into entries kept by an earlier Back().
            if (index >= (count - 1))
            {
                return null;
            }

            index++;
            return data[Inc(bottom, index)];
        }

        /// <summary>
        /// Clears stack
        /// </summary>
        public void Clear()
        {
            // Stored references are not cleared; they are overwritten by later Add calls.
            count = 0;
            index = -1;
            bottom = 0;
        }

        /// <summary>
        /// Test, wether there are items before index
        /// </summary>
        /// <returns>If backwards movement possible</returns>
        public bool CanBack()
        {
            return index > 0;
        }

        /// <summary>
        /// Test wether there are items after the index
        /// </summary>
        /// <returns>If forward movement possible</returns>
        public bool CanForward()
        {
            return index < (count - 1);
        }
    }
}
