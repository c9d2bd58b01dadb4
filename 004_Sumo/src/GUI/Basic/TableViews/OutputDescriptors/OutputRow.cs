/*
 * Bundles an ExecutionContextItem, a Variable and a property name into one row, which
 * SumoFinalOutputTable uses as its row type.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors
{
    class OutputRow
    {
        public OutputRow(ExecutionContextItem item, Variable variable, string property)
        {
            Output = item;
            Variable = variable;
            Property = property;
        }
        public ExecutionContextItem Output;
        public Variable Variable;
        public string Property;
    }
}
