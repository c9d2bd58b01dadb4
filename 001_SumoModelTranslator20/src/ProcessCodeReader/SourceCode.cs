/*
 * Holds the parsed tables of one workbook, grouped by sheet name. Tables arrive in two ways:
 * through CreateTablesOf, which parses either a cell list or an XlIRApi cell catalog with a
 * SourceCodeParser built on the stored preprocessor; or through CreateTables, which splits a run
 * of raw lines into tables by their "$name" property. GUIFriendlyExceptions raised by the parser
 * are tagged with the sheet and file before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utl;


namespace ProcessCodeReader
{
    public sealed class SourceCode
    {
        public string FileName { get; private set; }
        public string Name { get; set; }

        public IEnumerable<string> SheetNames => codeSheets.GroupNames;
        public IPreProcess PreProcessor => preProcessor;

        private readonly IPreProcess preProcessor;

        private readonly GroupedList<SumoTable> codeSheets = new GroupedList<SumoTable>();

        public SourceCode(string fileName)
        {
            FileName = fileName;
            // Without an explicit preprocessor, the default one is used.
            preProcessor = new DefaultPreProcessor();
        }
        public SourceCode( string fileName, IPreProcess preProcessor )
        {
            FileName = fileName;
            this.preProcessor = preProcessor;
        }

        public IList<SumoTable> GetTablesOf( string sheetName )
        {
            var values = codeSheets.GetRange( sheetName );
            // An unknown sheet gives a shared empty list instead of null.
            return values != null ? values : Empty<SumoTable>.Elements;
        }

        public IList<SumoCode> GetCode( string sheetName )
        {
            // The code lines of every table on the sheet are flattened into one list, in table
            // order.
            return codeSheets.RangeTo( sheetName, t => t.GetCodeLines() ).SelectMany( to => to.Select( o => o ) ).ToList();
        }

        internal void CreateTablesOf( string sheetName, IEnumerable<SumoCell> cells, bool includeBalancing )
        {
            // An empty sheet name is skipped silently and adds nothing.
            if( string.IsNullOrEmpty( sheetName ) )
                return;

            var parser  = new SourceCodeParser( preProcessor );
            try
            {
                codeSheets.AddRange( sheetName, parser.Execute( cells, sheetName, includeBalancing: includeBalancing ) );
            }
            catch( GUIFriendlyException ex )
            {
                // The exception gets sheet and file context, and throw; then rethrows it with its
                // stack trace intact.
                ex.Data[ExDataKey.Sheet]    = sheetName;
                ex.Data[ExDataKey.File]     = FileName;
                throw;
            }
        }

        internal void CreateTablesOf( string sheetName, XlIRApi.ProcessUnitCellCatalog cellCatalog, bool includeBalancing )
        {
            if( string.IsNullOrEmpty( sheetName ) )
                return;

            var parser  = new SourceCodeParser( preProcessor );
            try
            {
                codeSheets.AddRange( sheetName, parser.Execute( cellCatalog, sheetName, includeBalancing ) );
            }
            catch( GUIFriendlyException ex )
            {
                ex.Data[ExDataKey.Sheet]    = sheetName;
                ex.Data[ExDataKey.File]     = FileName;
                throw;
            }
        }

        /// <summary>
        /// Walks the lines from index ci.Start up to, but not including, ci.Count, and starts a new
        /// table whenever "$name" changes. For example, names A, A, B give table A with two lines
        /// and table B with one.
        /// </summary>
        internal void CreateTables( string sheetName, List<SumoLine> rawLines, XlIRApi.CatalogInfo ci  )
        {
            string tableName       = "";
            var    codeLines       = new List< SumoCode >();
            
            void add_table()
            {
                // Attach name to table
                var   table = new SumoTable();
                // The header's type and info come from the table's first line.
                var   line  = codeLines.First();
                var   type  = line.GetProperty( CodeQueryFilter.Type );
                var   info  = line.GetProperty( CodeQueryFilter.Info );
                table.Header.SetProperty( CodeQueryFilter.Type, type );
                table.Header.SetProperty( CodeQueryFilter.Name, tableName );
                table.Header.SetProperty( CodeQueryFilter.Info, info );
                table.SetCodeLines( codeLines );
                codeSheets.Add( sheetName, table );
            }

            for( int ri = ci.Start; ri < ci.Count; ri+= 1)
            {
                var rawLine     = rawLines[ri];
                var sheetTable  = rawLine.GetProperty("$name");

                // An empty tableName means no group has started yet, so there is nothing to flush.
                if( sheetTable != tableName && tableName != "" )
                {
                    add_table();
                    tableName           = sheetTable;
                    codeLines           = new List<SumoCode>();
                }

                // Keys and values are copied pairwise by index into the new code line.
                var code = new SumoCode( rawLine.Keys.Length );
                for( int i = 0  ; i < rawLine.Keys.Length  ; i += 1)
                    code.SetProperty( rawLine.Keys[i], rawLine.Values[i] );

                codeLines.Add( code );
                if( tableName == "" )
                    tableName = sheetTable;
	        }
            
            // The last group is flushed here, because the loop only flushes when the name changes.
            if( codeLines.Count > 0 && tableName != "" )
            {
                add_table();
            }
        }
    }
}
