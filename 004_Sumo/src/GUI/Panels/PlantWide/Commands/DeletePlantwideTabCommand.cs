/*
 * Undoable command that removes one equation tab from the plant-wide page list, marks its chart as
 * deleted and takes that chart off as owner in every unit's control data. The constructor
 * snapshots the page list both with and without the tab. Execute records which control names were
 * removed for each unit id, so that Redo and Undo can replay or reverse exactly those changes.
 */
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.PlantWide.Commands
{
    class DeletePlantwideTabCommand : PlantModifyingCommand
    {
        PlantWideCode _parent;
        GeneralEquation _del;
        List<GeneralEquationTab> _old = new List<GeneralEquationTab>();
        List<GeneralEquationTab> _new = new List<GeneralEquationTab>();
        /// <summary>
        /// Maps unit id to the control names that were owned by the deleted chart. Only Execute
        /// fills it; Redo and Undo read it.
        /// </summary>
        Dictionary<int, List<string>> _controlmod = new Dictionary<int, List<string>>();

        public DeletePlantwideTabCommand(Logic.Projects.V1.BasicProject project, PlantWideCode parent, GeneralEquationTab del)
            : base(project)
        {
            _parent = parent;
            _del = del.Chart;

            // Snapshot taken at construction, so Undo restores the pages as they were when the
            // command was built.
            _old.AddRange(parent.GetPages());

            foreach (GeneralEquationTab t in _old)
            {
                // Reference comparison that keeps every other tab in its existing order.
                if (t != del)
                    _new.Add(t);
            }

        }

        public override void Execute()
        {
            _parent.SetEquationPages(_new);
            _del.Deleted = true;

            // Cleared first so that a repeated Execute keeps no stale entries.
            _controlmod.Clear();

            foreach (var item in _project.Plant.Units)
            {
                List<string> l = item.Value.ControlData.RemoveOwner(_del);
                // Units with nothing removed get no entry, so Redo and Undo skip them.
                if (l.Count > 0)
                    _controlmod[item.Key] = l;
            }

        }

        public override void Redo()
        {
            _parent.SetEquationPages(_new);
            _del.Deleted = true;

            // Removes exactly the recorded names instead of calling RemoveOwner again.
            foreach (int id in _controlmod.Keys)
                foreach (string name in _controlmod[id])
                    _project.Plant.Units[id].ControlData.Remove(name, _del);

        }

        public override void Undo()
        {
            _parent.SetEquationPages(_old);
            _del.Deleted = false;

            foreach (int id in _controlmod.Keys)
                foreach (string name in _controlmod[id])
                    _project.Plant.Units[id].ControlData.Add(name, _del);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_UNDO_DELETETAB");
        }

        public override bool InContext(object context)
        {
            // Also claims the control-modifying context, because deleting the tab changes the
            // units' control data.
            if (context == Sumo.Support.DataManipulation.Constants.UndoManager.ControlModifyingCommand)
                return true;

            return base.InContext(context);
        }

    }
}
