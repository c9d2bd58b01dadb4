namespace Utl
{
	using System.Collections.Generic;

	/// <summary>Convert between Excel Cell References and numeric indexes</summary>
	public static class CellConversion
	{
		/// <summary>
		/// Excel column names count in base 26 with no zero digit: A is 1, Z is 26, and AA follows
		/// Z.
		/// </summary>
		private const int XlColBase = 26;
		private const int XlIndexBase = 1;

		/// <summary>
		/// Given an Excel cell reference (for example "A2") return the row number
		/// For example if we pass "A2" to this function it will return 2.
		/// If no string representing a row is found this will throw an exception.
		/// </summary>
		/// <param name="cellReference">Excel cell reference to get the row number from.</param>
		/// <returns>Row number from the excel cell reference.</returns>
		public static int GetRowFromCellReference(string cellReference)
		{
			int result = -1;
			// The row is everything from the first digit on, so "AB12" gives 12.
			int lastIndex = cellReference.FirstNumberIndex();
			// A failed parse sets result to 0, so the initial -1 is never returned from here.
			int.TryParse(cellReference.Substring(lastIndex, cellReference.Length - lastIndex), out result);
			return result;
		}

		/// <summary>
		/// Given an Excel cell reference (for example "A2") returns the column name part of it.
		/// Example: calling this method passing "A2" returns "A".
		/// </summary>
		/// <param name="cellReference">Excel cell reference to to get the column from.</param>
		/// <returns>Column name from the excel cell reference</returns>
		public static string GetColumnFromCellReference(string cellReference)
		{
			// With no digit, FirstNumberIndex returns -1 and Substring throws
			// ArgumentOutOfRangeException.
			return cellReference.Substring(0, cellReference.FirstNumberIndex());
		}

		/// <summary>
		/// Changes a Excel column index to the Excel column name, i.e. the corresponding Excel column name to the input.
		/// Takes the column number and return corresponding Excel column name. For example:
		/// 4 = D, 28 = AB and so on.
		/// </summary>
		/// <param name="column">Index of column to convert to string</param>
		/// <returns>The Excel column name that represents the index.</returns>
		public static string ExcelColumnFromNumber(int column)
		{
			// Letters are produced least significant first; the stack gives them back most
			// significant first.
			var columnString = new Stack<char>(10);

			// Zero or a negative index yields an empty string.
			while (column > 0)
			{
				// Subtracting one first maps 1..26 to 0..25, so 26 gives 'Z' rather than a zero
				// digit. For 28: mod 1 gives 'B', then (28 - 2) / 26 = 1, which gives 'A', so the
				// result is "AB".
				var mod = (column - 1) % XlColBase;
				columnString.Push((char)(65 + mod));
				column = (column - (mod + 1)) / XlColBase;
			}

			return new string(columnString.ToArray());
		}

		/// <summary>
		/// Changes an Excel column name to the Excel column index. Example: "A" , "AB" and so on
		/// </summary>
		/// <param name="column">Excel column name</param>
		/// <returns>Index of the converted excel column name</returns>
		public static int NumberFromExcelColumn(string column)
		{
			int retVal = 0;
			for (int i = 0; i < column.Length; i++)
			{
				// Lower case is accepted. 'A' is 65, so c - 64 is 1 for A. For "AB": 1, then 1 *
				// 26 + 2 = 28. An empty string gives 0.
				char c = char.ToUpper(column[i]);
				retVal *= XlColBase;
				retVal += c - 64;
			}

			return retVal;
		}
	}
}
