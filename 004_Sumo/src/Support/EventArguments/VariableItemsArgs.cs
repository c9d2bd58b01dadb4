/*
 * Event data carrying a list of VariableItem objects and an optional SuggestedName, which is null
 * when the constructor is called without a name.
 */
using System;
using System.Collections.Generic;
using Sumo.Engine;

namespace Sumo.Support.EventArguments
{
    class VariableItemsArgs : EventArgs
    {
        public List<VariableItem> Variables { get; private set; }
		public string SuggestedName { get; private set; }

        public VariableItemsArgs(List<VariableItem> variables, string name = null)
        {
            Variables = variables;
			SuggestedName = name;
        }        
    }
}
