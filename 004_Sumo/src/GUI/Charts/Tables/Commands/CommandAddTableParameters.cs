/*
 * Adds variables as parameter rows to a table tab, renames a tab still named "Table" to a
 * suggested name, and supports undo and redo. The constructor snapshots the rows and title before
 * any change, and Execute snapshots them after adding. Undo and Redo restore those snapshots
 * instead of adding the variables again. Each step redraws the columns and the parent control.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using System.Collections.Generic;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class CommandAddTableParameters : ProjectModifyingCommand
    {
        TableTab _table;
        string _oldname;
        string _newname;
        List<VariableItem> _variables;
        List<OutputRow> _oldrows = new List<OutputRow>();
        List<OutputRow> _newrows = new List<OutputRow>();
        public CommandAddTableParameters(BasicProject project, TableTab table, VariableItemsArgs vars) : base(project)
        {
            _table = table;
            _variables = vars.Variables;
            _oldname = _table.Text;
            // Uses the suggested name only when the tab is still called "Table". For example,
            // "Table" with the suggestion "Flow" becomes "Flow", while a tab named "Inlet" keeps
            // "Inlet".
            _newname = vars.SuggestedName == null ? _oldname : vars.SuggestedName;
            if (_oldname != "Table")
                _newname = _oldname;
            // Copies the rows before Execute adds to them, so Undo can restore this exact list.
            _oldrows.AddRange(_table.Chart.Rows);
        }
        public override void Execute()
        {
            foreach (var i in _variables)
                _table.Chart.AddParameter(i);
            // Clears the list first, so a repeated Execute never stacks a second copy of the rows.
            _newrows.Clear();
            _newrows.AddRange(_table.Chart.Rows);
            _table.Text = _newname;
            _table.Chart.RefreshColumns();
            if (_table.Parent != null)
                _table.Parent.Refresh();
            // Passes "addparameter" as if a system state had just loaded, so the chart fills
            // values for the new rows. Undo skips this, because the old rows already had values.
            _table.Chart.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }
        public override void Undo()
        {
            _table.Chart.Rows.Clear();
            _table.Chart.Rows.AddRange(_oldrows);
            _table.Text = _oldname;
            _table.Chart.RefreshColumns();
            if (_table.Parent != null)
                _table.Parent.Refresh();
        }
        public override void Redo()
        {
            // Brings back the row list saved by Execute rather than calling AddParameter again.
            _table.Chart.Rows.Clear();
            _table.Chart.Rows.AddRange(_newrows);
            _table.Text = _newname;
            _table.Chart.RefreshColumns();
            if (_table.Parent != null)
                _table.Parent.Refresh();
            _table.Chart.Engine_SystemStateLoaded(this, new StringEventArgs("addparameter"));
        }
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_PARAMETER_TO_TABLE");
        }

    }
}
