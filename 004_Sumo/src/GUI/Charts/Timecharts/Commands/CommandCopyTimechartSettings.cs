/*
 * Undoable command that copies display settings from one time chart to another: axes, splits,
 * font, decimals, colors, scale limits and auto flags, the X unit conversion and the per-line
 * styles. The target's earlier settings are kept as a clone made in the constructor. Execute and
 * Redo apply the source, and Undo applies that clone.
 */
using System.Drawing;
using System.Linq;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts.Commands
{
    class CommandCopyTimechartSettings : ProjectModifyingCommand
    {
        CustomCharts.TimeChart _old;
        CustomCharts.TimeChart _new;
        CustomCharts.TimeChart _chart;

        public CommandCopyTimechartSettings(BasicProject project, CustomCharts.TimeChart from, CustomCharts.TimeChart to)
            : base(project)
        {
            // The clone is taken before any settings change, so Undo can bring back the target's
            // state as it was at construction.
            _old = to.Clone();
            _old.Reset();
            // The source is kept by reference, not cloned, so Execute and Redo apply its settings
            // as they stand when they run.
            _new = from;
            _new.Reset();

            _chart = to;
        }

        /// <summary>
        /// Series styles are matched by position, not by name. Target lines beyond the source's
        /// line count keep their current style.
        /// </summary>
        protected void ApplySettings(CustomCharts.TimeChart tc)
        {
            _chart.XAxle = tc.XAxle;
            _chart.YAxle = tc.YAxle;

            _chart.SplitX = tc.SplitX;
            _chart.SplitY = tc.SplitY;

            _chart.Font = tc.Font;

            _chart.XFormat.Decimals = tc.XFormat.Decimals;
            _chart.YFormat.Decimals = tc.YFormat.Decimals;

            _chart.ForeColor = tc.ForeColor;
            _chart.BackColor = tc.BackColor;

            _chart.AutoXMax = tc.AutoXMax;
            _chart.AutoYMax = tc.AutoYMax;

            _chart.AutoXMin = tc.AutoXMin;
            _chart.AutoYMin = tc.AutoYMin;
            _chart.AutoXWindow = tc.AutoXWindow;

            _chart.MaxX = tc.MaxX;
            _chart.MaxY = tc.MaxY;
            _chart.MinX = tc.MinX;
            _chart.MinY = tc.MinY;

            _chart.AutoScale = tc.AutoScale;

            // Cloned so the target gets its own conversion object instead of the source's
            // instance.
            _chart.XAxleConversion = tc.XAxleConversion.Clone();

            // Styles are copied by index up to the shorter line count. A line that exists only on
            // the target keeps its style.
            for (int i = 0; i < _chart.TimeLines.Count && i < tc.TimeLines.Count; i++)
            {
                _chart.TimeLines[i].Color = tc.TimeLines[i].Color;
                _chart.TimeLines[i].Line = tc.TimeLines[i].Line;
                _chart.TimeLines[i].PointStyle = tc.TimeLines[i].PointStyle;
                _chart.TimeLines[i].PRadius = tc.TimeLines[i].PRadius;
            }
        }

        public override void Execute()
        {
            this.ApplySettings(_new);
        }

        public override void Redo()
        {
            this.ApplySettings(_new);
        }

        public override void Undo()
        {
            this.ApplySettings(_old);
        }
        
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_MODIFY_TIMECHART_SETTINGS");
        }
    }
}
