/*
 * Represents one spreadsheet cell as a row, a numeric column and a string value, built only
 * through the Create factories because the constructor is private. The OpenXML overload flattens a
 * cell element into text, then passes it to the string-column overload, which converts the column
 * letters to a number and normalizes the value through ToSumoPrecision.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using Utl;

namespace ProcessCodeReader
{
    public class SumoCell : ISumoCell
    {
        private SumoCell()
        {
        }


        /// <summary>
        /// A single shared instance whose Row and Col are 0 and whose Value is null, because no
        /// factory sets them.
        /// </summary>
        public static SumoCell Default
            {
            get { return defaultCell; }
        }

        private static SumoCell defaultCell = new SumoCell();

        /// <summary>
        /// Excel will do some funny works, it removes the space at both ends of the string of that cell.
        /// It also removes the line breaks at the end of the string. But it preserves crazy nuts leading line breaks.
        /// Sigh!
        /// </summary>
        private static Regex evilSpaces = new Regex(@"[^\S\n]", RegexOptions.Compiled);

        public int Row { get; private set; }

        public int Col { get; private set; }

        public string Value { get; private set; }

        #region Factory Methods
        internal static SumoCell Create(int row, string column, OpenXmlElement spreadsheetElement)
        {
            if (spreadsheetElement == null)
                return Create(row, column, (string) null);
            // An element with fewer than two children is taken as plain text and trimmed.
            if (spreadsheetElement.ChildElements.Count < 2)
                return Create(row, column, spreadsheetElement.InnerText.Trim());
            var value = "";
            // With two or more children, as in rich text, the child texts are joined untrimmed,
            // skipping phonetic properties and phonetic runs so that only the visible text
            // remains.
            foreach (var subCell in spreadsheetElement.ChildElements)
            {
                if (subCell is DocumentFormat.OpenXml.Spreadsheet.PhoneticProperties) continue;
                if (subCell is DocumentFormat.OpenXml.Spreadsheet.PhoneticRun) continue;
                value += subCell.InnerText;
            }
            return Create(row, column, value);
        }

        /// <summary>
        /// Null becomes an empty string; unlike the integer-column overload, this one does not trim
        /// the value.
        /// </summary>
        public static SumoCell Create(int row, string column, string cellValue)
        {
            return new SumoCell()
            {
                Row = row,
                Col = Utl.CellConversion.NumberFromExcelColumn(column),
                Value = cellValue == null ? "" : cellValue.ToSumoPrecision()
            };
        }

        public static SumoCell Create(int row, int column, string cellValue)
        {
            return new SumoCell()
            {
                Row = row,
                Col = column,
                Value = cellValue == null ? "" : cellValue.Trim().ToSumoPrecision(),
            };
        }

        #endregion

        public override string ToString()
        {
            // Produces text such as "[3, 2]: abc".
            return string.Format("[{0}, {1}]: {2}", Row.ToString(), Col.ToString(), Value);
        }
    }

}
