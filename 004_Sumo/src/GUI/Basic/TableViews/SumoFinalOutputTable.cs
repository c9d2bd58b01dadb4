using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic.DataGridViewContextMenuHandler;
using Sumo.GUI.Basic.StateControl;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews.InputDescriptors;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Support.Interfaces;
using Sumo.GUI.Basic.ChooseLists;
using Sumo.GUI.Basic.ImageLists;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.Events;
using Sumo.Support;

namespace Sumo.GUI.Basic.TableViews
{
    /// <summary>
    /// Shows properties of variable
    /// </summary>
    internal class SumoFinalOutputTable : SumoTableView<OutputRow>
    {
        /// <summary>
        /// Table view whose rows are OutputRow items. The base constructor is given null.
        /// </summary>
        public SumoFinalOutputTable()
            : base(null)
        {
        }
    }
}
