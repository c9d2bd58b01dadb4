/*
 * An undoable command that makes one control owner active for a process unit's parameter symbol.
 * The constructor snapshots the active flag of every owner listed for the symbol. Execute switches
 * all of them off and the chosen one on, Undo writes back the snapshot, and both rebuild the
 * project's stv_parameters afterwards.
 */
using System;
using System.Collections.Generic;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.Drawingboards.Commands
{
    [Serializable]
    class SetActiveController : ProjectModifyingCommand
    {
        private Dictionary<IEqMarkOwner, bool> _oldData = new Dictionary<IEqMarkOwner, bool>();

        private IEqMarkOwner _newActive;

        private string _symbol;

        private ProcUnit _pu; 

        public SetActiveController(BasicProject project, ProcUnit pu, string param, IEqMarkOwner active) : base(project)
        {
            _pu = pu;
            _symbol = param;
            _newActive = active;
            // Flags are captured before any change, so Undo restores the state as of the command's
            // creation.
            foreach (IEqMarkOwner owner in _pu.ControlData.Get(_symbol))
            {
                _oldData[owner] = owner.GetActive();
            }
        }

        public override void Execute()
        {
            foreach (IEqMarkOwner owner in _pu.ControlData.Get(_symbol))
            {
                owner.SetActive(false);
            }
            // A null owner leaves every listed owner inactive.
            if (_newActive != null)
            {
                _newActive.SetActive(true);
            }
            _project.Environment.InputConstants.stv_parameters.Reconstruct();
        }

        public override void Undo()
        {
            foreach (KeyValuePair<IEqMarkOwner,bool> old in _oldData)
            {
                old.Key.SetActive(old.Value);
            }
            _project.Environment.InputConstants.stv_parameters.Reconstruct();
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            // The undo text names the new owner through GetBlameName, or - when there is none.
            string name = _newActive == null ? "-" : _newActive.GetBlameName();
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_SETACTIVECONTROLLER",name);
        }
    }
}
