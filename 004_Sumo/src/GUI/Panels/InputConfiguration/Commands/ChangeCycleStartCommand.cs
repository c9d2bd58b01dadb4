/*
 * Changes an input data table's cycle start time, in milliseconds, as an undoable command. The
 * constructor records the current start. Execute and Redo apply the new value and Undo the old
 * one, and each of them then calls UpdateEngine with false so the engine sees the value in effect.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeCycleStartCommand : ProjectModifyingCommand
    {
        private InputDataTable _table;
        private long _old;
        private long _new;
        private Sumo.Engine.ProtoEngine _engine;

        public ChangeCycleStartCommand(InputDataTable table, long time, Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            this._table = table;
            _new = time;
            // The previous start is read at construction, so Undo restores the value the table had
            // when the command was created.
            _old = table.CycleStartMs;
            _engine = engine;
        }

        public override void Execute()
        {
            // The value is set first, so that UpdateEngine sends the new start.
            _table.CycleStartMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.CycleStartMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.CycleStartMs = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_CHANGECYCLESTART", _table.Name);
        }
    }
}
