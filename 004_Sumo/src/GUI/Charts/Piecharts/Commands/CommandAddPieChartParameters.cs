/*
 * Undoable command that adds pie slices for a list of variables. The constructor snapshots the
 * chart's current slice list. Execute adds the missing slices and snapshots the result. Undo and
 * Redo each replace the chart's list with one of those two snapshots. Execute must run before
 * Redo, because the second snapshot is filled only there.
 */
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
    /// Add parameters to a pie chart.
    /// </summary>
    class CommandAddPieChartParameters : ProjectModifyingCommand
    {
        private PieChartContainer _chart;
        private List<VariableItem> _variables;
        private List<PieData> _oldLines = new List<PieData>(), _newLines = new List<PieData>();

        public CommandAddPieChartParameters(BasicProject project, PieChartContainer chart, List<VariableItem> variables)
            : base(project)
        {
            _chart = chart;
            _variables = variables;
            // Only the list is copied; the PieData objects stay shared with the chart. Undo
            // restores exactly this set.
            _oldLines.AddRange(chart.Chart.Data);
        }
        /// <summary>
        /// INIT AND EXECUTE JOB
        /// </summary>
        public override void Execute()
        {
            //do jobs
            foreach (VariableItem v in _variables)
            {
                // When several variables are added at once, any whose rule contains
                // notonpiechartgroup, in any letter case, is skipped. A single such variable is
                // still added.
                if (_variables.Count > 1 && v.Rule.ToLowerInvariant().Contains("notonpiechartgroup"))
                    continue;
                if (v.ReferredVariable != null && v.ReferredVariable.Type == CType_e.REALARRAY)
                {
                    // A real array gets one slice per element of dimension 0, named Name(0),
                    // Name(1) and so on. Names the chart already holds are skipped, so repeating
                    // the command adds no duplicates.
                    for (int i = 0; i < v.ReferredVariable.GetCurrentSize(0); i++)
                    {
                        string nm = v.FullName + '(' + i.ToString() + ')';
                        if (_chart.ContainsParameter(nm) == null)
                            _chart.AddSimulatedParameter(v, i, 0);
                    }
                }
                else
                {
                    // A scalar is added with array index -1.
                    if (_chart.ContainsParameter(v.FullName) == null)
                        _chart.AddSimulatedParameter(v, -1, 0);
                }
            }
            //remember new state
            _newLines.Clear();
            // Redo replays this list rather than running Execute again.
            _newLines.AddRange(_chart.Chart.Data);
        }
        /// <summary>
        /// UNDO COMMAND
        /// </summary>
        public override void Undo()
        {
            _chart.Chart.Data.Clear();
            _chart.Chart.Data.AddRange(_oldLines);
        }
        /// <summary>
        /// REDO COMMAND
        /// </summary>
        public override void Redo()
        {
            _chart.Chart.Data.Clear();
            _chart.Chart.Data.AddRange(_newLines);
        }
        /// <summary>
        /// return wrapped string for command history display
        /// </summary>
        /// <returns></returns>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_PIECHART");
        }


    }
}
