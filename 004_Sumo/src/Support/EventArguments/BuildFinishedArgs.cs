/*
 * Event data carrying a model file path and a WorkingTable exposed as Plant; both are read-only
 * after construction.
 */
using System;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
	class BuildFinishedArgs : EventArgs
	{
		public BuildFinishedArgs(String modelFilePath, WorkingTable plant)
		{
			ModelFilePath = modelFilePath;
			Plant = plant;
		}

		public String ModelFilePath { get; private set; }
		public WorkingTable Plant { get; private set; }		
	}
}
