/*
 * Undoable change of one unit's local override of a parameter. On first use the override is
 * created as a clone of the parent parameter, under a unit-specific engine name. Execute writes
 * the value and sends it to the engine, unless this is the unit's first override. Undo restores
 * the previous override value, or drops an override this command created. A unit's first override
 * is handled as a plant change that needs recompiling.
 */
using System;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Logging;
using Sumo.Logic.Models;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.TableViews;
using System.Collections.Generic;
using Sumo.Engine;
using Sumo.Logic.Projects;

namespace Sumo.GUI.Panels.ModelConfiguration.Commands
{
	class ChangeLocalParameterCommand : ProjectModifyingCommand
	{
		Parameter _parentparam;
		Parameter _param;
		string _oldval;
		double _newval;
		ProtoEngine _engine;
		object _parent;
		ProcUnit _pu;
		bool _recompile;

		public ChangeLocalParameterCommand(BasicProject project, ProcUnit pu,
			Parameter parentparam, double value, object parent, ProtoEngine engine)
			: base(project)
		{
			this._parentparam = parentparam;
			this._pu = pu;
			// A null old value records that the unit had no override for this parameter, and Undo
			// uses that to remove it again.
			this._oldval = pu.CustomParameters.ContainsKey(this._parentparam) ? pu.CustomParameters[this._parentparam].Value : null;
			this._newval = value;
			this._parent = parent;
			this._engine = engine;
			// Captured before Execute adds anything, so it is true when this will be the unit's
			// first override.
			_recompile = _pu.CustomParameters.Count == 0;
		}
		protected void UpdateEngine()
		{
			SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Set parameter value. Known name: '" + this._param.SumoName + "'");
			if (this._engine.IsModelLoaded)
			{
				string value = this._param.GetCoreCommand(false);
				if (!String.IsNullOrEmpty(value))
				{
					this._engine.SendCommand(value);
					SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Command sent");
				}
				else
				{
					SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "No change since last send");
					return;
				}
			}
			else SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Model is not yet loaded");
		}
		public override void Execute()
		{
			if (!_pu.CustomParameters.ContainsKey(_parentparam))
			{
				// first time this param is locally used
                // add local parameter entry
				_pu.CustomParameters[_parentparam] = _parentparam.Clone();
				// The name combines the unit's full name, the global model name and the symbol.
				// Unit "U", model "M" and symbol "k" give "Sumo__Plant__U__param__M__k" before
				// ASCII translation.
				_pu.CustomParameters[_parentparam].SumoName = HumanToAsciiConversion.Translate(String.Format("Sumo__Plant__{0}__param__{1}__{2}", _pu.GetFullName(), _project.Plant.GlobalModel.Name, _parentparam.Symbol), "_");
			}
			_param = _pu.CustomParameters[_parentparam];

			if (_newval == SumoConverter.ToDouble(_param.DefaultValue))
			{
				_param.Value = _param.DefaultValue;
			}
			else
			{
				_param.Value = SumoConverter.ToString(_newval);
			}
			if (!_recompile) // adding first parameter requires recomplie
			{
				UpdateEngine();
			}
		}
		public override void Redo()
		{
			Execute();
			if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
			{
				this._param.View.Value = _newval;
				(_parent as SumoFinalTableView).RefreshData();
			}
		}
		public override void Undo()
		{
			// With no old override, the parent's current value is written back before the override
			// is removed below.
			_param.Value = _oldval ?? _parentparam.Value;
			if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
			{
				this._param.View.Value = (_oldval == null) ? (SumoConverter.ToDouble(_param.DefaultValue)) : (SumoConverter.ToDouble(_oldval));
				(_parent as SumoFinalTableView).RefreshData();
				(_parent as SumoFinalTableView).Refresh();
			}
			// For the unit's first override, the plant is flagged as modified instead of being
			// sent a single command.
			if (_recompile)
			{
				_project.OnPlantModified();
			}
			else
			{
				UpdateEngine();
			}
			if (_oldval == null)
			{
                _pu.CustomParameters.Remove(_parentparam);
			}
		}
		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _parentparam.Name);
		}

        /// <summary>
        /// A first-override command also counts as plant-modifying for the undo manager.
        /// </summary>
        public override bool InContext(object context)
        {
            if (_recompile && context == Constants.UndoManager.PlantModifyingCommand)
            {
                return true;
            }
			return base.InContext(context);
        }
    }
}
