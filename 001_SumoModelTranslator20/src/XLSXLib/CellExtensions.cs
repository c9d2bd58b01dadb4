using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Linq;
using Utl;

namespace XLSXLib
{
    internal static class CellExtensions
    {
        public static CustomCell ToCustomCell(this Cell sheetCell, WorkbookPart wbPart, XLSXHandler parent, string sheetName)
        {

            OpenXmlElement cellValue = sheetCell.CellValue;

            var cellReference = sheetCell.CellReference.Value;

            var passedCellReference = CellConversion.GetColumnFromCellReference(cellReference);
            int rowNumber = CellConversion.GetRowFromCellReference(cellReference);


            if (sheetCell.DataType == null)
            {
                return new CustomCell(passedCellReference, rowNumber, cellValue, parent, sheetName);
            }

            var value = sheetCell.DataType.Value;
            switch (value)
            {
                case CellValues.Boolean:
                    // Boolean cells store "0" or "1"; anything other than "0" becomes "true".
                    return new CustomCell(passedCellReference, rowNumber, cellValue.InnerText == "0" ? "false" : "true", parent, sheetName);
                case CellValues.SharedString:
                    {
                        var sstpart = wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                        var sst = sstpart.SharedStringTable;
                        // The cell text is an index into the shared string table, which is taken
                        // as that cell's value.
                        cellValue = sst.ElementAt(Int32.Parse(sheetCell.InnerText));
                        return new CustomCell(passedCellReference, rowNumber, cellValue, parent, sheetName);
                    }
            }
            // Other data types keep their stored text as is.
            return new CustomCell(passedCellReference, rowNumber, cellValue, parent, sheetName);
        }
    }
}
