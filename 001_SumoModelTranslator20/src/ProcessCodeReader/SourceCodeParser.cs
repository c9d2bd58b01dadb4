/*
 * Adapts IParseSourceCode to the static SourceCodeParserImp: each Execute overload forwards its
 * input, along with the preprocessor fixed at construction, and returns the parsed tables, while
 * ExecuteTable parses a single table from the given cells.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ProcessCodeReader
{
    /// <summary>
    /// Realize step Parse of IParseSourceCode.
    /// </summary>
    public class SourceCodeParser : IParseSourceCode
    {
        private readonly IPreProcess preProcessor;

        public SourceCodeParser()
        {
            // Without an argument the parser uses a DefaultPreProcessor.
            preProcessor = new DefaultPreProcessor();
        }

        public SourceCodeParser(IPreProcess preProcessor)
        {
            this.preProcessor = preProcessor;
        }

        #region IParseSourceCode

        /// <param name="cells"></param>
        /// <param name="sheetName"></param>
        /// <param name="includeBalancing"></param>
        /// <returns></returns>
        public IEnumerable<SumoTable> Execute(IEnumerable<ISumoCell> cells, string sheetName, bool includeBalancing)
        {
            return SourceCodeParserImp.Parse(cells, this.preProcessor, sheetName, includeBalancing);
        }

        /// <summary>
        /// Same flow as the overload above, but the input is a ProcessUnitCellCatalog instead of a
        /// flat cell sequence.
        /// </summary>
        public IEnumerable<SumoTable> Execute(XlIRApi.ProcessUnitCellCatalog cellCatalog, string sheetName, bool includeBalancing)
        {
            return SourceCodeParserImp.Parse(cellCatalog, this.preProcessor, sheetName, includeBalancing);
        }

        public SumoTable ExecuteTable(IEnumerable<ISumoCell> cells)
        {
            return SourceCodeParserImp.ParseTable(cells, this.preProcessor);
        }
        #endregion
    }
}
