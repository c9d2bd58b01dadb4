/*
 * Converts an OpenXML spreadsheet cell into a SumoCell that carries its row, its column and a
 * value. Boolean cells are normalised to "true"/"false" text, and shared-string cells are resolved
 * to their entry in the workbook's string table.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using Utl;

namespace ProcessCodeReader
{
    internal static class CellExtension
    {
        public static SumoCell ToSumoCell( this Cell sheetCell, WorkbookPart workbookPart )
        {
            OpenXmlElement cellValue = sheetCell.CellValue;
            var cellReference = sheetCell.CellReference.Value;
            var column = CellConversion.GetColumnFromCellReference( cellReference );
            int row = CellConversion.GetRowFromCellReference( cellReference );

            // Cells with no data type, such as plain numbers, keep their raw CellValue element.
            if( sheetCell.DataType == null )
                return SumoCell.Create( row, column, cellValue );

            switch( sheetCell.DataType.Value )
            {
                case CellValues.Boolean:
                {
                    // Any text other than "0" counts as true, so "1" gives "true".
                    return SumoCell.Create( row, column, cellValue.InnerText != "0" ? "true" : "false" );
                }
                case CellValues.SharedString:
                {
                    var stringCullectionTable = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    // Without a shared-string part, the cell becomes SumoCell.Default and loses
                    // its row and column.
                    if( stringCullectionTable == null )
                        return SumoCell.Default;

                    // The cell text is a zero-based index into the table, so "3" picks the fourth
                    // entry; non-numeric text makes int.Parse throw.
                    cellValue = stringCullectionTable.SharedStringTable.ElementAt( int.Parse( sheetCell.InnerText ) );
                    return SumoCell.Create( row, column, cellValue );
                }
                default:
                    return SumoCell.Create( row, column, cellValue );
            }

        }
    }
}
