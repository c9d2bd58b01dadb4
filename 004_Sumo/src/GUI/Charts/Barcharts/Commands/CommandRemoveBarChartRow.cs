/*
 * Removes chosen rows (data series) from a bar chart. Both the full row list and the remaining
 * rows are captured when the command is built, and Execute/Redo and Undo swap the chart's rows
 * between these two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandRemoveBarChartRow : ProjectModifyingCommand
    {
        BarChartContainer _chart;
        List<HistoRow> _new = new List<HistoRow>();
        List<HistoRow> _old = new List<HistoRow>();

        public CommandRemoveBarChartRow(BasicProject project, BarChartContainer table, List<HistoRow> remove) : base(project)
        {
            _chart = table;
            _old.AddRange(_chart.Chart.Rows);
            // A row stays in _new unless it is in remove, and order is kept: rows R1,R2,R3 with
            // remove = {R1,R3} leave R2.
            foreach (HistoRow d in _old)
            {
                if (!remove.Contains(d))
                {
                    _new.Add(d);
                }
            }
        }

        public override void Execute()
        {
            _chart.Chart.Rows.Clear();
            _chart.Chart.Rows.AddRange(_new);
        }

        public override void Undo()
        {
            // Restores the full row list from construction time, including rows added since then
            // only if they were already present then.
            _chart.Chart.Rows.Clear();
            _chart.Chart.Rows.AddRange(_old);
        }

        public override void Redo()
        {
            _chart.Chart.Rows.Clear();
            _chart.Chart.Rows.AddRange(_new);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_TABLE_ROW");
        }
    }
}
