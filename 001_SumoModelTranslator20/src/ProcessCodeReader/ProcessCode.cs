/*
 * Loads process-code workbooks (.xlsx, .xlsm, or .epc archives that wrap one) and parses them
 * sheet by sheet into SourceCode objects. Results are kept by file name in a dictionary.
 * GetSourceCode returns the stored object when there is one; otherwise it builds one from the cell
 * catalog that XlIRApi reads from the cache directories. GetFirstTable instead reads a single
 * visible sheet directly through OpenXML and does not store anything. The sheet exemptions and the
 * preprocessor are shared settings that apply to every load made after they are set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using Ionic.Zip;
using Utl;

namespace ProcessCodeReader
{
    public sealed class ProcessCode
    {
        public const string ProcessUnitExt  = ".xlsx";
        public const string ModelExt        = ".xlsm";
        public const string EncryptedExt    = ".epc";

        private readonly ISumoLogger logger;
        /// <summary>
        /// Names are matched exactly with the default case-sensitive comparer.
        /// </summary>
        private HashSet<string> sheetExempts = new HashSet<string>( new string[]
        {
            "Help", "Predefined charts", "Model Interfaces", "Variables", "Translation"
        } );    // Sheets that we won't process

        /// <summary>
        /// Each SourceCode captures the preprocessor when it is created, so replacing it later does
        /// not change objects already loaded.
        /// </summary>
        private IPreProcess preProcessor = new DefaultPreProcessor();
        private readonly bool includeBalancing;

        public string CacheDirectory { get; set; }
        public string InstallCacheDirectory { get; set; }

        /// <summary>
        /// The key is the file name string exactly as passed, so two spellings of the same path are
        /// stored as separate entries.
        /// </summary>
        private readonly Dictionary<string, SourceCode> project = new Dictionary<string, SourceCode>();


        public ProcessCode( ISumoLogger logger, bool includeBalancing, string cacheDir, string installCacheDir )
        {
            this.logger = logger;
            this.includeBalancing = includeBalancing;
            CacheDirectory = cacheDir;
            InstallCacheDirectory = installCacheDir;
        }

        public IEnumerable<string>  GetSheetExempts() => sheetExempts.ToList();
        public ISumoLogger          Logger => logger;

        public void SetSheetExempts( IEnumerable<string> exempts )
        {
            // The whole set is replaced rather than extended, and it only affects later loads.
            sheetExempts = new HashSet<string>( exempts );
        }

        public void SetPreprocessor( IPreProcess externalPreProcessor )
        {
            preProcessor = externalPreProcessor;
        }

        public SourceCode GetSourceCode( string fileName )
        {
            project.TryGetValue(fileName, out SourceCode result);

            // On a miss, the code is built from the cache catalog and stored, so the next call
            // with the same name returns the same instance.
            return result == null ? LoadWorkbookCache(fileName) : result;
        }

        public SumoTable GetFirstTable( string fileName, string sheetName )
        {
            (Stream stream, _) = Open(fileName);

            using( stream )
            using( SpreadsheetDocument document = SpreadsheetDocument.Open( stream, false ) )
            {
                WriteLog( fileName );

                var workbookPart    = document.WorkbookPart;

                SumoStringBuilderCache.Acquire(16);
                // The sheet is matched by exact name and must not be hidden; the exemption list is
                // not consulted here.
                var sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault( s => sheetName == (string)s.Name 

                                                                 && ( s.State == null || s.State.Value != SheetStateValues.Hidden ) );
                // A missing or hidden sheet gives an empty table rather than an error.
                if( sheet == null )
                    return new SumoTable();

                Func<Cell, SumoCell> GetSumoCell = c => c.ToSumoCell( workbookPart );

                var relationshipId  = sheet.Id.Value;
                var worksheetPart   = (WorksheetPart)( workbookPart.GetPartById( relationshipId ) );

                // Cells without a value, and cells whose converted value is blank, are dropped
                // before parsing.
                var sheetCells = worksheetPart.Worksheet.Descendants<Cell>().Where( c => c.CellValue != null )
                                                .Select( GetSumoCell ).Where( c => !string.IsNullOrWhiteSpace( c.Value ) ).ToList();
                
                var sourceParser    = new SourceCodeParser();
                var table           = sourceParser.ExecuteTable( sheetCells );
                return table ;
            }
        }

        public SourceCode PeekSourceCode( string fileName )
        {
            // Unlike GetSourceCode, this never loads anything; it returns null for names not yet
            // stored.
            project.TryGetValue( fileName, out var found );

            return found;
        }

        public bool RemoveSourceCode( string fileName )
        {
            // After removal, the next GetSourceCode call reloads the file.
            return project.Remove( fileName );
        }

        private SourceCode LoadWorkbook( string fileName )
        {
            (Stream stream, _) = Open(fileName);

            using( stream )
            using( SpreadsheetDocument doc = SpreadsheetDocument.Open( stream, false ) )
            {
                WriteLog( fileName );

                var workbookPart    = doc.WorkbookPart;
                var code            = new SourceCode( fileName, preProcessor: preProcessor );
                // The object is stored before the sheets are parsed, so an exception thrown by a
                // sheet leaves this partly filled object in the dictionary.
                project[fileName]   = code;

                bool isSheetInclude( Sheet s )
                {
                    // A sheet is parsed only if its name is not exempt and it is not marked
                    // hidden.
                    return !sheetExempts.Contains( s.Name.Value ) 
                        && ( s.State == null || s.State.Value != SheetStateValues.Hidden );
                }

                foreach( Sheet sheet in workbookPart.Workbook.Descendants<Sheet>().Where( isSheetInclude ).ToList() )
                {
                    var relationshipId  = sheet.Id.Value;
                    var worksheetPart   = (WorksheetPart)( workbookPart.GetPartById( relationshipId ) );

                    var sheetCells = worksheetPart.Worksheet.Descendants<Cell>()
                                            .Where( c => c.CellValue != null )
                                            .Select( c => c.ToSumoCell( workbookPart ) )
                                            .Where( c => !string.IsNullOrWhiteSpace( c.Value ) )
                                            .ToList();
                    
                    // Each sheet's tables are added under that sheet's name.
                    code.CreateTablesOf( sheet.Name, sheetCells, includeBalancing: includeBalancing );
                }

                return code;
            }
        }

        private SourceCode LoadWorkbookCache( string fileName )
        {
            WriteLog( fileName );
            // The catalog holds every sheet's cells read from the cache directories rather than
            // from the workbook itself.
            var catalog = XlIRApi.XlIRApi.ReadCacheCells( fileName, CacheDirectory, InstallCacheDirectory, logger );

            // The Empty catalog is the signal that the file name or cache directories were
            // missing.
            if( catalog == XlIRApi.ProcessUnitCellCatalog.Empty )
            {
                var ex = new GUIFriendlyException( "Missing file name or cache directories.", "@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode );
                ex.Data[ExDataKey.File ] = fileName;
                throw ex;
            }

            if( catalog.CatalogError != null )
            {
                var error = catalog.CatalogError.Error();
                var ex = new GUIFriendlyException( error,"@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode );
                ex.Data[ExDataKey.File ] = error;
                throw ex;
            }

            var code = new SourceCode( fileName, preProcessor: preProcessor );
            // As with LoadWorkbook, the object is stored before parsing, so a failing sheet leaves
            // it partly filled.
            project[fileName] = code;

            foreach( string sheetName in catalog.SheetCatalog.Keys )
            {
                // Only the exemption list filters sheets here; no hidden-state check is applied to
                // catalog sheets.
                if( sheetExempts.Contains( sheetName ) )
                    continue;

                code.CreateTablesOf( sheetName, catalog, includeBalancing );
            }

            return code;
        }
        

        /// <summary>
        /// Returns a readable stream and a flag that is true when the workbook was extracted from
        /// an .epc archive; the caller owns and disposes the stream.
        /// </summary>
        internal static (Stream, bool) Open( string filePath )
        {
            if( File.Exists( filePath ) == false )
            {
                var ex = new GUIFriendlyException( "Missing file.", "@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode );
                ex.Data[ExDataKey.File] = filePath;
                throw ex;
            }

            // The extension is lower-cased first, so ".EPC" also matches.
            if( Path.GetExtension( filePath ).ToLower() == EncryptedExt )
            {
                var    summary  = new ZipFile( filePath );
                XlIRApi.XlIRApi.Enc( summary );

                ZipEntry               entry = null;
                // The inner workbook must share the archive's base name; for "Unit.epc" the code
                // tries "Unit.xlsx" first and then "Unit.xlsm".
                string                 name  = Path.GetFileNameWithoutExtension( filePath );
                if( summary.ContainsEntry( name + ProcessUnitExt ) )
                    entry = summary[name + ProcessUnitExt];
                else if( summary.ContainsEntry( name + ModelExt ) )
                    entry = summary[name + ModelExt];

                if( entry == null )
                {
                    var ex = new GUIFriendlyException( "Cannot find process code in compressed file.", "@ERROR_SMT_ENCRYPTION", ExceptionSource.ProcessCode );
                    ex.Data[ExDataKey.File] = filePath;
                    throw ex;
                }

                using( var stream = entry.OpenReader() )
                {
                    // The entry is copied into memory so the returned stream stays usable after
                    // the entry reader is disposed.
                    var memStream =  new MemoryStream();

                    stream.CopyTo( memStream );

                    return (memStream, true);
                }

            }

            // FileShare.ReadWrite lets the file be read even while another process holds it open
            // for writing.
            return (File.Open( filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ), false);
        }

        void WriteLog(string message)
        {
            // With no logger, nothing is logged; callers pass the file name as the message.
            if( logger != null )
                logger.LogInfo( Messages.ModuleShortName, message );
        }
    }
}
