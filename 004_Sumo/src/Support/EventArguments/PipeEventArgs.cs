/*
 * Event data holding one Pipe, which is read-only after construction.
 */
using System;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class PipeEventArgs : EventArgs
    {        
        public Pipe Pipe { get; private set; }

        public PipeEventArgs(Pipe p)
        {
            Pipe = p;
        }
    }
}
