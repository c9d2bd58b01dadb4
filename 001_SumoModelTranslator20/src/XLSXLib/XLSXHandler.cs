using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utl;
// ReSharper disable InconsistentlySynchronizedField

namespace XLSXLib
{
    public class XLSXHandler
    {
        /// <summary>
        /// Cache keyed by the exact file name string; a loaded file is not reread until removed.
        /// </summary>
        private static Dictionary<string, XLSXHandler> HandlerCache = new Dictionary<string, XLSXHandler>();
        private static int CacheHits = 0;

        public Dictionary<string, List<CustomCell>> SheetDictionaryByName { get; set; }

        public static IList<Replacement> Replacements { get; set; } = new List<Replacement>();

        private readonly string fileName;
        public string FileName => fileName;

        private readonly ISumoLogger sumoLogger;

        private XLSXHandler(string fileName)
        {
            SheetDictionaryByName = new Dictionary<string, List<CustomCell>>();
            this.fileName = fileName;
            LoadFile(fileName);
        }

        private XLSXHandler(string fileName, ISumoLogger logger)
        {
            SheetDictionaryByName = new Dictionary<string, List<CustomCell>>();
            this.fileName = fileName;
            this.sumoLogger = logger;
            LoadFile(fileName);
        }

        private static XLSXHandler FromCache(string fileName)
        {
            XLSXHandler value = null;
            if (HandlerCache.TryGetValue(fileName, out value))
                CacheHits++;
            return value;
        }

        public static XLSXHandler GetHandler(string fileName, ISumoLogger logger = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new Exception(string.Format(XlsxLibMessages.FileNotFound, XlsxLibMessages.EmptyFileName));
            }

            // The cache is checked before the file exists test, so a cached file is returned even
            // if it has since been deleted.
            var currentHandler = FromCache(fileName);
            if (currentHandler != null)
                return currentHandler;

            if (!File.Exists(fileName))
            {
                throw new Exception(string.Format(XlsxLibMessages.FileNotFound, fileName));
            }
            // The logger is only used when the handler is first created; later calls with another
            // logger reuse the cached one.
            currentHandler = new XLSXHandler(fileName, logger);
            HandlerCache[fileName] = currentHandler;
            return currentHandler;
        }

        public static bool RemoveHandler(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            return HandlerCache.Remove(fileName);
        }

        private void WriteLog(string message)
        {
            if (sumoLogger == null) return;
            sumoLogger.LogInfo("XLSXLib", message);
        }

        public static int GetCacheHits()
        {
            return CacheHits;
        }

        /// <summary>
        /// Returns all Cells of a specific Worksheet
        /// </summary>
        /// <param name="sheetName">Name or path to sheet</param>
        /// <returns>A list of all cells, or an empty list, if no sheet is found</returns>
        public List<CustomCell> GetCells(string sheetName)
        {
            if (SheetDictionaryByName.ContainsKey(sheetName))
                return SheetDictionaryByName[sheetName];
            return new List<CustomCell>();
        }

        /// <summary>
        /// Returns the specific CustomCell by Sheet-Name, Column and Row
        /// </summary>
        /// <param name="sheetName">Name or path to relevant worksheet</param>
        /// <param name="adress">Objekt containing Column(Excel-Character) and Row(integer) </param>
        /// <returns>The specific cell, or null, if it cannot be found</returns>
        public CustomCell GetCell(string sheetName, SheetAdress adress)
        {
            // Returns null when the sheet exists but the cell does not, and DefaultCell when the
            // sheet is missing.
            if (SheetDictionaryByName.ContainsKey(sheetName))
                return SheetDictionaryByName[sheetName]
                    .FirstOrDefault(a => a.Column == adress.Column && a.Row == adress.Row);
            return CustomCell.DefaultCell;
        }

        /// <summary>
        /// Returns all Cells in a specific Row
        /// </summary>
        /// <param name="sheetName">Sheet in current Worksheet</param>
        /// <param name="row">Specifies Row to be matched</param>
        /// <returns>List of all matching cells</returns>
        public List<CustomCell> GetRowCells(string sheetName, uint row)
        {
            if (!SheetDictionaryByName.ContainsKey(sheetName))
                return new List<CustomCell>();
            return SheetDictionaryByName[sheetName].Where(a => a.Row == row).ToList();
        }

        /// <summary>
        /// Returns all Cells in a specific Column
        /// </summary>
        /// <param name="sheetName">Sheet in current Worksheet</param>
        /// <param name="column">Specifies column to be matched</param>
        public List<CustomCell> GetColumnCells(string sheetName, string column)
        {
            if (!SheetDictionaryByName.ContainsKey(sheetName))
                return new List<CustomCell>();
            return SheetDictionaryByName[sheetName].Where(a => a.Column == column).ToList();
        }

        private void LoadFile(string fileName)
        {
            // FileShare.ReadWrite allows reading a workbook that is still open elsewhere.
            using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var xlPackage = SpreadsheetDocument.Open(fs, false))
            {
                var wbPart = xlPackage.WorkbookPart;
                // Hidden sheets are skipped; a sheet with no State attribute is visible.
                foreach (var sheet in wbPart.Workbook.Descendants<Sheet>().Where(s => s.State == null || s.State.Value != SheetStateValues.Hidden))
                {
                    var allCells = GetCellsOfSheet(wbPart, sheet.Id.Value, this, sheet.Name);
                    // Add throws on a duplicate sheet name.
                    SheetDictionaryByName.Add(sheet.Name, allCells);
                }
                WriteLog(fileName);
            }
        }


        private static List<CustomCell> GetCellsOfSheet(WorkbookPart wbPart, string partId, XLSXHandler parent, string partName)
        {
            // Return all Cells, which have been Filled in the worksheet
            return ((WorksheetPart)wbPart.GetPartById(partId)).Worksheet.Descendants<Cell>().Where(cell => cell.CellValue != null).Select(cell => cell.ToCustomCell(wbPart, parent, partName)).OrderBy(c => c.Row).ThenBy(c => c.Col).ToList();
        }

    }
}
