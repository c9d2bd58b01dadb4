/*
 * Holds the rows and positioned images produced when a template sheet is filled, starting at
 * FirstRow; ReportMaker reads each image's Point X as column and Y as row.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
namespace Sumo.Support.Reporting
{
    internal class ExcelConcretizedSheet
    {
        public List<Row> Rows { get; private set; }
        public uint FirstRow { get; private set; }

        public List<KeyValuePair<Point, FillingImage>> Images { get; private set; }

        public ExcelConcretizedSheet(uint firstrow)
        {
            Rows = new List<Row>();
            FirstRow = firstrow;
            Images = new List<KeyValuePair<Point, FillingImage>>();
        }

        /// <summary>
        /// Returns the index of the last row in the list, or FirstRow - 1 when there are none, e.g.
        /// 4 for FirstRow 5.
        /// </summary>
        public uint GetLastRow()
        {
            if (Rows.Count > 0)
                return Rows.Last().RowIndex;

            return FirstRow - 1;
        }
    }
}
