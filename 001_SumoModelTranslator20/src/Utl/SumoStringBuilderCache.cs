namespace Utl
{
	using System;
	using System.Text;

	/// <summary>
	/// Keeps one StringBuilder per thread for reuse. Acquire hands it out cleared (or a new one when
	/// it is taken or too small), GetStringAndRelease returns its text and puts it back.
	/// </summary>
	public static class SumoStringBuilderCache
	{
		/// <summary>
		/// Larger builders are not kept, so one big string does not pin its memory.
		/// </summary>
		private const int MaxBuilderSize = 360;

		[ThreadStatic]
		private static StringBuilder cachedInstance;

		public static StringBuilder Acquire(int capacity = 16)
		{
			if (capacity <= MaxBuilderSize)
			{
				StringBuilder sb = cachedInstance;
				if (sb != null && capacity <= sb.Capacity)
				{
					cachedInstance = null;
					sb.Clear();
					return sb;
				}
			}

			return new StringBuilder(capacity);
		}

		public static string GetStringAndRelease(this StringBuilder sb)
		{
			string result = sb.ToString();
			if (sb.Capacity <= MaxBuilderSize)
			{
				cachedInstance = sb;
			}

			return result;
		}
	}
}
