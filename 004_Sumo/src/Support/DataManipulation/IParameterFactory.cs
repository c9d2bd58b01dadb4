/*
 * Creates parameter tables and parameters, and answers column count and per-column name checks.
 */
namespace Sumo.Support.DataManipulation
{
    internal interface IParameterFactory
    {
        IParameterTable CreateTable();
        IParameter CreateParameter();
        int ColumnCount();
        string ColumnNameValid(int columnid, string name);
    }
}
