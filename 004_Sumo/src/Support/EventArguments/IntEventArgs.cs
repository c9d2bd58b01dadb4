/*
 * Event data holding one read-only int set at construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class IntEventArgs : EventArgs
    {
        public IntEventArgs(int v)
        {
            Value = v;
        }

        public int Value { get; private set; }
    }
}
