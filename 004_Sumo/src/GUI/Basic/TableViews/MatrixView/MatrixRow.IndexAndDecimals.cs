/*
 * A matrix table row. Index selects the array element, with 0 or less meaning the unit row, and
 * Decimals defaults to 3.
 */
namespace Sumo.GUI.Basic.TableViews.MatrixView
{
    internal partial class MatrixRow
    {
        public int Index { get; set; }
        public int Decimals { get; set; }

        public MatrixRow()
        {
            Decimals = 3;
        }
    }
}
