/*
 * Event data holding one object of any type, read-only after construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(object o)
        {
            Object = o;
        }

        public Object Object { get; private set; }
    }
}
