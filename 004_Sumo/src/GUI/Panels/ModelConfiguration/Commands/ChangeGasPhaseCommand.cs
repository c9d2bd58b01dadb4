/*
 * Undoable command that switches a working table's gas phase between the value read at
 * construction and a new one; Execute and Redo apply the new value, and Undo restores the old one.
 */
using System;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Logging;
using Sumo.Logic.Models;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.TableViews;
using Sumo.Logic.Projects;
using Sumo.Engine;

namespace Sumo.GUI.Panels.ModelConfiguration.Commands
{
	class ChangeGasPhaseCommand : PlantModifyingCommand
	{
		string _oldvalue;
		string _newvalue;
		WorkingTable _table;

		public ChangeGasPhaseCommand(WorkingTable table, string newvalue)
			: base(table.Project)
		{
			this._oldvalue = table.GasPhase;
			this._newvalue = newvalue;
			this._table = table;
		}
		public override void Execute()
		{
			_table.GasPhase = _newvalue;
		}
		public override void Redo()
		{
			_table.GasPhase = _newvalue;
		}
		public override void Undo()
		{
			_table.GasPhase = _oldvalue;
		}
		public override string Message()
		{
			// The undo label key is built from the new value in upper case, so a new value "abc"
			// looks up "@TR_MODELSETUP_UNDO_GASPHASE_ABC".
			return (LanguageSupport.Instance().Translate("@TR_MODELSETUP_UNDO_GASPHASE_" + _newvalue.ToUpperInvariant()));
		}
	}
}
