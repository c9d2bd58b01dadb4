namespace XLSXLib
{
    /// <summary>
    /// Row and column letter of a cell within a sheet.
    /// </summary>
    public struct SheetAdress
    {
        public int Row;
        public string Column;

        public SheetAdress(int row, string column)
        {
            Row = row;
            Column = column;
        }
    }
}
