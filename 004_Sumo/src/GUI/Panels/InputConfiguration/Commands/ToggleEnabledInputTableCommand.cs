/*
 * Turns an input data table on or off as an undoable command. The old Enabled value is captured at
 * construction. Execute, Redo and Undo each set Enabled and then call UpdateEngine, which works
 * only with a loaded model: it pushes an enabled table to the engine and unloads a disabled one
 * from the core.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ToggleEnabledInputTableCommand : ProjectModifyingCommand
    {
        private InputDataTable _table;
        private bool _old;
        private bool _new;
        private Sumo.Engine.ProtoEngine _engine;

        public ToggleEnabledInputTableCommand(InputDataTable table, bool value, Sumo.Engine.ProtoEngine engine, BasicProject project) : base(project)
        {
            this._table = table;
            _new = value;
            // The old state is captured when the command is built, for Undo.
            _old = table.Enabled;
            _engine = engine;
        }

        /// <summary>
        /// With no engine or no loaded model, nothing is sent. An enabled table is passed to
        /// UpdateEngine with false; a disabled one is unloaded only when it has a file name.
        /// </summary>
        protected void UpdateEngine()
        {
            if (_engine != null && _engine.IsModelLoaded)
            {
                if (_table.Enabled)
                {
                    _table.UpdateEngine(_project, _engine, false);
                }
                else
                {
                    if (!string.IsNullOrEmpty(_table.Filename))
                    {
                        _engine.SendCommand(_table.GetCoreUnloadCommand());
                    }
                }
            }
        }

        public override void Execute()
        {
            // Enabled is set before UpdateEngine, because UpdateEngine branches on the table's
            // current state.
            _table.Enabled = _new;
            UpdateEngine();
        }

        public override void Redo()
        {
            _table.Enabled = _new;
            UpdateEngine();
        }

        public override void Undo()
        {
            _table.Enabled = _old;
            UpdateEngine();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_new ? "@TR_DATAINPUT_UNDO_ENABLE" : "@TR_DATAINPUT_UNDO_DISABLE", _table.Name);
        }

        /// <summary>
        /// The command also counts as in context for the input setup environment; any other context
        /// is decided by the base class.
        /// </summary>
        public override bool InContext(object context)
        {
            if (context == _project.Environment.InputSetup)
                return true;
            return base.InContext(context);
        }
    }
}
