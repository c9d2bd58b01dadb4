/*
 * Event data carrying Time and StopTime as doubles; both are fixed at construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
	class CallbackEndedEventArgs : EventArgs
	{
		public CallbackEndedEventArgs(double time, double stopTime)
		{
			Time = time;
			StopTime = stopTime;
		}

		public double Time { get; private set; }
		public double StopTime { get; private set; }
	}
}
