/*
 * Event data carrying a SumoCore together with a Success flag; both are fixed at construction.
 */
using System;
using Sumo.Engine;

namespace Sumo.Support.EventArguments
{
	class ModelLoadedArgs : EventArgs
	{
		public ModelLoadedArgs(SumoCore core, Boolean success)
		{
			Core = core;
			Success = success;
		}

		public SumoCore Core { get; private set; }
		public Boolean Success { get; private set; }
	}
}
