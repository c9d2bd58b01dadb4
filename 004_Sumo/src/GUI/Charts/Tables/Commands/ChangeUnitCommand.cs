/*
 * Records one change of an output row's displayed unit so that it can be undone and redone: the
 * unit the row shows when the command is built is kept as the old value, and the new value is
 * applied again on Execute and Redo.
 */
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Charts.Tables.Commands
{
    internal class ChangeUnitCommand : ProjectModifyingCommand
    {
        /// <summary>
        /// The old unit is read from the row here, so build the command before anything changes
        /// row.CurrentUnit.
        /// </summary>
        public ChangeUnitCommand(BasicProject project, OutputRow row, string newunit)
            :
            base(project)
        {
            this._new = newunit;
            this._old = row.CurrentUnit;
            this._row = row;
        }

        public override void Execute()
        {
            this._row.CurrentUnit = this._new;
        }

        public override void Undo()
        {
            this._row.CurrentUnit = this._old;
        }
        public override void Redo()
        {
            this._row.CurrentUnit = this._new;
        }
        public override string Message()
        {
            return Support.Conversion.LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_UNIT_CHANGE");
        }

        private string _new;
        private string _old;
        private OutputRow _row;
    }
}
