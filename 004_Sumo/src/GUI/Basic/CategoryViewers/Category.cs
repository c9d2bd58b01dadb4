/*
 * Holds one category's display state: its items, whether it is collapsed (initially yes), and the
 * Y position of its item area.
 */
using System;
using System.Collections.Generic;

namespace Sumo.GUI.Basic.CategoryViewers
{
    [Serializable]
    class Category
    {
        public float YPos { get; set; }

        public List<ObjectSelectedEventArgs> Objects { get; private set; }

        public bool Closed { get; set; }

        public Category()
        {
            Objects = new List<ObjectSelectedEventArgs>();
            Closed = true;
        }

    }
}
