/*
 * Event data giving a removed row's name and its index; both are read-only after construction.
 */
using System;

namespace Sumo.Support.EventArguments
{
	class TableRowRemovedEventArgs : EventArgs
	{
		public TableRowRemovedEventArgs(String name, int index)
		{
			Name = name;
			Index = index;
		}

		public String Name { get; private set; }
		public int Index { get; private set; }
	}
}
