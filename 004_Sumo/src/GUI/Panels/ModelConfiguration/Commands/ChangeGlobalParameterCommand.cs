/*
 * Undoable change of a model-wide parameter value that also pushes the change to the engine.
 * Execute stores the value as a string and calls UpdateEngine. Redo and Undo also refresh a
 * SumoFinalTableView parent when the parameter has a view. UpdateEngine sends the parameter's own
 * core command. Then, for each unit that keeps local overrides but none for this parameter, it
 * sends a per-unit set command carrying the global value.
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
using Sumo.Logic.Projects;
using Sumo.Engine;

namespace Sumo.GUI.Panels.ModelConfiguration.Commands
{
	class ChangeGlobalParameterCommand : ProjectModifyingCommand
	{
		Parameter _param;
		string _oldval;
		double _newval;
		ProtoEngine _engine;
		object _parent;
		Model _model;

		public ChangeGlobalParameterCommand(BasicProject project, Model model,
			Parameter param, double value, object parent, ProtoEngine engine)
			: base(project)
		{
			this._param = param;
			this._oldval = param.Value;
			this._newval = value;
			this._parent = parent;
			this._param = param;
			this._engine = engine;
			this._model = model;
		}
		protected void UpdateEngine()
		{
			SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Set parameter value. Known name: '" + this._param.SumoName + "'");
			// A parameter with no engine name gets one built from the model name and symbol, and
			// then the whole collection is logged. For model "M" and symbol "k", the text "M__k"
			// is passed through the ASCII translation and prefixed with "Sumo__Plant__param__".
			if (String.IsNullOrWhiteSpace(this._param.SumoName))
			{
                // paramname originates from sheets
                // create name so Sumo can change that parameter
                this._param.SumoName = "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(this._model.Name + "__" + this._param.Symbol, "_");

				SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Recovered name:" + this._param.SumoName);

				SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "EMPTY PARAMETER NAME");
				SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Key\tSymbol\tName\tRule\tSumoName\tEnabled");
				foreach (KeyValuePair<string, Parameter> p in this._param.Collection.ParameterByKey)
				{
					SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", p.Key, p.Value.Symbol, p.Value.Name, p.Value.Rule, p.Value.SumoName, p.Value.Disabled ? "-" : "+"));
				}
			}
			if (this._engine.IsModelLoaded)
			{
				string value = this._param.GetCoreCommand(false);
				// An empty core command is logged as no change and returns early, so the per-unit
				// sends below are skipped as well.
				if (!String.IsNullOrEmpty(value))
				{
					this._engine.SendCommand(value);
					SumoLogger.LogDebug(LogCategory.CORE_COMMUNICATION, "Command sent");
                    // ensure proper sending
                    foreach (KeyValuePair<int, ProcUnit> kvp in _project.Plant.Units)
                    {
                        // Units with local overrides, but none for this parameter, get the global
                        // value sent under their per-unit name. For unit name "U", model "M" and
                        // symbol "k", the name before translation is
                        // "Sumo__Plant__U__param__M__k".
                        if (kvp.Value.CustomParameters.Count > 0)
                        {
                            if (!kvp.Value.CustomParameters.ContainsKey(_param))
                            {
                                string paramname = HumanToAsciiConversion.Translate(string.Format("{0}{1}{2}param{2}{3}{2}{4}", "Sumo__Plant__", kvp.Value.CalculatedSumoName, "__", _model.Name, _param.Symbol), "_");
                                this._engine.SendCommand(String.Format("set {0} {1};", paramname, this._param.Value));
                            }
                        }
                    }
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
			// A value equal to the default is stored as the default string itself rather than
			// reformatted. String comparisons with DefaultValue, like the one in
			// ChangeGlobalModelCommand, then still see it as unchanged.
			if (_newval == SumoConverter.ToDouble(_param.DefaultValue))
			{
				_param.Value = _param.DefaultValue;
			}
			else
			{
				_param.Value = SumoConverter.ToString(_newval);
			}
			UpdateEngine();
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
			_param.Value = _oldval;
			if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
			{
				this._param.View.Value = SumoConverter.ToDouble(_oldval);
				(_parent as SumoFinalTableView).RefreshData();
				(_parent as SumoFinalTableView).Refresh();
			}
			UpdateEngine();
		}
		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name);
		}
	}
}
