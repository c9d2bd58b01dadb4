/*
 * Holds two strings, Msg1 and Msg2; both can be changed after construction.
 */
namespace Sumo.Support.EventArguments
{
	class DoubleStringEventArgs
	{
		public string Msg1 { get; set; }
		public string Msg2 { get; set; }

		public DoubleStringEventArgs(string msg1, string msg2)
		{
			Msg1 = msg1;
			Msg2 = msg2;
		}
	}
}
