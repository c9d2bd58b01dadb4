/*
 * Captures a reordering of the table's rows for undo. The constructor records the row order before
 * the move and Execute records the order after it without moving rows itself, so the rows must be
 * reordered between the two calls for Undo and Redo to differ.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Charts.Tables.Commands
{
    internal class RowsReorderedCommand : ProjectModifyingCommand
    {
        public RowsReorderedCommand(BasicProject project, TableContainer table)
            :
            base(project)
        {
            this._table = table;
            this._old.AddRange(this._table.Rows);
        }

        public override void Execute()
        {
            this._new.Clear();
            // If Execute never ran, this list stays empty and Redo would clear every row.
            this._new.AddRange(this._table.Rows);
        }
        public override void Undo()
        {
            this._table.Rows.Clear();
            this._table.Rows.AddRange(this._old);
            this._table.RefreshColumns();
        }
        public override void Redo()
        {
            this._table.Rows.Clear();
            this._table.Rows.AddRange(this._new);
            this._table.RefreshColumns();
        }
        public override string Message()
        {
            return Support.Conversion.LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_REORDER_ROWS");
        }
        private TableContainer _table;
        private List<OutputRow> _old = new List<OutputRow>();
        private List<OutputRow> _new = new List<OutputRow>();
    }
}
