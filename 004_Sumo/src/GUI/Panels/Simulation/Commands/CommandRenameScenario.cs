/*
 * Renames a scenario tab and keeps the old and new text so Undo and Redo can switch between them.
 */
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.Simulation.Commands
{
    internal class CommandRenameScenario : ProjectModifyingCommand
    {
        private DyPanelTC _scenarios;
        private DyVerticalLayout _tab;
        private string _newname;
        private string _oldname;
        public CommandRenameScenario(BasicProject project, DyPanelTC scenarios, DyVerticalLayout tab, string name)
            : base(project)
        {
            _scenarios = scenarios;
            _tab = tab;
            // The old name is read here, not in Execute, so the command has to be built before the
            // tab text changes.
            _oldname = _tab.Text;
            _newname = name;
        }
        public override void Execute()
        {
            _tab.Text = _newname;
        }
        public override void Undo()
        {
            _tab.Text = _oldname;
        }
        public override void Redo()
        {
            // Redo repeats Execute exactly, and neither checks the name against other tabs.
            _tab.Text = _newname;
        }
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_SIMULATE_SCENARIOS_RENAME_COMMAND");
        }
    }
}
