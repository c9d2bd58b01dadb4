/*
 * Event data for a text broadcast: the message, its BroadCastType and an IDobject of any type, all
 * fixed at construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class TextBroadcasterArgs : EventArgs
    {
        public object IDobject { get; private set; }
        public BroadCastType BroadCastType { get; private set; }
        public string Message { get; private set; }

        public TextBroadcasterArgs(object id, BroadCastType t, string m)
        {
            Message = m;
            IDobject = id;
            BroadCastType = t;
        }
    }
}
