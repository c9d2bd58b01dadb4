/*
 * Table view whose rows are MatrixRow values; apart from passing null to the base constructor it
 * adds nothing to SumoTableView<MatrixRow>.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.MatrixView;

namespace Sumo.GUI.Basic.TableViews
{
    /// <summary>
    /// Shows properties of variable
    /// </summary>
    internal class SumoFinalMatrixTable : SumoTableView<MatrixRow>
    {
        public SumoFinalMatrixTable()
            : base(null)
        {
            
        }
    }
}
