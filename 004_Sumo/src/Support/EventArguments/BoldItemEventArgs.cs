/*
 * Carries an item index, a bold flag and a colour; Bold and Color can still be changed after
 * construction.
 */
using System;
using System.Drawing;

namespace Sumo.Support.EventArguments
{
	class BoldItemEventArgs
	{
		public int Index { get; private set; }
		public Boolean Bold { get; set; }
		public Color Color { get; set; }

		public BoldItemEventArgs(int index, Boolean bold, Color color)
		{
			Index = index;
			Bold = bold;
			Color = color;
		}

	}
}
