/*
 * Holds a Variable and a row number as one row; SumoFinalMatrixTable uses this class as the row
 * type its columns read.
 */
using System.Windows.Forms;

using Sumo.Support.Conversion;

using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.Interfaces;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
    partial class MatrixRow
    {
        public MatrixRow( Variable variable, int RowNum)
        {
            Variable = variable;
            RowNumb = RowNum;
        }
        public Variable Variable;
        public int RowNumb;
    }
}
