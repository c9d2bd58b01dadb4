/*
 * Sets one element of a parameter's matrix as an undoable command. The index it is given is
 * one-based and is shifted down by one for every ArrayValues access and for the core command.
 * Execute and Undo write the element and rebuild the array values. Redo and Undo also refresh a
 * SumoFinalMatrixTable parent, and each of Execute and Undo ends by sending that element to the
 * engine when a model is loaded.
 */
using Sumo.Support.DataManipulation;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews;
using Sumo.Support.Logging;
using Sumo.Logic.Projects.V1;
using Sumo.Logic;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class SetMatrixElementValueCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        private string _oldval;
        private double _newval;
        private object _parent;
        private Sumo.Engine.ProtoEngine _engine;
        /// <summary>
        /// One-based element position; for example, 3 addresses ArrayValues[2].
        /// </summary>
        private int _index;

        public SetMatrixElementValueCommand(BasicProject project, Parameter param, double value, object parent, int index, Sumo.Engine.ProtoEngine engine)
            : base(project)
        {
            _index = index;
            _param = param;
            // The old value is read at index minus one, so an index of 0 fails here.
            _oldval = param.ArrayValues[_index - 1];
            _newval = value;
            _parent = parent;
            _param = param;
            _engine = engine;
        }

        protected void UpdateEngine()
        {
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Set array element value. Known name: '" + _param.SumoName + "'");

            if (_engine.IsModelLoaded)
            {
                // The core command is built for the zero-based position.
                string command = _param.GetCoreCommand(_index - 1);
                if (!string.IsNullOrEmpty(command))
                {
                    _engine.SendCommand(command);
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Command sent");
                }
                else
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "No change since last send");
                }

            }
            else
            {
                SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Model is not yet loaded");
            }
        }

        public override void Execute()
        {
            // A value equal to the default numerically is stored as the default string; any other
            // value is formatted by SumoConverter.
            if (_newval == SumoConverter.ToDouble(_param.DefaultValue))
                _param.ArrayValues[_index - 1] = _param.DefaultValue;
            else
                _param.ArrayValues[_index - 1] = SumoConverter.ToString(_newval);

            _param.CreateArrayValues();
            UpdateEngine();
        }

        public override void Redo()
        {
            Execute();

            // With a SumoFinalMatrixTable parent, the view takes the new array values and reloads
            // its data.
            if (_parent != null && _parent is SumoFinalMatrixTable && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalMatrixTable).RefreshData();
            }
        }

        public override void Undo()
        {
            _param.ArrayValues[_index - 1] = _oldval;
            _param.CreateArrayValues();

            if (_parent != null && _parent is SumoFinalMatrixTable && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalMatrixTable).RefreshData();
            }

            UpdateEngine();
        }

        public override string Message()
        {
            // The message shows the one-based index as given, with no adjustment.
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name + " (" + _index + ") ");
        }

    }
}
