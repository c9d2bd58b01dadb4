/*
 * Clones an output tab once, when the command is built, and adds that same clone to the tab
 * control and the project's outputs. Undo removes it, and Redo re-adds the same instance rather
 * than making a new copy.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects.V1;
using Sumo.GUI.Charts;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
	internal class CommandCloneOutputTab : AbstractCommandTab
	{
		private OutputTab _clone;
		
		public CommandCloneOutputTab(BasicProject project, OutputTab tab, GUI.Basic.Panels.DyPanelTC parent) : base(project, tab, parent)
		{
			// Cloning here rather than in Execute lets Undo and Redo work on one instance.
			_clone = (OutputTab)tab.Clone();
			
		}
		
		public override void Execute()
		{
			parent.TabPages.Add(_clone);
			parent.SelectTab(parent.TabPages.Count - 1, true);
			_project.Results.Outputs.Add(_clone);
			_clone.Refresh();
		}
		
		public override void Undo()
		{
			parent.TabPages.Remove(_clone);
			parent.SelectTab(fallbackTab, true);
			_project.Results.Outputs.Remove(_clone);
		}
		
		public override void Redo()
		{
			if(_clone != null)
			{
				parent.TabPages.Add(_clone);
				parent.SelectTab(parent.TabPages.Count - 1, true);
				// Unlike Execute, checks first so the clone is not listed twice.
				if(!_project.Results.Outputs.Contains(_clone))
				{
					_project.Results.Outputs.Add(_clone);
				}
			} 
			else
			{
				Execute();
			}
		}
		
		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_CLONE_TAB", new string[] { tab.Text, _clone.Text });
		}
	}
}
