/*
 * Switches whether a parameter is available on the simulate tab, as an undoable command. Execute
 * sets the flag and then adds the parameter to, or removes it from, the simulate environment's
 * parameter selection to match. Redo simply repeats Execute, and Undo restores the old flag and
 * selection the same way.
 */
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    class ChangeParameterAOSTCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        private bool _oldval;
        private bool _newval;
        private object _parent;
        private Model _model;
        private ProcUnit _unit;

        public ChangeParameterAOSTCommand(BasicProject project, Model model, ProcUnit pu, Parameter param, bool aost, object parent)
            : base(project)
        {
            _param = param;
            // Saves the flag as it stands at construction, for Undo.
            _oldval = param.AvailableOnSimulateTab;
            _newval = aost;
            _parent = parent;
            _param = param;
            _model = model;
            _unit = pu;
        }

        /// <summary>
        /// True adds the unit, model and parameter to the simulate tab's selection; false removes
        /// the entry by parameter alone.
        /// </summary>
        private void RefreshParameterSelection(bool val)
        {
            if (val)
                _project.Environment.Simulate.ParameterSelection.Add(_unit, _model, _param);
            else
                _project.Environment.Simulate.ParameterSelection.Remove(_param);
        }

        public override void Execute()
        {
            _param.AvailableOnSimulateTab = _newval;
            // Keeps the selection in step with the flag that was just set.
            RefreshParameterSelection(_newval);
        }

        public override void Redo()
        {
            Execute();
        }

        public override void Undo()
        {
            _param.AvailableOnSimulateTab = _oldval;
            // Undo restores the old flag and then adds or removes the parameter in the selection
            // to match.
            RefreshParameterSelection(_oldval);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_newval ? "@TR_GUI_UNDO_PARAMETERAOSTCHANGE_ON" : "@TR_GUI_UNDO_PARAMETERAOSTCHANGE_OFF", _param.Name);
        }
    }
}
