using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using System.Collections.Generic;

namespace Sumo.Support.Reporting
{
	class ExcelTemplate : IDisposable
	{
		private SpreadsheetDocument _spdoc;

		/// <summary>
		/// The filled sheets as a mapping of the sheet's SheetName to the references in the Sheet.
		/// </summary>
		public Dictionary<string, ExcelTemplateSheet> TemplateSheets { get; private set; }
		public SpreadsheetDocument TemplateDocument { get { return _spdoc; } }

		/// <summary>
		/// Opens the Template document for usage.
		/// </summary>
		/// <param name="filename">the location of the template stored on the user's computer</param>
		public ExcelTemplate(string filename)
		{
			TemplateSheets = new Dictionary<string, ExcelTemplateSheet>();

            // FileShare.ReadWrite lets the template be opened while another program holds it open
            // for writing.
            var file = Logging.SumoFileHandler.Open(
				filename,
				System.IO.FileMode.Open,
				System.IO.FileAccess.Read,
				System.IO.FileShare.ReadWrite);

			// Opened read-only; the document and stream stay open until Dispose is called.
			_spdoc = SpreadsheetDocument.Open(file, false);

			//take all Sheets and store whether the sheet is filled (the reference to the cache is stored in the Workbook).
			IEnumerable<Sheet> sheets = _spdoc.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>();
			foreach (Sheet sheet in sheets)
			{
				// Each Sheet element only holds a relationship id; the actual sheet content sits
				// in the WorksheetPart it points to.
				var rel = (WorksheetPart)_spdoc.WorkbookPart.GetPartById(sheet.Id.Value);
				// A later sheet with the same name replaces the earlier entry.
				TemplateSheets[sheet.Name] = new ExcelTemplateSheet(this, rel);
			}
		}

		/// <summary>
		/// Reads a string from the cell given to the function.
		/// </summary>
		/// <param name="cell">A cell in the Excel Document</param>
		/// <returns>The data as a string</returns>
		public string GetCellValue(Cell cell)
		{
			string value = cell.InnerText;
			// Cells without a DataType hold their value inline, as a number or plain text.
			if (cell.DataType == null) { return value; }
			if (cell.DataType.Value == CellValues.SharedString)
			{
				var stringTable = _spdoc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
				if (stringTable != null)
				{
					// A shared-string cell holds an index into the shared string table, for
					// example "3" meaning the fourth entry.
					value = stringTable.SharedStringTable.ElementAt(Int32.Parse(value)).InnerText;
				}
			}
			return value;
		}

		public void Dispose()
		{
			if (_spdoc != null)
				_spdoc.Dispose();

			// Setting the field to null makes a second Dispose call do nothing.
			_spdoc = null;
		}
	}
}
