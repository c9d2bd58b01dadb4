/*
 * Event data pairing a code string with a message text; both are read-only after construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
	class CoreMessageEventArgs : EventArgs
	{
		
		public string Code { get; private set; }

		public String Message { get; private set; }

		public CoreMessageEventArgs(string code, String message)
		{
			Code = code;
			Message = message;
		}
	}
}
