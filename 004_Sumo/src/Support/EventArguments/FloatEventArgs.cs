/*
 * Event data holding one read-only float set at construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class FloatEventArgs : EventArgs
    {
        public FloatEventArgs(float v)
        {
            Value = v;
        }

        public float Value { get; private set; }
    }
}
