/*
 * Renames an output tab as an undoable command. The old text is captured at construction, Execute
 * and Redo set the new text, and Undo restores the old one, each followed by a refresh of the tab
 * control.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects.V1;
using Sumo.GUI.Charts;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
	internal class CommandRenameOutputTab : AbstractCommandTab
	{
		private string _newname;
		private string _oldname;
		
		public CommandRenameOutputTab(BasicProject project, OutputTab tab, GUI.Basic.Panels.DyPanelTC parent, string newname) : base(project, tab, parent)
		{
			_newname = newname;
			_oldname = tab.Text;
		}
		
		public override void Execute()
		{
			tab.Text = _newname;
			parent.Refresh();
		}
		
		public override void Undo()
		{
			tab.Text = _oldname;
			parent.Refresh();
		}
		
		public override void Redo()
		{
			tab.Text = _newname;
			parent.Refresh();
		}
		
		public override string Message()
		{
			// Reads tab.Text at call time, so the message shows whichever name is currently set.
			return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_RENAME_TAB", new string[] { tab.Text });
		}
	}
}
