using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Ionic.Zip;
using ProcessCodeReader;
using Utl;

namespace XlIRApi
{
    /// <summary>
    /// Reads the cells of a process code workbook (.xlsx, .xlsm, or .epc through ProcessCode.Open)
    /// into a catalog: all cells in row order, and per sheet where its cells start and how many
    /// there are.
    /// </summary>
    public static class XlIRApi
    {
        /// <summary>
        /// Gives ProcessUnitCellCatalog.Empty for a missing file name or cache directories; a
        /// workbook that cannot be read gives a catalog holding only its CatalogError.
        /// </summary>
        public static ProcessUnitCellCatalog ReadCacheCells( string fileName, string cacheDir, string installCacheDir, ISumoLogger logger )
        {
            if( string.IsNullOrEmpty( fileName ) || ( string.IsNullOrEmpty( cacheDir ) && string.IsNullOrEmpty( installCacheDir ) ) )
                return ProcessUnitCellCatalog.Empty;

            var catalog = new ProcessUnitCellCatalog();
            try
            {
                (Stream stream, _) = ProcessCode.Open( fileName );

                using( stream )
                using( SpreadsheetDocument doc = SpreadsheetDocument.Open( stream, false ) )
                {
                    var workbookPart = doc.WorkbookPart;
                    var cells = new List<ISumoCell>();

                    // Hidden sheets are left out; a missing state counts as visible.
                    foreach( Sheet sheet in workbookPart.Workbook.Descendants<Sheet>()
                                .Where( s => s.State == null || s.State.Value != SheetStateValues.Hidden ) )
                    {
                        var worksheetPart = (WorksheetPart)workbookPart.GetPartById( sheet.Id.Value );
                        int start = cells.Count;

                        cells.AddRange( worksheetPart.Worksheet.Descendants<Cell>()
                                            .Where( c => c.CellValue != null )
                                            .Select( c => c.ToSumoCell( workbookPart ) )
                                            .Where( c => !string.IsNullOrWhiteSpace( c.Value ) ) );

                        catalog.SheetCatalog[sheet.Name.Value] = new CatalogInfo { Start = start, Count = cells.Count - start };
                    }

                    catalog.RawCells = cells;
                }
            }
            catch( GUIFriendlyException )
            {
                throw;
            }
            catch( Exception ex )
            {
                logger?.LogError( ProcessCodeReader.Messages.ModuleShortName, ex.Message );
                catalog.SheetCatalog.Clear();
                catalog.CatalogError = new SmtError { Code = SmtError.FileError, MessageArgs = new object[] { fileName } };
            }

            return catalog;
        }

        /// <summary>
        /// Would set the password of an encrypted (.epc) archive. The password is the code maker's
        /// and is not given here, so none is set and reading such an archive fails.
        /// </summary>
        public static void Enc( ZipFile zipFile )
        {
        }
    }

    /// <summary>
    /// The cells of one workbook in row order, sheet after sheet, and where each sheet's cells lie.
    /// </summary>
    public sealed class ProcessUnitCellCatalog
    {
        public static readonly ProcessUnitCellCatalog Empty = new ProcessUnitCellCatalog();

        public Dictionary<string, CatalogInfo> SheetCatalog { get; } = new Dictionary<string, CatalogInfo>();
        public IEnumerable<ISumoCell> RawCells { get; internal set; } = Utl.Empty<ISumoCell>.Elements;
        public IError CatalogError { get; internal set; }
    }

    /// <summary>
    /// A sheet's first cell in RawCells and its number of cells.
    /// </summary>
    public struct CatalogInfo
    {
        public int Start;
        public int Count;
    }
}
