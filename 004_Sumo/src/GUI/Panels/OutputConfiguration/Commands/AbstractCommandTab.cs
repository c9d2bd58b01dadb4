/*
 * Base for output-tab commands: keeps the tab, its tab control and the project for the subclasses'
 * Execute, Undo and Redo.
 */
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts;
using Sumo.GUI.Basic.Panels;

namespace Sumo.GUI.Panels.OutputConfiguration.Commands
{
	internal abstract class AbstractCommandTab : ProjectModifyingCommand
	{
		protected OutputTab tab;
		protected GUI.Basic.Panels.DyPanelTC parent;
		protected int fallbackTab;
		
		public AbstractCommandTab(BasicProject project, OutputTab tab, DyPanelTC parent) : base(project)
		{
			this.tab = tab;
			this.parent = parent;
			_project = project;
			// Index selected before the command runs; subclass Undo methods reselect it.
			this.fallbackTab = parent.SelectedIndex;
		}
	}
}
