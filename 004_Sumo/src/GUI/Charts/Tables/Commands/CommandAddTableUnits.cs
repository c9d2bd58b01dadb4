/*
 * Adds process units and connectors from a drawing-board drop to a table container as columns,
 * with undo and redo. The constructor keeps the columns from before the drop. Execute adds each
 * unit and connector, then stores the resulting columns. Undo and Redo swap between these two
 * saved lists and refresh the table.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class CommandAddTableUnits : ProjectModifyingCommand 
    {
        TableContainer _table;
        List<ColumnDescriptor> _oldcolumns = new List<ColumnDescriptor>();
        List<ColumnDescriptor> _newcolumns = new List<ColumnDescriptor>();
        DropDrawingboardObjectArgs _ddoa;

        public CommandAddTableUnits(BasicProject project, TableContainer table, DropDrawingboardObjectArgs ddoa) : base(project)
        {
            _ddoa = ddoa;
            _table = table;
            // Captured when the command is built, so Undo returns the table to its columns from
            // before the drop.
            _oldcolumns.AddRange(_table.Columns);
        }
        public override void Execute()
        {

            // Each unit is added with its display port, or with a null port when it has none.
            foreach (ProcUnit i in _ddoa.ProcUnits)
            {
                if (i.DisplayPort != null)
                    _table.AddUnit(i,i.DisplayPort);
                else
                    _table.AddUnit(i, null);
            }

            // A dropped connector is added as its owning unit, with the connector passed in as the
            // port.
            foreach (Connector i in _ddoa.Connectors)
                _table.AddUnit(i.Owner, i);
            // Clears the list first, so running Execute again replaces the stored columns rather
            // than appending to them.
            _newcolumns.Clear();
            _newcolumns.AddRange(_table.Columns);
            _table.RefreshColumns();
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }
        public override void Undo()
        {
            // Clears and refills the existing column list rather than replacing it, so the table
            // keeps using the same list object.
            _table.Columns.Clear();
            _table.Columns.AddRange(_oldcolumns);
            _table.RefreshColumns();
        }
        public override void Redo()
        {
            _table.Columns.Clear();
            _table.Columns.AddRange(_newcolumns);
            _table.RefreshColumns();
            _table.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_UNITS_TO_TABLE");
        }
    }
}
