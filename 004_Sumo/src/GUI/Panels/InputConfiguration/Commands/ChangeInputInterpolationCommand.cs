/*
 * Changes the interpolation type of an input data table as an undoable command. The table's
 * current type is saved in the constructor. Execute and Redo assign the new type and Undo the
 * saved one, and each then calls UpdateEngine with false so the engine uses the type now in force.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeInputInterpolationCommand : ProjectModifyingCommand
    {
        private InputDataTable _table;
        private InterpolationType _old;
        private InterpolationType _new;
        private Sumo.Engine.ProtoEngine _engine;

        public ChangeInputInterpolationCommand(InputDataTable table, InterpolationType type, Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            this._table = table;
            this._new = type;
            // The old type comes from the table at construction, so it must be read before
            // anything else changes the table.
            this._old = table.Interpolation;
            _engine = engine;
        }

        public override void Execute()
        {
            _table.Interpolation = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.Interpolation = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.Interpolation = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            // The message names the table but not the interpolation types involved.
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_CHANGEINTERPOLATION", _table.Name);
        }
    }
}
