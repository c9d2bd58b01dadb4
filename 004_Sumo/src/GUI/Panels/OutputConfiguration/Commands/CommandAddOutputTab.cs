/*
 * Adds an output tab to the tab control and the project's output list as an undoable command. Undo
 * removes it from both and reselects the tab that was active when the command was built.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
	internal class CommandAddOutputTab : AbstractCommandTab
	{		
		public CommandAddOutputTab(BasicProject project, OutputTab tab, DyPanelTC parent) : base(project, tab, parent)
		{						
		}
				
		public override void Execute()
		{
			parent.TabPages.Add(tab);
			parent.SelectTab(parent.TabPages.Count - 1, true);
			
			// Skips the add when the tab is already listed, so a repeated Execute through Redo
			// never lists it twice.
			if(!_project.Results.Outputs.Contains(tab))
			{
				_project.Results.Outputs.Add(tab);
			}
		}
		
		public override void Undo()
		{
			parent.TabPages.Remove(tab);
			parent.SelectTab(fallbackTab, true);

			
			if(_project.Results.Outputs.Contains(tab))
			{
				_project.Results.Outputs.Remove(tab);
			}
		}
		
		public override void Redo()
		{
			Execute();
		}
		
		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_ADD_TAB", new string[] { tab.Text });
		}
	}
}
