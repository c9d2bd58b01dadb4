/*
 * Adds a set of variables as parameters to a bar chart container; Undo removes the same variables
 * and Redo runs Execute again.
 */
using System.Collections.Generic;

using Sumo.Logic.Projects.V1;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandAddBarChartParameters : ProjectModifyingCommand
    {
        private BarChartContainer table;
        /// <summary>
        /// The caller's list is stored by reference, not copied, so later changes to it also change
        /// what Execute and Undo act on.
        /// </summary>
        private List<VariableItem> variables;

        public CommandAddBarChartParameters(BasicProject project, BarChartContainer table, List<VariableItem> variables) : base(project)
        {
            this.table = table;
            this.variables = variables;
        }

        public override void Execute()
        {
            // Each variable is passed to AddParameter in list order; the container decides how
            // each one shows up in the chart.
            foreach (VariableItem var in variables)
            {
                table.AddParameter(var);
            }
        }

        public override void Undo()
        {
            foreach (VariableItem var in variables)
            {
                table.RemoveParameter(var);
            }
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_TABLE");
        }

    }
}
