/*
 * Reports whether a save succeeded. Retry starts false and is the only member a receiver can
 * change.
 */
using System;

namespace Sumo.Support.EventArguments
{
	class SaveEventArgs
	{
		public Boolean Succeed { get; private set; }
		public Boolean Retry { get; set; }

		public SaveEventArgs(Boolean succeed)
		{
			Succeed = succeed;
			Retry = false;
		}
	}
}
