/*
 * Removes a contiguous range of output rows from a table as an undoable step, in the same way as
 * column removal. The constructor snapshots all rows, Execute builds and applies the reduced list
 * that Redo later reapplies, and Undo restores the snapshot, so Execute must run before Redo.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Charts.Tables.Commands
{
    internal class CommandRemoveTableRows : ProjectModifyingCommand
    {
        public CommandRemoveTableRows(BasicProject project, TableContainer table, int start, int end)
            :
            base(project)
        {
            this._table = table;
            this._oldrows.AddRange(this._table.Rows);
            // Half-open range: rows with start <= index < end are dropped.
            this._start = start;
            this._end = end;
        }

        public override void Execute()
        {
            this._newrows.Clear();

            int ix = 0;
            // Example with four rows, start 2 and end 3: rows 0, 1 and 3 are kept.
            foreach (OutputRow oi in this._table.Rows)
            {
                if (ix < this._start || ix >= this._end)
                    this._newrows.Add(oi);
                ix++;
            }

            this._table.Rows.Clear();
            this._table.Rows.AddRange(this._newrows);

            this._table.RefreshColumns();
        }
        public override void Undo()
        {
            this._table.Rows.Clear();
            this._table.Rows.AddRange(this._oldrows);

            this._table.RefreshColumns();
            // Undo alone follows the refresh with a call to Engine_SystemStateLoaded.
            this._table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }
        public override void Redo()
        {
            this._table.Rows.Clear();
            this._table.Rows.AddRange(this._newrows);

            this._table.RefreshColumns();
        }
        public override string Message()
        {
            return Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_REMOVE_ROWS_FROM_TABLE");
        }
        private TableContainer _table;
        private int _start;
        private int _end;
        private List<OutputRow> _oldrows = new List<OutputRow>();
        private List<OutputRow> _newrows = new List<OutputRow>();
    }
}
