/*
 * Undoable removal of a unit's local override of a parameter. Execute drops the override from the
 * unit and sends the parent's value under the unit-specific engine name. Undo reinserts the same
 * override object with its saved value, refreshes a SumoFinalTableView parent and sends that value
 * again.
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
	class RemoveLocalParameterCommand : ProjectModifyingCommand
	{
		Parameter _parentparam;
		Parameter _param;
		string _oldvalue;
		ProtoEngine _engine;
		object _parent;
		ProcUnit _pu;
		bool _recompile;

		public RemoveLocalParameterCommand(BasicProject project, ProcUnit pu,
			Parameter parentparam, object parent, ProtoEngine engine)
			: base(project)
		{
			// The unit must already hold an override for the parent parameter, because the indexer
			// is read without a check. The removed object is kept for Undo.
			this._param = pu.CustomParameters[parentparam];
			this._parentparam = parentparam;
			this._pu = pu;
			this._oldvalue = pu.CustomParameters[parentparam].Value;
			this._parent = parent;
			this._engine = engine;
			_recompile = _pu.CustomParameters.Count == 0;
		}
		protected void UpdateEngine(string value)
		{
			// The engine name is rebuilt the same way ChangeLocalParameterCommand builds it. The
			// given value is written onto the kept override object before its core command is
			// built.
			this._param.SumoName = HumanToAsciiConversion.Translate(String.Format("Sumo__Plant__{0}__param__{1}__{2}", _pu.GetFullName(), _project.Plant.GlobalModel.Name, _parentparam.Symbol), "_");
			this._param.Value = value;
			SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Set parameter value. Known name: '" + this._param.SumoName + "'");
			if (this._engine.IsModelLoaded)
			{
				string value2 = this._param.GetCoreCommand(false);
				if (!String.IsNullOrEmpty(value2))
				{
					this._engine.SendCommand(value2);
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
			_pu.CustomParameters.Remove(_parentparam);
			UpdateEngine(this._parentparam.Value);
		}
		public override void Redo()
		{
            Execute();
			if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
			{
				(_parent as SumoFinalTableView).RefreshData();
			}
		}
		public override void Undo()
		{
			_param.Value = _oldvalue;
            // Reinserting the very object that Execute removed keeps its View and its engine name.
            _pu.CustomParameters[_parentparam] = _param;
			if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
			{
				this._param.View.Value = (_oldvalue == null) ? (SumoConverter.ToDouble(_param.DefaultValue)) : (SumoConverter.ToDouble(_oldvalue));
				(_parent as SumoFinalTableView).RefreshData();
				(_parent as SumoFinalTableView).Refresh();
			}
			UpdateEngine(_oldvalue);
		}
		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _parentparam.Name);
		}
		public override bool InContext(object context)
		{
			// Matches the project's plant as context only when _recompile is set; otherwise the
			// base class decides.
			if (_recompile && context == _project.Plant)
			{
				return true;
			}
			return base.InContext(context);
		}
	}
}
