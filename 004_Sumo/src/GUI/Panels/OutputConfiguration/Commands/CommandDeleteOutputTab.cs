/*
 * Removes an output tab from its tab control and the project's outputs. It then passes the control
 * to OutputSetup.SetCharts when the control is Simulate's chart tabs, and to Simulate.SetCharts
 * otherwise. Undo appends the tab at the end rather than at its old position, selects it, and
 * repeats the same SetCharts choice.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
	internal class CommandDeleteOutputTab : AbstractCommandTab
	{		
		public CommandDeleteOutputTab(BasicProject project, OutputTab tab, DyPanelTC parent) : base(project, tab, parent)
		{
					
		}
				
		public override void Execute()
		{
			parent.TabPages.Remove(tab);
			_project.Results.Outputs.Remove(tab);
			
			if(parent == _project.Environment.Simulate.GetChartTabs())
			{
				_project.Environment.OutputSetup.SetCharts(parent);		
			}
			else
			{
				_project.Environment.Simulate.SetCharts(parent);
			}
			
			// Selects the last remaining tab; with no tabs left the index is -1.
			parent.SelectTab(parent.TabPages.Count - 1, true);
			parent.Refresh();
		}
		
		public override void Undo()
		{
			parent.TabPages.Add(tab);
			parent.SelectTab(parent.TabPages.Count - 1, true);
			_project.Results.Outputs.Add(tab);
			
			if(parent == _project.Environment.Simulate.GetChartTabs())
			{
				_project.Environment.OutputSetup.SetCharts(parent);
			}
			else
			{
				_project.Environment.Simulate.SetCharts(parent);
				
			}
		}
		
		public override void Redo()
		{
			Execute();
		}
		
		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_DELETE_TAB", new string[] { tab.Text });
		}
	}
}
