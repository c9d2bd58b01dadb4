using System;
using System.Drawing;

namespace Sumo.Support.Conversion
{
    class DPIChangedEventArgs : EventArgs
    {
        public int OldDPI { get; private set; }
        public int NewDPI { get; private set; }
        /// <summary>
        /// A Graphics of the main window at the new DPI, for measuring.
        /// </summary>
        public Graphics Graphics { get; private set; }

        public DPIChangedEventArgs(int oldDPI, int newDPI, Graphics graphics)
        {
            OldDPI = oldDPI;
            NewDPI = newDPI;
            Graphics = graphics;
        }
    }
}
