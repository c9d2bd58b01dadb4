/*
 * Table view whose rows are OutputRow values; apart from passing null to the base constructor it
 * adds nothing to SumoTableView<OutputRow>.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support;

namespace Sumo.GUI.Basic.TableViews
{
    /// <summary>
    /// Shows properties of variable
    /// </summary>
    internal class SumoFinalOutputTable : SumoTableView<OutputRow>
    {
        public SumoFinalOutputTable()
            : base(null)
        {
        }
    }
}
