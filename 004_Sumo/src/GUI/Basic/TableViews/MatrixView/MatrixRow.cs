using System.Windows.Forms;

using Sumo.Support.Conversion;

using Sumo.Support.DataStructures;
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.InputDescriptors;
using Sumo.GUI.Basic.ImageLists;
using Sumo.GUI.Basic.ChooseLists;
using Sumo.GUI.Basic.StateControl;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
    /// <summary>
    /// One row of a matrix table: the variable and the row number passed in.
    /// </summary>
    class MatrixRow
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
