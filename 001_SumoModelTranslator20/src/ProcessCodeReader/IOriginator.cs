/*
 * Declares the contracts for reading spreadsheet cells into SumoTable objects and for text
 * preprocessing. ISumoCell carries a cell's row, column and text. Parsers turn cell sequences or a
 * ProcessUnitCellCatalog into tables for a named sheet. IPreProcess substitutes text in single
 * strings, in named properties of one item, or across a list of items.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Utl;
using XlIRApi;

namespace ProcessCodeReader
{
    public interface ISumoCell
    {
        int Row { get; }
        int Col { get; }
        string Value { get; }
    }

    public interface ITestSourceCodeParser
    {
        Dictionary<int, IList<ISumoCell>> GetTableCells(IEnumerable<ISumoCell> cells);
        IEnumerable<ISumoCell> GetKeyCells(IEnumerable<ISumoCell> cells);
        SumoTable GetFirstTable(string fileName, string sheetName, string cacheDir, string installCacheDir);
    }

    public interface IParseSourceCode
    {
        IEnumerable<SumoTable> Execute(IEnumerable<ISumoCell> cells, string sheetName,
            bool includeBalancing);
        IEnumerable<SumoTable> Execute(ProcessUnitCellCatalog cellCatalog, string sheetName,
            bool includeBalancing);
        SumoTable ExecuteTable(IEnumerable<ISumoCell> cells);
    }

    public interface IPreProcess
    {
        void ExecuteOn<T>(T source, params string[] propertyNames) where T : IProvideSumoProperty<string>, IClone<T>;
        void ExecuteOn<T>(IList<T> source, params string[] propertyNames) where T : IProvideSumoProperty<string>, IClone<T>;
        string Replace(string source);
        bool Contains(string key);
    }
}
