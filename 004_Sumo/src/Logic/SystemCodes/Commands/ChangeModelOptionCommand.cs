/*
 * Applies a choice from a model option table as an undoable plant command, keeping the previously
 * selected parameter so Undo can restore it. Execute and Redo select the new parameter and Undo
 * the old one. Each selection recolors the labels, updates the status label's translation key,
 * applies the parameter's Value to the plant as semicolon-separated directives, and notifies the
 * table's owner. The constructor decides once whether the change needs a model rebuild, and that
 * decision governs InContext.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support;
using Sumo.Support.Initialization;
using ProcessCodeReader;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Projects;

namespace Sumo.Logic.SystemCodes.Commands
{
	class ChangeModelOptionCommand : PlantModifyingCommand
	{
		private ModelOptionParameter _old;
		private ModelOptionParameter _new;
		private ModelOptionTable _mot;
		private bool _rebuild = true;

		public ChangeModelOptionCommand(BasicProject project, ModelOptionTable mot, ModelOptionParameter select)
			: base(project)
		{
			_mot = mot;
			_old = mot.Selected;
			_new = select;

			// A rebuild is skipped only when old and new both exist and share a non-empty build
			// group. For example, "A" and "A" gives false, while a null or empty group on either
			// side keeps true.
			if ((_new != null) && (_old != null) && (!string.IsNullOrEmpty(_new.Rule_Buildgroup)) && (_new.Rule_Buildgroup == _old.Rule_Buildgroup))
				_rebuild = false;
		}

		protected void ParseCommand(ModelOptionParameter mop, string command)
		{
			if (string.IsNullOrWhiteSpace(command))
				return;
			command = command.Trim();
			string[] commands = command.Split(';');
			for (int i = 0; i < commands.Length; i++)
			{
				string cmd = commands[i].Trim();
				// Directives are matched case-insensitively, and unknown ones are ignored. For
				// "attribute X true", the words are taken by position after splitting on single
				// spaces: X names the global attribute and the third word gives its boolean value.
				if (cmd.ToLowerInvariant().StartsWith("attribute "))
				{
					string[] ass = cmd.Split(' ');
					_project.Plant.GlobalAttributes[ass[1]] = new Plants.Attribute<bool>(ass[1], ass[1], ass[2].ToBool());
				}
				if (cmd.ToLowerInvariant().StartsWith("smtgasphase "))
				{
					// 12 is the length of "smtgasphase ", so the remainder of the directive,
					// lowercased, becomes the gas phase.
					_project.Plant.GasPhase = cmd.Substring(12).ToLowerInvariant();
				}
			}
		}

		protected void Select(ModelOptionParameter mop)
		{
			// Marshals the call to the UI thread that owns the first row's label, which requires
			// Rows to be non-empty.
			if (_mot.Rows[0].Label.InvokeRequired)
			{
				_mot.Rows[0].Label.Invoke(new MethodInvoker(() => Select(mop)));
				return;
			}

			if (_mot.Selected != null)
			{
				// The outgoing selection goes back to the normal or inactive color, depending on
				// its Enabled flag.
				_mot.Selected.Label.ForeColor = (_mot.Selected.Enabled) ? SumoSettings.ModelOptionColors.Col_Normal : SumoSettings.ModelOptionColors.Col_Inactive;
			}
			_mot.Selected = mop;
			if (_mot.Selected != null)
				_mot.Selected.Label.ForeColor = SumoSettings.ModelOptionColors.Col_Selected;
			if (_mot.StatusLabel != null)
				LanguageSupport.Instance().AddControl(_mot.StatusLabel, LanguageSupport.ToolStripStatusLabelText, mop == null ? "" : "@TR_MODELOPTION_SHORT_" + _mot.TranslatedName + "_" + mop.Symbol.ToUpperInvariant());
			if (mop != null)
				ParseCommand(mop, mop.Value);
			// The owner is notified even when the selection is cleared to null.
			_mot.Owner.SelectionChanged();
		}

		public override void Execute()
		{
			this.Select(this._new);
		}

		public override void Redo()
		{
			this.Select(this._new);
		}

		public override void Undo()
		{
			this.Select(this._old);
		}

		public override bool InContext(object context)
		{
			if (_rebuild)
			{
				// A change that needs a rebuild also matches the model-modifying context, and
				// otherwise defers to the base rule.
				return (Sumo.Support.DataManipulation.Constants.UndoManager.ModelModifyingCommand == context) ? true : base.InContext(context);
			}
			else
			{
				// A change without a rebuild matches a null context, the plant-modifying context,
				// or this command's own Context.
				return (context == null) || (context == Sumo.Support.DataManipulation.Constants.UndoManager.PlantModifyingCommand) || (context == this.Context) ? true : false;
			}
		}

		public override string Message()
		{
			// Uses the new selection's label text, or the literal "null" when nothing is selected.
			return LanguageSupport.Instance().Translate("@TR_UNDO_MODELOPTION", _new == null ? "null" : _new.Label.Text);
		}
	}
}
