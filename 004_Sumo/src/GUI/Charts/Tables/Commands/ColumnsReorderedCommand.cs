/*
 * Captures a reordering of the table's columns for undo: the constructor snapshots the order
 * before the move and Execute snapshots the order after it, without moving anything itself. The
 * table must therefore be reordered between construction and Execute, or both snapshots match.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Charts.Tables.Commands
{
    internal class ColumnsReorderedCommand : ProjectModifyingCommand
    {
        public ColumnsReorderedCommand(BasicProject project, TableContainer table)
            :
            base(project)
        {
            this._table = table;
            // The snapshot holds references to the same descriptor objects, so Undo restores order
            // and membership, not any later change made to a descriptor itself.
            this._old.AddRange(this._table.Columns);
        }

        public override void Execute()
        {
            // Execute only records the table's current order; if it never ran, Redo would empty
            // the table's columns.
            this._new.Clear();
            this._new.AddRange(this._table.Columns);
        }
        public override void Undo()
        {
            this._table.Columns.Clear();
            this._table.Columns.AddRange(this._old);
            this._table.RefreshColumns();
        }
        public override void Redo()
        {
            this._table.Columns.Clear();
            this._table.Columns.AddRange(this._new);
            this._table.RefreshColumns();
        }
        public override string Message()
        {
            return Support.Conversion.LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_REORDER_COLUMNS");
        }
        private TableContainer _table;
        private List<ColumnDescriptor> _old = new List<ColumnDescriptor>();
        private List<ColumnDescriptor> _new = new List<ColumnDescriptor>();
    }
}
