/*
 * Writes each numeric value the engine reports into one cell of a histogram row, chosen by the
 * column passed in, and sets the shared chart's Redraw flag. String values are ignored, and Empty
 * resets the cell to zero.
 */
using Sumo.Engine.Interfaces;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts
{
    /// <summary>
    /// capture messages from engine and redistribute them to Barchart
    /// </summary>
    internal class BarChartVariableListener : IVariablesListener
    {
        private HistoRow _row;
        private HistoColumn _col;
        private BarChartContainer _chart;

        public BarChartVariableListener(HistoRow row, HistoColumn column, BarChartContainer barchart)
        {
            this._col = column;
            this._row = row;
            this._chart = barchart;
        }

        public void LoadSystemStateValue(double value)
        {
            this._row.Cells[_col] = value;
            this._chart.Redraw = true;
        }

        /// <summary>
        /// Only stores the value. The redraw flag is raised later through DrawAllowedNow, so
        /// updates during a run do not each set it.
        /// </summary>
        public void SetVariable(double time, double value)
        {
            this._row.Cells[_col] = value;
        }

        public void SetVariable(double time, string value)
        {
            // Nothing to do so far
        }

        public void Empty()
        {
            this._row.Cells[_col] = 0;
        }

        public void DrawAllowedNow()
        {
            this._chart.Redraw = true;
        }

        public bool GetAlways()
        {
            return false;
        }
    }
}
