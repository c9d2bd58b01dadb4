/*
 * Hands out curve colors in a fixed cycle of seven, from a palette shared by all instances. Each
 * instance keeps its own position, which Reset rewinds and Clone copies.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.GUI.Charts.Styles
{
	internal class SimpleDataStyleMgr
	{
		static List<Color> _styles;
		int _nextStyleIndex;

		static SimpleDataStyleMgr()
		{
			_styles = new List<Color>();
			_styles.Add (Color.Blue);
			_styles.Add (Color.Red);
			_styles.Add (Color.Green);
			_styles.Add (Color.Black);
			_styles.Add (Color.DarkOrange);
			_styles.Add (Color.Purple);
			_styles.Add (Color.Gray);
		}

		public object Clone()
		{
			return new SimpleDataStyleMgr() {_nextStyleIndex = _nextStyleIndex};
		}

		public void Reset()
		{
			_nextStyleIndex = 0;
		}

		public Color GetNextStyle()
		{
			Color result = _styles[_nextStyleIndex];
			// After Gray, the seventh color, the index wraps to 0 and Blue comes next.
			_nextStyleIndex = (_nextStyleIndex + 1)%_styles.Count;
			return result;
		}
	}
}
