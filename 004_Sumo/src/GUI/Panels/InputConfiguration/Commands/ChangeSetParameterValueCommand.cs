/*
 * Sets a scalar parameter's value as an undoable command and sends it to the engine. The old value
 * is kept as the parameter's string and the new one as a double. When the parameter has a
 * manipulator on a known unit and the value is nonzero, a SetActiveController also runs and the
 * stored value becomes 1. Execute writes the value, rebuilds the parameter's array values and
 * those of the parameters listed in Dimensionating, runs the controller and updates the engine.
 * Redo and Undo do the same and also refresh a SumoFinalTableView parent.
 */
using Sumo.GUI.Basic.Drawingboards.Commands;
using Sumo.GUI.Basic.TableViews;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeSetParameterValueCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        /// <summary>
        /// The old value is kept as the raw string, so Undo restores it exactly as it was written.
        /// </summary>
        private string _oldval;
        private double _newval;
        private object _parent;
        private Sumo.Engine.ProtoEngine _engine;
        private SetActiveController _controller;

        public ChangeSetParameterValueCommand(BasicProject project, Parameter param, double value, object parent, Sumo.Engine.ProtoEngine engine)
            : base(project)
        {
            _param = param;
            _oldval = param.Value;
            _newval = value;
            _parent = parent;
            _param = param;
            _engine = engine;

            // Any nonzero value given for a manipulated parameter turns into 1 when the
            // manipulated unit exists. For example, 5 becomes 1, while 0 stays 0 and creates no
            // controller.
            if (param.Manipulator != null && value != 0)
            {
                var unit = param.Manipulator.GetManipulatedUnit();
                if (unit != null)
                {
                    _controller = new SetActiveController(project, unit, param.Manipulator.GetManipulatedSymbol(), param.Manipulator);
                    _newval = 1;
                }
            }
        }

        /// <summary>
        /// Sends the parameter's core command only when a model is loaded. An empty command is
        /// logged as no change and nothing is sent.
        /// </summary>
        protected void UpdateEngine()
        {
            SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Set parameter value. Known name: '" + _param.SumoName + "'");

            if (_engine.IsModelLoaded)
            {
                // With an empty SumoName, every parameter of the collection is written to the
                // debug log as a tab-separated table, and the send is still tried.
                if (string.IsNullOrWhiteSpace(_param.SumoName))
                {
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "EMPTY PARAMETER NAME");
                    SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Key\tSymbol\tName\tRule\tSumoName\tEnabled");
                    foreach (var item in _param.Collection.ParameterByKey)
                    {
                        SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",item.Key, item.Value.Symbol, item.Value.Name, item.Value.Rule, item.Value.SumoName, item.Value.Disabled ? "-" : "+"));
                    }
                }

                string command = _param.GetCoreCommand();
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
            // When the value equals the default numerically, the default string is stored as is,
            // so the text keeps the default's own form rather than a reformatted number.
            if (_newval == SumoConverter.ToDouble(_param.DefaultValue))
                _param.Value = _param.DefaultValue;
            else
                _param.Value = SumoConverter.ToString(_newval);

            // A parameter with array rules has its array values rebuilt after the scalar changes.
            if (_param.Rule_Array.Count > 0)
            {
                _param.CreateArrayValues(true);
            }

            // Each symbol in Dimensionating names a parameter whose array values are rebuilt, as
            // their arrays depend on this value.
            foreach (var item in _param.Dimensionating)
            {
                _param.Collection.ParameterBySymbol[item].CreateArrayValues();
            }

            if (_controller != null)
            {
                // The controller runs after the values are rebuilt and before the engine is
                // updated.
                _controller.Execute();
            }

            UpdateEngine();
        }

        public override void Redo()
        {
            Execute();

            // With a SumoFinalTableView parent, the view shows the new value and the table
            // refreshes. Array values are then rebuilt again after that refresh.
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.Value = _newval;
                (_parent as SumoFinalTableView).RefreshData();
            }

            if (_param.Rule_Array.Count > 0)
            {
                _param.CreateArrayValues(true);
            }

            foreach (var item in _param.Dimensionating)
            {
                _param.Collection.ParameterBySymbol[item].CreateArrayValues();
            }
        }

        public override void Undo()
        {
            // The controller is undone first, before the old value is restored and the arrays are
            // rebuilt.
            if (_controller != null)
            {
                _controller.Undo();
            }

            _param.Value = _oldval;

            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                // The old string is converted to a double for the view, then both RefreshData and
                // Refresh are called.
                _param.View.Value = SumoConverter.ToDouble(_oldval);
                (_parent as SumoFinalTableView).RefreshData();
                (_parent as SumoFinalTableView).Refresh();
            }

            if (_param.Rule_Array.Count > 0)
            {
                _param.CreateArrayValues(true);
            }

            foreach (var item in _param.Dimensionating)
            {
                _param.Collection.ParameterBySymbol[item].CreateArrayValues();
            }

            // The engine receives the restored value last, after all array rebuilds.
            UpdateEngine();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name);
        }
    }
}
