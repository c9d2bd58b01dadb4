/*
 * Sets one element of a parameter's array value as an undoable command. The old element string is
 * read at the zero-based index, the new value is held as a double and is also written to the given
 * ArrayRow. Each change rebuilds the array values and sends that element's core command when a
 * model is loaded. Redo and Undo also re-expand the array in an InputConstantsSetup form when that
 * form shows this parameter, and refresh a SumoFinalTableView parent.
 */
using Sumo.Support.DataManipulation;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews;
using Sumo.Support.Logging;
using Sumo.Logic.Projects.V1;
using Sumo.GUI.Basic.TableViews.ArrayDescriptors;
using Sumo.Logic;

using theForm = Sumo.GUI.Panels.InputConfiguration.InputConstantsSetup;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class SetArrayElementValueCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        private string _oldval;
        private double _newval;
        private object _parent;
        private object _arrayparent;
        private Sumo.Engine.ProtoEngine _engine;
        /// <summary>
        /// Zero-based position in ArrayValues.
        /// </summary>
        private int _index;
        /// <summary>
        /// The displayed row; its Value is kept in step with the element.
        /// </summary>
        private ArrayRow _row;

        public SetArrayElementValueCommand(BasicProject project, Parameter param, int index, double value, object parent, object arrayparent, Sumo.Engine.ProtoEngine engine, ArrayRow row)
            : base(project)
        {
            _index = index;
            _param = param;
            // The old element string is read at construction, so the index must already be valid.
            _oldval = param.ArrayValues[_index];
            _newval = value;
            _parent = parent;
            _arrayparent = arrayparent;
            _param = param;
            _engine = engine;
            _row = row;
        }

        /// <summary>
        /// Sends only this element's core command when a model is loaded. An empty command is
        /// logged as no change and nothing is sent.
        /// </summary>
        protected void UpdateEngine()
        {
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Set array element value. Known name: '" + _param.SumoName + "'");

            if (_engine.IsModelLoaded)
            {
                string command = _param.GetCoreCommand(_index);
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
            // The row shows the new value before the parameter is updated.
            _row.Value = _newval;

            // A value equal to the default numerically is stored as the default string itself; any
            // other value is formatted by SumoConverter.
            if (_newval == SumoConverter.ToDouble(_param.DefaultValue))
                _param.ArrayValues[_index] = _param.DefaultValue;
            else
                _param.ArrayValues[_index] = SumoConverter.ToString(_newval);

            // The array values are rebuilt from the element strings before the engine is updated.
            _param.CreateArrayValues();
            UpdateEngine();
        }

        public override void Redo()
        {
            Execute();

            // If the form has this parameter expanded, it is expanded again so it shows the new
            // element.
            if (_arrayparent != null && _arrayparent is theForm)
            {
                theForm form = _arrayparent as theForm;
                if (form.ExpandedArray == _param)
                    form.ExpandArray(_param, _param.View);
            }

            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalTableView).RefreshData();
            }
        }

        public override void Undo()
        {
            // Undo restores the element string and the row, rebuilds, refreshes the views and
            // sends the element to the engine last.
            _param.ArrayValues[_index] = _oldval;
            _row.Value = SumoConverter.ToDouble(_oldval);
            _param.CreateArrayValues();

            if (_arrayparent != null && _arrayparent is theForm)
            {
                theForm form = _arrayparent as theForm;
                if (form.ExpandedArray == _param)
                    form.ExpandArray(_param, _param.View);
            }

            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalTableView).RefreshData();
                (_parent as SumoFinalTableView).Refresh();
            }

            UpdateEngine();
        }

        public override string Message()
        {
            // The message shows a one-based position: index 0 appears as "(1)".
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name + " (" + (_index + 1) + ") ");
        }

    }
}
