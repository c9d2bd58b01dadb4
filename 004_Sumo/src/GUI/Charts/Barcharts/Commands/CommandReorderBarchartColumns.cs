/*
 * Moves one bar chart column from one index to another. The columns are captured before the move,
 * and again after Execute. Undo and Redo then restore one capture or the other instead of moving
 * again. After Execute and Redo, the state-loaded handler is raised so values are rebuilt for the
 * new order.
 */
using System.Collections.Generic;

using Sumo.Logic.Projects.V1;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandReorderBarchartColumns : ProjectModifyingCommand
    {
        BarChartContainer _table;
        /// <summary>
        /// Both indices must lie in the column list as it is at Execute time, or the indexer and
        /// Insert throw.
        /// </summary>
        private int _oldindex;
        private int _newindex;
        List<HistoColumn> _oldcolumns = new List<HistoColumn>();
        List<HistoColumn> _newcolumns = new List<HistoColumn>();

        public CommandReorderBarchartColumns(BasicProject project, BarChartContainer table, int oldindex,int newindex) : base(project)
        {
            _table = table;
            _oldcolumns = new List<HistoColumn>();
            _newcolumns = new List<HistoColumn>();
            _oldcolumns.AddRange(table.Chart.Columns);
            _oldindex = oldindex;
            _newindex = newindex;
        }

        public override void Execute()
        {


            // Insert uses the index after removal. For columns A,B,C,D with old 0 and new 2:
            // removing A leaves B,C,D, and inserting at 2 gives B,C,A,D.
            HistoColumn c = _table.Chart.Columns[_oldindex];
            _table.Chart.Columns.RemoveAt(_oldindex);
            _table.Chart.Columns.Insert(_newindex, c);


            // The reordered list is captured so Redo can restore it without repeating the index
            // arithmetic.
            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Chart.Columns);

            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
            _table.PleaseRefresh();
        }

        public override void Undo()
        {


            // Restores the order captured in the constructor; the state-loaded handler is not
            // raised here.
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
            return LanguageSupport.Instance().Translate("@TR_BARCHART_UNDO_REORDERCOLUMNS");
        }
    }
}
