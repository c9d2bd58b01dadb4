/*
 * Undoable command that removes chosen lines from a time chart. The constructor records the full
 * line list and the list without the chosen lines. Execute and Redo set the chart to the reduced
 * list, and Undo restores the full one; each of the three also sets the chart's Fast flag to
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts.Commands
{
    class CommandRemoveTimeChartParameters : ProjectModifyingCommand
    {
        TimeChart _chart;
        List<TimeLine> _oldLines = new List<TimeLine>();
        List<TimeLine> _newLines = new List<TimeLine>();
        bool _removeone;
        
        public CommandRemoveTimeChartParameters(BasicProject project,
                                                      TimeChart chart,
                                                      List<TimeLine> linesToRemove)
            : base(project)
        {
                        
            _chart = chart;
            _removeone = linesToRemove.Count == 1;
            // Both lists are computed at construction, so the chart should not change between
            // building this command and running Execute.
            _oldLines.AddRange(_chart.Chart.TimeLines);
            foreach (var item in _oldLines)
            {
                // Contains relies on TimeLine's default equality, which is reference equality here
                // because TimeLine does not override Equals. Entries in linesToRemove that are not
                // on the chart have no effect.
                if (!linesToRemove.Contains(item))
                {
                   _newLines.Add(item);
                }                  
            }           
        }

        public override void Execute()
        {            
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_newLines);
            _chart.Chart.Fast = false;            
        }

        public override void Undo()
        {            
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_oldLines);
            _chart.Chart.Fast = false;            
        }

        public override void Redo()
        {
            _chart.Chart.TimeLines.Clear();
            _chart.Chart.TimeLines.AddRange(_newLines);
            _chart.Chart.Fast = false;            
        }

        public override string Message()
        {
            if (_removeone)
            {
                return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_TIMECHART_PARAMETERS");
            }
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_TIMECHART_PARAMETERS");
        }
    }
}
