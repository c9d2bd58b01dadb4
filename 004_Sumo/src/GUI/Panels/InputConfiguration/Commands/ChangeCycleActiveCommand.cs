/*
 * Switches the Cycle flag of an input data table as an undoable command. The old flag is read in
 * the constructor, and each of Execute, Redo and Undo sets a value and then calls the table's
 * UpdateEngine with false, so the engine follows every change.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeCycleActiveCommand : ProjectModifyingCommand
    {
        private InputDataTable _table;
        private bool _old;
        private bool _new;
        private Sumo.Engine.ProtoEngine _engine;

        public ChangeCycleActiveCommand(InputDataTable table, bool cycle, Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            this._table = table;
            _new = cycle;
            // Captured when the command is built, so the command must be created before the table
            // is changed.
            _old = table.Cycle;
            _engine = engine;
        }

        public override void Execute()
        {
            _table.Cycle = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.Cycle = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.Cycle = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            // The message key depends on the direction of the change: turning cycling on or off.
            return LanguageSupport.Instance().Translate(_new ? "@TR_DATAINPUT_UNDO_SETCYCLE" : "@TR_DATAINPUT_UNDO_NOCYCLE", _table.Name);
        }
    }
}
