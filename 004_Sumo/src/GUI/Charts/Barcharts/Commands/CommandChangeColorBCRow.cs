/*
 * Changes the fill color of one bar chart row, keeping the previous color for Undo; Execute and
 * Redo both set the new color.
 */
using System.Drawing;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandChangeColorBCRow : ProjectModifyingCommand
    {
        private BarChartContainer _chart;
        private HistoRow _row;
        private Color _old;
        private Color _new;

        public CommandChangeColorBCRow(BasicProject project, BarChartContainer chart, HistoRow row, Color color) : base(project)
        {
            _chart = chart;
            _row = row;
            // The old color is read when the command is built, so Undo returns to the color the
            // row had at that moment.
            _old = _row.Color;
            _new = color;
        }
        public override void Execute()
        {
            _row.Color = _new;
        }

        public override void Redo()
        {
            _row.Color = _new;
        }

        public override void Undo()
        {
            _row.Color = _old;
        }
        public override string Message()
        {
            // The row's display name is passed to the translated message, so the undo entry names
            // the row.
            return LanguageSupport.Instance().Translate("@TR_MONITOR_UNDO_BARCHART_ROW_CHANGECOLOR", _row.FormattedName);
        }
    }
}
