/*
 * Links a column name to the filling table and the FillingColumn it belongs to.
 */
namespace Sumo.Support.Reporting
{
    internal class Field
    {
        public string Column { get; private set; }
        public FillingTable Template { get; private set; }
        public FillingColumn TCol { get; private set; }

        public Field(string column, FillingTable table, FillingColumn tcol)
        {
            Column = column;
            Template = table;
            TCol = tcol;
        }
    }
}
