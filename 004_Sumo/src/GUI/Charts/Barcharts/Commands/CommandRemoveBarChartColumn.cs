/*
 * Removes chosen columns from a bar chart by working out, when the command is built, the full
 * column list and the list that remains. Execute/Redo and Undo then replace the chart's columns
 * with one list or the other.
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
    class CommandRemoveBarChartColumn : ProjectModifyingCommand
    {
        BarChartContainer _chart;
        List<HistoColumn> _new = new List<HistoColumn>();
        List<HistoColumn> _old = new List<HistoColumn>();

        public CommandRemoveBarChartColumn(BasicProject project, BarChartContainer table, List<HistoColumn> remove) : base(project)
        {
            _chart = table;
            _old.AddRange(_chart.Chart.Columns);
            // Keeps the remaining columns in their original order. For example, columns A,B,C with
            // remove = {B} give A,C; entries of remove that are not in the chart are ignored.
            foreach (HistoColumn d in _old)
            {
                if (!remove.Contains(d))
                {
                    _new.Add(d);
                }
            }
        }

        public override void Execute()
        {
            // The list contents are replaced and no refresh is requested here, so redrawing is
            // left to the caller.
            _chart.Chart.Columns.Clear();
            _chart.Chart.Columns.AddRange(_new);
        }

        public override void Undo()
        {
            _chart.Chart.Columns.Clear();
            _chart.Chart.Columns.AddRange(_old);
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_TABLE_COLUMN");
        }
    }
}
