/*
 * Data for one report table: a title, columns both by key and in display order, data rows, named
 * child tables and free key-value info. Columns and OrderedColumns are separate collections, so
 * adding a column to one does not add it to the other.
 */
using System.Collections.Generic;
namespace Sumo.Support.Reporting
{
    internal class FillingTable
    {
        public string Title { get; set; }

        public Dictionary<string, FillingColumn> Columns { get; private set; }
        public Dictionary<string, FillingTable> ChildTables { get; private set; }
        public List<FillingRow> Rows { get; private set; }
        public List<FillingColumn> OrderedColumns { get; private set; }

        public Dictionary<string, string> Info { get; private set; }

        public FillingTable(string title)
        {
            Columns = new Dictionary<string, FillingColumn>();
            OrderedColumns = new List<FillingColumn>();
            Rows = new List<FillingRow>();
            Title = title;
            ChildTables = new Dictionary<string, FillingTable>();
            Info = new Dictionary<string, string>();
        }
    }
}
