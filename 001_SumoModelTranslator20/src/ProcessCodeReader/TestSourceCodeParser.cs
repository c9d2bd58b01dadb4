/*
 * Exposes parser internals for tests: reading a file's first table, grouping cells by table, and
 * picking out the cells that mark table keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using XlIRApi;

namespace ProcessCodeReader
{
    public class TestSourceCodeParser : ITestSourceCodeParser
    {
        public SumoTable GetFirstTable(string fileName, string sheetName, string cacheDir, string installCacheDir)
        {
            //default preprocessor setting
            ProcessCode processCode = new ProcessCode(null, false, cacheDir, installCacheDir);
            // Builds a ProcessCode with a null first argument and a false flag, then reads the
            // first table of the given sheet.
            return processCode.GetFirstTable(fileName, sheetName);
        }

        public Dictionary<int, IList<ISumoCell>> GetTableCells(IEnumerable<ISumoCell> cells)
        {
            return SourceCodeParserImp.GetCellsGroupByTables(cells, false);
        }

        public IEnumerable<ISumoCell> GetKeyCells(IEnumerable<ISumoCell> cells)
        {
            // A cell counts as a key when its value after TrimIfOperator is one of TableKeys, or
            // when its raw value is exactly "j".
            return cells.Where(cell => SourceCodeParserImp.TableKeys.Contains(SourceCodeParserImp.TrimIfOperator(cell.Value))
                || cell.Value == "j");
        }

    }
}
