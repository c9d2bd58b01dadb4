/*
 * Event data holding one read-only boolean set at construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class BoolEventArgs : EventArgs
    {
        public BoolEventArgs(bool v)
        {
            Value = v;
        }

        public bool Value { get; private set; }
    }
}
