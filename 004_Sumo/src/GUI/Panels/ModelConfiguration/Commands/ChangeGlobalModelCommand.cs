/*
 * Swaps a working table's global model and carries tuned parameter values over to the new model by
 * symbol. Execute and Redo set the new model first, then copy from the palette's copy of the model
 * being left. They copy every non-default global value, and every unit's stored local values for
 * that model, whose symbol the new model also has. Undo only puts the old model back.
 */
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Logging;
using Sumo.Logic.Models;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.TableViews;
using System.Collections.Generic;
using Sumo.Logic.Projects;

namespace Sumo.GUI.Panels.ModelConfiguration.Commands
{
	class ChangeGlobalModelCommand : PlantModifyingCommand
	{
		Model _old;
		Model _new;
		WorkingTable _table;

		public ChangeGlobalModelCommand(BasicProject project, WorkingTable table, Model oldModel, Model newModel)
			: base(project)
		{
			_table = table;
			_old = oldModel;
			_new = newModel;
		}
		private void CopyModelParameters(string from)
		{
			// Only values that differ from their default are copied, and only into parameters of
			// the new model with the same symbol; View is cleared on each parameter that is
			// overwritten.
			foreach (Parameter p in ModelPalette.Instance().GetModel(from).Parameters.ParameterByKey.Values)
			{
				if (p.Value != p.DefaultValue && _table.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(p.Symbol))
				{
					Parameter current = _table.GlobalModel.Parameters.ParameterBySymbol[p.Symbol];
					current.Value = p.Value;
					current.View = null;
				}
			}
			foreach (ProcUnit pu in _table.Units.Values)
			{
                // leave local parameters for the model we are leaving
				if (pu.CustomModelParameters.ContainsKey(from))
				{
					foreach (KeyValuePair<Parameter, Parameter> param in pu.CustomModelParameters[from])
					{
						if (_table.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(param.Key.Symbol))
						{
							Parameter current = _table.GlobalModel.Parameters.ParameterBySymbol[param.Key.Symbol];
							// A unit with no local override yet for the new model's parameter gets
							// a clone first, so the global parameter itself is never overwritten
							// here.
							if (!pu.CustomParameters.ContainsKey(current))
							{
								pu.CustomParameters[current] = current.Clone();
							}
							pu.CustomParameters[current].Value = param.Value.Value;
						}
					}
				}
			}
		}
		public override void Execute()
		{
			_table.GlobalModel = _new;
			CopyModelParameters(_old.Name);
		}
		public override void Redo()
		{
			_table.GlobalModel = _new;
			CopyModelParameters(_old.Name);
		}
		public override void Undo()
		{
			_table.GlobalModel = _old;
		}
		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_GLOBALMODELCHANGE", _new.Name, _old.Name);
		}
		/// <summary>
		/// Reports this command as model-modifying, on top of whatever the base class accepts.
		/// </summary>
		public override bool InContext(object context)
		{
			if (context == Constants.UndoManager.ModelModifyingCommand)
			{
				return true;
			}
			return base.InContext(context);
		}
	}
}
