/*
 * Changes an input data table's cycle time, in milliseconds, as an undoable command. The old time
 * is captured at construction. Execute and Redo write the new time and Undo the old one, and each
 * step then calls UpdateEngine with false so the loaded engine tracks the change.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeCycleTimeCommand : ProjectModifyingCommand
    {
        private InputDataTable _table;
        private long _old;
        private long _new;
        private Sumo.Engine.ProtoEngine _engine;

        public ChangeCycleTimeCommand(InputDataTable table, long time, Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            this._table = table;
            _new = time;
            // The snapshot is taken when the command is built, not when it runs.
            _old = table.CycleTimeMs;
            _engine = engine;
        }

        public override void Execute()
        {
            // The property is assigned before UpdateEngine so that the engine receives the new
            // cycle time.
            _table.CycleTimeMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.CycleTimeMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.CycleTimeMs = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_CHANGECYCLETIME", _table.Name);
        }
    }
}
