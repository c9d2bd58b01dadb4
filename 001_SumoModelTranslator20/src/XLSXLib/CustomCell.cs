using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DocumentFormat.OpenXml;
using Utl;

namespace XLSXLib
{
    public class CustomCell
    {
        bool replaced;

        public string Column { get; private set; }

        public int Col { get; private set; }

        public int Row { get; private set; }

        public XLSXHandler Parent { get; set; }

        public string SheetName { get; private set; }

        public static CustomCell DefaultCell { get { return defaultCell; } }

        private string originalValue = "";

        private string unformattedValue = "";

        private string formattedValue = "";

        public CustomCell(string column, int row, OpenXmlElement element, XLSXHandler parent, string sheetName)
        {
            Col = CellConversion.NumberFromExcelColumn(column);
            Column = column;
            Row = row;
            SheetName = sheetName;
            // A null element leaves all values empty and Parent null, as used by DefaultCell.
            if (element == null) return;
            originalValue = element.InnerText.Trim();
            // Stored form is the precision-adjusted raw text; FormattedValue holds the display
            // form.
            unformattedValue = originalValue.ToSumoPrecision();
            formattedValue = element.ToSumoFormat();
            Parent = parent;
        }

        public CustomCell(string column, int row, string cellValue, XLSXHandler parent, string sheetName)
        {
            Col = CellConversion.NumberFromExcelColumn(column);
            Column = column;
            Row = row;
            SheetName = sheetName;
            originalValue = cellValue;
            unformattedValue = cellValue;
            formattedValue = cellValue;
            Parent = parent;
        }


        /// <summary>
        /// Returned for missing lookups instead of null; shared by all callers, so its values must
        /// not change.
        /// </summary>
        private static CustomCell defaultCell = new CustomCell("", 0, (OpenXmlElement)null, null, "");

        public override string ToString()
        {
            return $"{Row}:{Column} - {UnformattedValue} ";
        }

        public int GetColumnNumber()
        {
            return CellConversion.NumberFromExcelColumn(Column);
        }

        public string OriginalValue => originalValue;

        public string UnformattedValue
        {
            get
            {
                // Replacements are applied once per cell and then cached; if the list is empty
                // nothing is cached, so items added later still take effect.
                if (replaced)
                    return unformattedValue;

                ReplaceValues();
                return unformattedValue;
            }
        }

        public string FormattedValue
        {
            get
            {
                if (replaced)
                    return formattedValue;

                ReplaceValues();
                return formattedValue;
            }
        }

        private void ReplaceValues()
        {
            // Reads the static list shared by all handlers, so changing it affects every cell not
            // yet read.
            if (!XLSXHandler.Replacements.Any())
                return;

            unformattedValue = ReplaceValue(unformattedValue);
            formattedValue = ReplaceValue(formattedValue);

            replaced = true;
        }

        private static string ReplaceValue(string source)
        {
            // Empty values skip replacement.
            if (string.IsNullOrEmpty(source))
                return source;

            // Replacements run in list order, each on the result of the previous one.
            return XLSXHandler.Replacements.Aggregate(source,
                (current, replacement) => current.Replace(replacement.Replace, replacement.ReplaceWith));
        }
    }

    public static class CustomCellExtensions
    {
        #region Cell Retrieval

        /// <summary>
        /// Get the first cell by specific value
        /// </summary>
        /// <param name="source">IEumerable of CustomCells</param>
        /// <param name="cellContent">Content in cell, state for start/stop cells</param>
        /// <returns>Cell matching the given conditions</returns>
        public static CustomCell FirstCellByContent(this IEnumerable<CustomCell> source, string cellContent)
        {
            return source.FirstOrDefault(cell => cell.UnformattedValue == cellContent);
        }

        /// <summary>
        /// Get the first cell by specific value, searching specificly in given row
        /// </summary>
        /// <param name="source">IEumerable of CustomCells</param>
        /// <param name="cellContent">Content in cell, state for start/stop cells</param>
        /// <param name="row">Row to search in</param>
        /// <returns>CustomCell from specific row matching the given conditions</returns>
        public static CustomCell FirstCellInRowByContent(this IEnumerable<CustomCell> source, string cellContent, int row)
        {
            return source.FirstOrDefault(cell => cell.Row == row && cell.UnformattedValue == cellContent);
        }

        /// <summary>
        /// Get all cells by Content. Will fit all cells matching one of the given string
        /// </summary>
        /// <param name="source">IEumerable of CustomCells</param>
        /// <param name="cellContents">Content in cell, state for start/stop cells</param>
        /// <returns>Cells matching the given conditions</returns>
        private static IEnumerable<CustomCell> CellsByContentList(this List<CustomCell> source, string[] cellContents)
        {
            return source.Where(cell => cellContents.Contains(cell.UnformattedValue));
        }
        #endregion

        #region Sumo Table extensions

        /// <summary>
        /// Gets the given SumoTable 
        /// </summary>
        /// <param name="source">Worksheet as an individual source</param>
        /// <param name="allMarkerCells">All current Cell-Markers</param>
        /// <param name="tableMarkers">Collection of all accepted cell-markers</param>
        /// <param name="markerCell">Marker-Cell to determine source</param>
        /// <returns>CustomCells only relevant to the Table</returns>
        private static List<CustomCell> GetTableCells(this List<CustomCell> source, List<CustomCell> allMarkerCells,
            Dictionary<string, string> tableMarkers, CustomCell markerCell)
        {
            // An empty sheet gives an empty table; source.Last() below would otherwise throw.
            if (!source.Any())
                return new List<CustomCell>();

            int headerRow = markerCell.Row;

            // Relies on marker cells being ordered by row, as the sheet lists are sorted by row
            // then column.
            CustomCell nextMarkerCell = allMarkerCells.FirstOrDefault(c => c.Row > headerRow);

            // Without a following marker, the table runs to the last row of the sheet; otherwise
            // it stops one row above the next marker, leaving that marker's group-info row out.
            int nextTableRow = nextMarkerCell == null ? source.Last().Row + 1 : nextMarkerCell.Row - 1;

            // Rows the table may span, e.g. header 5 and next marker at 12 give nextTableRow 11
            // and rows 5 to 10.
            var tableRowRange = Enumerable.Range(headerRow, nextTableRow - headerRow);

            var cellRowRange = source.Where(c => c.Row >= headerRow && c.Row < nextTableRow)
                .Select(c => c.Row)
                .Distinct();

            // Rows in that span with no filled cell; the first such gap ends the table early.
            var indexGaps = tableRowRange.Except(cellRowRange);

            int firstGapIndex = indexGaps.FirstOrDefault();

            // FirstOrDefault yields 0 when there is no gap, and row numbers start at 1, so 0 means
            // the table reaches nextTableRow.
            firstGapIndex = firstGapIndex == 0 ? nextTableRow : firstGapIndex;

            var tableHeaderCells = source.GetTableHeaderCells(headerRow );

            List<string> tableColumns = tableHeaderCells.Select(c => c.Column).ToList();

            // Starts one row above the header so the group-info row is kept; GetTableRowCells
            // skips it again when hasGroupInfo is set.
            var tableCells = source.Where(c => c.Row >= headerRow - 1 && c.Row < firstGapIndex && tableColumns.Contains(c.Column));

            // The header row must contain one of the marker keys, otherwise an exception names all
            // keys joined by ";".
            var markerHeaderCell = tableHeaderCells.GetCellWhere(c => tableMarkers.Keys.Contains(c.UnformattedValue), string.Join(";", tableMarkers.Keys));

            // Each marker key maps to the header of a column that must be filled; the table ends
            // at the last row where that column holds a value.
            string mandatoryFilledHeader = tableMarkers[markerHeaderCell.UnformattedValue];

            var mandatoryFilledCell = tableHeaderCells.GetCellWhere(c => c.UnformattedValue == (mandatoryFilledHeader), mandatoryFilledHeader);

            // Last throws if no row below or at the header has a value in the mandatory column;
            // the header cell itself normally satisfies this.
            var lastMandatoryCell = tableCells.Last(c => c.Column == mandatoryFilledCell.Column && c.UnformattedValue != "");

            return tableCells.Where(c => c.Row <= lastMandatoryCell.Row).ToList();
        }

        /// <summary>
        /// Returns the first match or throws; with an empty source, firstCell is null and building
        /// the message fails.
        /// </summary>
        private static CustomCell GetCellWhere(this List<CustomCell> source, Func<CustomCell, bool> filter, string content)
        {
            var header = source.FirstOrDefault(filter);
            if (header != null)
                return header;
            var firstCell = source.FirstOrDefault();
            throw new Exception(string.Format(XlsxLibMessages.TableHeaderMissingCell, content, firstCell.Row, firstCell.Parent.FileName, firstCell.SheetName));
        }

        /// <summary>
        /// Get only the head cells of the current SumoTable
        /// </summary>
        /// <param name="source">Composite source must have Row between 0 and 1048576, and column between 0 and 16384</param>
        /// <param name="headerRow">Row index of current table</param>
        /// <returns>List of all Header in the SumoTable</returns>
        private static List<CustomCell> GetTableHeaderCells(this List<CustomCell> source, int headerRow)
        {
            var headerList = (from cell in source
                              where cell.Row == headerRow
                              select new
                              {
                                  ColumnIndex = CellConversion.NumberFromExcelColumn(cell.Column),
                                  Cell = cell
                              }).ToList();
            // Header columns must be contiguous from the first filled header; the first missing
            // column index ends the header, e.g. columns 1,2,3,5 keep 1 to 3.
            var indexGaps = Enumerable.Range(headerList.First().ColumnIndex, headerList.Count).Except(headerList.Select(a => a.ColumnIndex));
            if (!indexGaps.Any())
                return headerList.Select(a => a.Cell).ToList();

            var firstGapIndex = indexGaps.First();
            return headerList.Where(a => a.ColumnIndex < firstGapIndex).Select(a => a.Cell).ToList();
        }

        /// <summary>
        /// Gets all rows for the current SumoTable as <IDictionary<String, CustomCell>
        /// </summary>
        /// <param name="tableCells">Set of all Cells for a particular table</param>
        /// <param name="hasGroupInfo">Whether the first row of the table cells holds group info</param>
        /// <returns>Collection of cells for all filled rows</returns>
        public static List<IDictionary<string, CustomCell>> GetTableRowCells(this List<CustomCell> tableCells, bool hasGroupInfo)
        {
            var returnDictList = new List<IDictionary<string, CustomCell>>();
            // Distinct keeps the row order of tableCells, so the first remaining row is the header
            // row.
            var rows = tableCells.Select(c => c.Row).Distinct().Skip(hasGroupInfo ? 1 : 0).ToList();

            if (!rows.Any())
                return returnDictList;

            // A header cell with an empty value is keyed by its column letter instead.
            var tableHeaderCells = tableCells.GetTableHeaderCells(rows.First()).Select(c => new
            {
                Header = c.UnformattedValue == "" ? c.Column : c.UnformattedValue,
                Column = c.Column
            }).ToList();

            // Starts at 1 because rows[0] is the header row.
            for (int i = 1; i < rows.Count; i++)
            {
                var rowIndex = rows[i];
                var returnDict = new Dictionary<string, CustomCell>();
                foreach (var c in tableCells)
                {
                    if (c.Row == rowIndex)
                        returnDict.Add(tableHeaderCells.Single(th => th.Column == c.Column).Header, c);
                }

                returnDictList.Add(returnDict);
            }
            return returnDictList;
        }
        #endregion

        /// <summary>
        /// Gets the content of a specific cell in IDictionary<String, CustomCell> form by Header -- if it doesn't exist, return an empty string
        /// </summary>
        /// <param name="source">IDictionary</param>
        /// <param name="headerName">Name of Cell to find</param>
        /// <returns>Unformatted value of the cell, or an empty string</returns>
        public static string GetContent(this IDictionary<string, CustomCell> source, string headerName)
        {
            CustomCell cell;
            if (source.TryGetValue(headerName, out cell))
                return cell.UnformattedValue;
            return "";
        }

        public static CustomCell GetCell(this IDictionary<string, CustomCell> source, string headerName)
        {
            CustomCell cell;
            if (source.TryGetValue(headerName, out cell))
                return cell;
            return CustomCell.DefaultCell;
        }

        public static IEnumerable<KeyValuePair<string, CustomCell>> GetContentLike(this IDictionary<string, CustomCell> source, string headerName)
        {
            // Substring match on the header name, case-sensitive, possibly several entries.
            return source.Where(kvp => kvp.Key.Contains(headerName));
        }

        /// <summary>
        /// Gets any Grp-Info if it exists in the cell above the Current-Marker-Cell
        /// </summary>
        /// <param name="source">All table Cells</param>
        /// <param name="markerCell">Current Table-Marker</param>
        /// <returns>[#Tote, #SSB, #LVSE] if they exist</returns>
        public static Tuple<string, string, string> GetTableGroupInfo(this List<CustomCell> source, CustomCell markerCell)
        {
            // Group info lies in the row directly above the marker.
            int grpInfoRow = markerCell.Row - 1;

            // Only non-empty cells count, in column order.
            var grpInfoCells = source.Where(c => c.Row == grpInfoRow && c.UnformattedValue != "").ToList();

            // One value goes to the middle slot.
            if (grpInfoCells.Count == 1)
                return Tuple.Create("", grpInfoCells[0].UnformattedValue, "");

            if (grpInfoCells.Count == 3)
                return Tuple.Create(grpInfoCells[0].UnformattedValue, grpInfoCells[1].UnformattedValue,
                    grpInfoCells[2].UnformattedValue);

            // With two values, a value in the marker's column fills the first slot, otherwise the
            // second and third; zero or more than three values throw here.
            return grpInfoCells[0].Column == markerCell.Column
                ? Tuple.Create(grpInfoCells[0].UnformattedValue, grpInfoCells[1].UnformattedValue, "")
                : Tuple.Create("", grpInfoCells[0].UnformattedValue, grpInfoCells[1].UnformattedValue);
        }

        /// <summary>
        /// Choose what kind of ContentGroup to Generate
        /// </summary>
        /// <typeparam name="T">Class-Type of new ContentGroup</typeparam>
        /// <param name="source">Full Sheet Source</param>
        /// <param name="tableMarkers">Dictionarz of optional Markers</param>
        /// <param name="tableContentGroupGenerator">Function, which Generates ContentGroup from Table</param>
        /// <returns>Collection of TableContentGroups</returns>
        public static List<T> CreateTableContentGroups<T>(this List<CustomCell> source, Dictionary<string, string> tableMarkers, Func<List<CustomCell>, CustomCell, T> tableContentGroupGenerator) where T : class
        {
            if (!source.Any()) return new List<T>();
            // Every cell whose text equals a marker key starts its own table.
            var tableMarkerCells = source.CellsByContentList(tableMarkers.Keys.ToArray()).ToList();
            return tableMarkerCells.Select(markerCell =>
            {
                var tableCells = source.GetTableCells(tableMarkerCells, tableMarkers, markerCell);
                return tableContentGroupGenerator(tableCells, markerCell);
            }).ToList();
        }

        /// <summary>
        /// Choose what kind of ContentGroup to Generate with extra Argument
        /// </summary>
        /// <typeparam name="T">Class-Type of new ContentGroup</typeparam>
        /// <typeparam name="TArg">Type of extra Argument</typeparam>
        /// <param name="source">Full Sheet Source</param>
        /// <param name="tableMarkers">Dictionarz of optional Markers</param>
        /// <param name="tableContentGroupGenerator">Function, which Generates ContentGroup from Table with Arg</param>
        /// <param name="arg">Additional Argument</param>
        /// <returns>Collection of TableContentGroups</returns>
        public static List<T> CreateTableContentGroups<T, TArg>(this List<CustomCell> source, Dictionary<string, string> tableMarkers, Func<List<CustomCell>, CustomCell, TArg, T> tableContentGroupGenerator, TArg arg) where T : class
        {
            if (!source.Any()) return new List<T>();
            var tableMarkerCells = source.CellsByContentList(tableMarkers.Keys.ToArray()).ToList();
            return tableMarkerCells.Select(markerCell =>
            {
                var tableCells = source.GetTableCells(tableMarkerCells, tableMarkers, markerCell);
                return tableContentGroupGenerator(tableCells, markerCell, arg);
            }).ToList();
        }

        /// <summary>
        /// Choose what kind of ContentGroup to Generate with 2 extra Arguments
        /// </summary>
        /// <typeparam name="T">Class-Type of new ContentGroup</typeparam>
        /// <typeparam name="TArg1">Type of extra Argument 1 </typeparam>
        /// <typeparam name="TArg2">Type of extra Argument 2</typeparam>
        /// <param name="source">Full Sheet Source</param>
        /// <param name="tableMarkers">Dictionarz of optional Markers</param>
        /// <param name="tableContentGroupGenerator">Function, which Generates ContentGroup from Table with Args</param>
        /// <param name="arg1">Additional Argument 1</param>
        /// <param name="arg2">Additional Argument 2</param>
        /// <returns>Collection of TableContentGroups</returns>
        public static List<T> CreateTableContentGroups<T, TArg1, TArg2>(this List<CustomCell> source, Dictionary<string, string> tableMarkers, Func<List<CustomCell>, CustomCell, TArg1, TArg2, T> tableContentGroupGenerator, TArg1 arg1, TArg2 arg2) where T : class
        {
            if (!source.Any()) return new List<T>();
            var tableMarkerCells = source.CellsByContentList(tableMarkers.Keys.ToArray()).ToList();
            return tableMarkerCells.Select(markerCell =>
            {
                var tableCells = source.GetTableCells(tableMarkerCells, tableMarkers, markerCell);
                return tableContentGroupGenerator(tableCells, markerCell, arg1, arg2);
            }).ToList();
        }
    }
}
