/*
 * Receives values for one cell of a table chart, fixed by a row and a column, and writes them into
 * that cell. It switches the cell's type between real, string and no value. A redraw is requested
 * only by flagging the shared container, which TableTab.StopUpdate later checks.
 */
using System;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;

namespace Sumo.GUI.Charts.Tables
{
	internal class TableChartVariableListener : IVariablesListener
	{
	    private OutputRow _row;
	    private ColumnDescriptor _col;
	    private TableContainer _chart;

	    public TableChartVariableListener(TableContainer table, OutputRow row, ColumnDescriptor column)
		{
            _col = column;
		    _row = row;
		    _chart = table;

		}

        public void LoadSystemStateValue(double value)
        {
            _row.Cells[_col].Value = value;
            DrawAllowedNow();
        }

        /// <summary>
        /// The time argument is ignored, so the cell keeps only the latest value.
        /// </summary>
        public void SetVariable(double time, double value)
        {
            _row.Cells[_col].Value = value;
            _row.Cells[_col].Type = CType_e.REAL;
        }

        public void SetVariable(double time, string value)
        {
            _row.Cells[_col].StringValue = value;
            _row.Cells[_col].Type = CType_e.STRING;
        }

        public void Empty()
        {
            _row.Cells[_col].Type = CType_e.NumOfTypes; //i.e. no value ;-)
        }

        public void DrawAllowedNow()
        {
            _chart.Redraw = true;
        }
        public bool GetAlways()
        {
            return false;
		}
	}
}
