/*
 * Undoable command that adds chart lines for a set of variables. A real-array variable gets one
 * line per element of its first dimension, and any other variable gets a single line. The
 * constructor copies the chart's line list as it stands; Execute copies it again after adding.
 * Undo and Redo swap the chart's list between those two copies.
 */
using System;
using System.Collections.Generic;
using Sumo.Engine;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts.Commands
{
    class CommandAddTimeChartParameters : ProjectModifyingCommand
    {
        TimeChart _chart;
        List<VariableItem> _variables;
        List<TimeLine> _oldLines = new List<TimeLine>();
        List<TimeLine> _newLines = new List<TimeLine>();

        public CommandAddTimeChartParameters(BasicProject project,
                                             TimeChart chart,
                                             List<VariableItem> variables)
            : base(project)
        {

            _chart = chart;
            _variables = variables;
            // This copy is what Undo restores, so the command should be built right before
            // Execute, with no other line changes in between.
            _oldLines.AddRange(_chart.Chart.TimeLines);
        }

        public override void Execute()
        {
            foreach (var variable in _variables)
            {
                // Element lines are named FullName(i), with i running from 0 up to one below the
                // variable's current size in dimension 0. Other variables pass index -1.
                if (variable.ReferredVariable != null && variable.ReferredVariable.Type == CType_e.REALARRAY)
                {
                    for (int i = 0; i < variable.ReferredVariable.GetCurrentSize(0); i++)
                    {
                        string name = variable.FullName + "(" + i + ")";

                        // Lines already on the chart are skipped, so running the command twice
                        // adds no duplicates.
                        if (_chart.ContainsParameter(name) == null)
                        {
                            _chart.AddSimulatedParameter(variable, i);
                        }
                    }
                }
                else
                {
                    if (_chart.ContainsParameter(variable.FullName) == null)
                    {
                        _chart.AddSimulatedParameter(variable, -1);
                    }
                }
            }

            // Redo puts back these same TimeLine objects rather than adding new ones.
            this._newLines.Clear();
            _newLines.AddRange(_chart.Chart.TimeLines);
        }

        public override void Undo()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_oldLines);
        }

        public override void Redo()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_newLines);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_TIMECHART");
        }
    }
}
