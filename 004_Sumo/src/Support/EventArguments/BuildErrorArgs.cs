/*
 * Event data pairing an error string with a BuildState; both are fixed at construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
	class BuildErrorArgs : EventArgs
	{
		public BuildErrorArgs(String error, BuildState state)
		{
			Error = error;
			BuildState = state;
		}

		public BuildState BuildState { get; private set; }
		public String Error { get; private set; }
	}
}
