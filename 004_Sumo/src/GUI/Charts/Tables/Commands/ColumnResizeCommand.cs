/*
 * Records a width change of one table column so that it can be undone and redone; the width at
 * construction time is kept as the value to restore.
 */
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Charts.Tables.Commands
{
    internal class ColumnResizeCommand : ProjectModifyingCommand
    {
        public ColumnResizeCommand(BasicProject project, TableContainer table, int colix, float newwidth)
            : base(project)
        {
            this._table = table;
            this._colix = colix;
            // Read before SetColumnWidth is called, so the command must be built while the column
            // still has its previous width.
            this._old = _table.GetColumnWidth(this._colix);
            this._new = newwidth;
        }

        public override void Execute()
        {
            this._table.SetColumnWidth(this._colix, this._new);
        }
        /// <summary>
        /// Unlike Execute, Undo and Redo call RefreshColumns after setting the width.
        /// </summary>
        public override void Undo()
        {
            this._table.SetColumnWidth(this._colix, this._old);
            _table.RefreshColumns();
        }
        public override void Redo()
        {
            this._table.SetColumnWidth(this._colix, this._new);
            _table.RefreshColumns();
        }
        public override string Message()
        {
            return Support.Conversion.LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_RESIZE_COLUMNS");
        }
        private TableContainer _table;
        private int _colix;
        private float _new;
        private float _old;
    }
}
