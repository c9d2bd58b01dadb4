/*
 * Describes a report column by header text and lookup key, with a cell type that starts as Number.
 */
using DocumentFormat.OpenXml.Spreadsheet;
namespace Sumo.Support.Reporting
{
    internal class FillingColumn
    {
        public string Header { get; set; }
        public CellValues Type { get; set; }
        public string Key { get; set; }

        public FillingColumn(string header, string key)
        {
            Key = key;
            Header = header;
            Type = CellValues.Number;
        }
    }
}
