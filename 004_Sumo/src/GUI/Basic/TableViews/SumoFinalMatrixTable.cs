using System.Windows.Forms;
using Sumo.Support.DataTools;
using Sumo.Engine;
using Sumo.GUI.Basic.DataGridViewContextMenuHandler;
using Sumo.Support.Conversion;
using Sumo.Support.DataStructures;
using Sumo.GUI.Basic.StateControl;
using Sumo.GUI.Basic.ChooseLists;
using Sumo.Support.Interfaces;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support;
using Sumo.GUI.Basic.ImageLists;
using Sumo.GUI.Basic.TableViews.InputDescriptors;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.MatrixView;
using Sumo.GUI.Basic.Events;

namespace Sumo.GUI.Basic.TableViews
{
    /// <summary>
    /// Shows properties of variable
    /// </summary>
    internal class SumoFinalMatrixTable : SumoTableView<MatrixRow>
    {
        /// <summary>
        /// Table view whose rows are MatrixRow items. The base constructor is given null.
        /// </summary>
        public SumoFinalMatrixTable()
            : base(null)
        {
            
        }
    }
}
