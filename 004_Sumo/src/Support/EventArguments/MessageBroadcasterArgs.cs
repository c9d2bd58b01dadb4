/*
 * Event data wrapping one SumoMessage, which is read-only after construction.
 */
using System;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.EventArguments
{
	class MessageBroadcasterArgs : EventArgs
	{
		public SumoMessage Message { get; private set; }

		public MessageBroadcasterArgs(SumoMessage msg)
		{
			Message = msg;
		}
	}
}
