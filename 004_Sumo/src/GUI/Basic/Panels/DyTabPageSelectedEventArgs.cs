/*
 * Reports a tab selection. It carries the click point, the new and old page indexes, and whether
 * the top button was hit. Values are fixed at construction because the setters are private.
 */
using System;
using System.Drawing;

namespace Sumo.GUI.Basic.Panels
{
    class DyTabPageSelectedEventArgs : EventArgs
    {
        public Point Pos { get; private set; }
        public int Index { get; private set; }
        public int OldIndex { get; private set; }
        public bool TopButtonSelected { get; private set; }

        public DyTabPageSelectedEventArgs(Point pos, int index, int oldindex, bool topButtonSelected)
        {
            Pos = pos;
            Index = index;
            OldIndex = oldindex;
            TopButtonSelected = topButtonSelected;
        }
    }
}
