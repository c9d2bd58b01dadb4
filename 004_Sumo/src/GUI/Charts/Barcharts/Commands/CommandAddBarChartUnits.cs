/*
 * Adds dropped process units and connectors as columns of a bar chart. The column list is captured
 * before and after Execute. Undo and Redo then swap those captured lists back in instead of
 * calling AddUnit again. The constructor takes the "before" capture, so the command must run
 * before anything else changes the chart's columns.
 */
using System.Collections.Generic;

using Sumo.Logic.Projects.V1;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandAddBarChartUnits : ProjectModifyingCommand
    {
        private BarChartContainer _table;
        private DropDrawingboardObjectArgs _ddoa;
        /// <summary>
        /// Column list as it was when the command was built; Undo restores exactly this list.
        /// </summary>
        private List<HistoColumn> _oldcolumns = new List<HistoColumn>();
        /// <summary>
        /// Column list right after Execute; Redo restores it, so the AddUnit calls run only once.
        /// </summary>
        private List<HistoColumn> _newcolumns = new List<HistoColumn>();

        public CommandAddBarChartUnits(BasicProject project, BarChartContainer table, DropDrawingboardObjectArgs ddoa) : base(project)
        {
            _table = table;
            _ddoa = ddoa;
            _oldcolumns = new List<HistoColumn>();
            _newcolumns = new List<HistoColumn>();
            _oldcolumns.AddRange(table.Chart.Columns);
        }

        public override void Execute()
        {
            // When a process unit has no display port, both branches pass null as the port.
            foreach (ProcUnit pu in _ddoa.ProcUnits)
            {
                if (pu.DisplayPort != null)
                {
                    _table.AddUnit(pu, pu.DisplayPort);
                }
                else
                {
                    _table.AddUnit(pu, null);
                }
            }

            foreach (Connector con in _ddoa.Connectors)
            {
                // A connector is added through its owning unit, with the connector itself as the
                // port to show.
                _table.AddUnit(con.Owner, con);
            }

            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Chart.Columns);

            // Raising the state-loaded handler with "addparameter" lets the container fill the new
            // columns with values before the repaint.
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
            _table.PleaseRefresh();

        }

        public override void Undo()
        {
            // Only the column list is rolled back; the state-loaded handler is not raised on undo.
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_oldcolumns);
            _table.PleaseRefresh();
        }

        public override void Redo()
        {
            _table.Chart.Columns.Clear();
            _table.Chart.Columns.AddRange(_newcolumns);
            _table.PleaseRefresh();
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_UNITS_TO_TABLE");
        }
    }
}
