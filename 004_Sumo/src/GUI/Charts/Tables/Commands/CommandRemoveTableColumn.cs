/*
 * Removes a contiguous range of columns from a table as an undoable step. The constructor
 * snapshots the full column list, Execute builds and applies the reduced list, Undo puts the
 * snapshot back, and Redo reuses the reduced list that Execute built, so Execute has to run before
 * Redo.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Charts.Tables.Commands
{
    internal class CommandRemoveTableColumn : ProjectModifyingCommand
    {
        public CommandRemoveTableColumn(BasicProject project, TableContainer table, int start, int end)
            :
            base(project)
        {
            this._table = table;
            this._oldcolumns.AddRange(this._table.Columns);
            // The range is half-open: start is the first index removed and end is the first index
            // kept again.
            this._start = start;
            this._end = end;
        }

        public override void Execute()
        {
            this._newcolumns.Clear();

            int ix = 0;
            // Example with five columns, start 1 and end 3: indices 0, 3 and 4 are kept. If start
            // is not below end, nothing is removed; start 0 with end at or past the count removes
            // every column.
            foreach (ColumnDescriptor oi in this._table.Columns)
            {
                if (ix < this._start || ix >= this._end)
                    this._newcolumns.Add(oi);
                ix++;
            }


            this._table.Columns.Clear();
            this._table.Columns.AddRange(this._newcolumns);

            this._table.RefreshColumns();
        }
        public override void Undo()
        {
            this._table.Columns.Clear();
            this._table.Columns.AddRange(this._oldcolumns);

            this._table.RefreshColumns();
            // Only Undo also calls Engine_SystemStateLoaded on the table, after the restored
            // columns have been refreshed.
            this._table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }
        public override void Redo()
        {
            this._table.Columns.Clear();
            this._table.Columns.AddRange(this._newcolumns);

            this._table.RefreshColumns();
        }
        public override string Message()
        {
            return Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_COLUMNS_FROM_TABLE");
        }
        private TableContainer _table;
        private int _start;
        private int _end;
        private List<ColumnDescriptor> _oldcolumns = new List<ColumnDescriptor>();
        private List<ColumnDescriptor> _newcolumns = new List<ColumnDescriptor>();
    }
}
