/*
 * Shares one zero-length array per element type through IList and ICollection views; an array
 * cannot grow.
 */
namespace Utl
{
	using System.Collections.Generic;

	public static class Empty<T>
	{
		private static T[] elements = new T[0];

		public static IList<T> Elements
		{
			get
			{
				return elements;
			}
		}

		public static ICollection<T> ElementsColl
		{
			get
			{
				return elements;
			}
		}
	}
}
