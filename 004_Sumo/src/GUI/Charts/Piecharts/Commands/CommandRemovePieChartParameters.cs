using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Engine;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Piecharts.Commands
{
    /// <summary>
    /// removing pie chart parameters
    /// </summary>
    class CommandRemovePieChartParameters : ProjectModifyingCommand
    {
        private PieChartContainer _chart;
        private List<PieData> _oldLines = new List<PieData>(), _newLines = new List<PieData>();
        private bool _removeone;

        /// <summary>
        /// construct with init data
        /// identical data are deleted via new object
        /// </summary>
        /// <param name="project"></param>
        /// <param name="chart"></param>
        /// <param name="linesToRemove"></param>
        public CommandRemovePieChartParameters(BasicProject project, PieChartContainer chart, List<PieData> linesToRemove)
            : base(project)
        {
            _chart = chart;
            // Picks the singular or plural history message.
            _removeone = (linesToRemove.Count == 1);
            _oldLines.AddRange(_chart.Chart.Data);
            // Contains compares references, since PieData defines no Equals. The kept list is
            // fixed here, before Execute runs.
            foreach (PieData l in _oldLines)
            {
                if (!linesToRemove.Contains(l))
                    _newLines.Add(l);
            }
        }
        /// <summary>
        /// commit initial changes
        /// </summary>
        public override void Execute()
        {
            _chart.Chart.Data.Clear();
            _chart.Chart.Data.AddRange(_newLines);
        }
        /// <summary>
        /// restore changes
        /// </summary>
        public override void Undo()
        {
            _chart.Chart.Data.Clear();
            _chart.Chart.Data.AddRange(_oldLines);
        }
        /// <summary>
        /// perform last changes again
        /// </summary>
        public override void Redo()
        {
            _chart.Chart.Data.Clear();
            _chart.Chart.Data.AddRange(_newLines);
        }
        /// <summary>
        /// return description of the command
        /// </summary>
        /// <returns></returns>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_removeone ? "@TR_MONITOR_LABEL_COMMAND_REMOVE_PIECHART_PARAMETER" : "@TR_MONITOR_LABEL_COMMAND_REMOVE_PIECHART_PARAMETERS");
        }
    }
}
