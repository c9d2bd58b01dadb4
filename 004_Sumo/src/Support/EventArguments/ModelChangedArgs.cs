/*
 * Event data describing a model switch on a WorkingTable. It holds the table together with the
 * previous Model and the new Model, all read-only after construction.
 */
using System;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class ModelChangedArgs : EventArgs
    {
        public ModelChangedArgs(WorkingTable table, Model oldModel, Model newModel)
        {
            Table = table;
            OldModel = oldModel;
            NewModel = newModel;
        }
        
        public WorkingTable Table { get; private set; }
        public Model OldModel { get; private set; }
        public Model NewModel { get; private set; }
    }
}
