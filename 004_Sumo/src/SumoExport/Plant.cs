/*
 * Gives plugins access to the plant drawing. It offers unit lookups by id, by Name or by Label,
 * selection control on the drawing board's plant view, and a wrapper over the cm_space context
 * menu built on first use. Each lookup returns a new ProcessUnit handle that holds only an id and
 * the working table, so the handle reads current data whenever it is used. Null means no unit
 * matched.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sumo.SumoExport
{
    public class Plant
    {
        private SumoAPI _api;

        internal Plant(SumoAPI api)
        {
            this._api = api;
        }


        private SumoMenu _contextmenu;
        public SumoMenu ContextMenu
        {
            get
            {
                if (_contextmenu == null)
                {
                    _contextmenu = new SumoMenu(_api, _api.Environment.DrawingBoard.cm_space.Items);
                }
                return _contextmenu;
            }
        }

        public ProcessUnit GetProcessUnitById(int id)
        {
            if (_api.Environment.WorkingTable.Units.ContainsKey(id))
                return new ProcessUnit(_api, _api.Environment.WorkingTable, id);
            return null;
        }

        /// <summary>
        /// Scans all units linearly and returns the first whose Name equals the argument under ==.
        /// </summary>
        public ProcessUnit GetProcessUnitBySumoName(string name)
        {
            foreach (var unit in _api.Environment.WorkingTable.Units.Values)
            {
                if (unit.Name == name)
                {
                    return new ProcessUnit(_api, _api.Environment.WorkingTable, unit.Identifier);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the same scan as GetProcessUnitBySumoName, but compares against Label instead of
        /// Name.
        /// </summary>
        public ProcessUnit GetProcessUnitByGUIName(string name)
        {
            foreach (var unit in _api.Environment.WorkingTable.Units.Values)
            {
                if (unit.Label == name)
                {
                    return new ProcessUnit(_api, _api.Environment.WorkingTable, unit.Identifier);
                }
            }
            return null;
        }

        public void ClearSelection()
        {
            // Ev_SelectionChanged is raised explicitly after the clear so listeners see the empty
            // selection.
            _api.Environment.DrawingBoard.PlantView.ClearUnitSelection();
            _api.Environment.DrawingBoard.PlantView.Ev_SelectionChanged();
        }

        /// <summary>
        /// Adds the unit to the existing selection rather than replacing it, and makes it the plant
        /// view's Selected unit. Any existing id returns true, even one already selected, in which
        /// case nothing changes and no event fires. False means only that the id is unknown.
        /// </summary>
        public bool SelectUnit(int unitId)
        {
            if (_api.Environment.WorkingTable.Units.ContainsKey(unitId))
            {
                var unit = _api.Environment.WorkingTable.Units[unitId];
                if (!_api.Environment.DrawingBoard.PlantView.SelectedUnits.Contains(unit))
                {
                    _api.Environment.DrawingBoard.PlantView.Selected = unit;
                    _api.Environment.DrawingBoard.PlantView.AddUnitToSelection(unit);
                    _api.Environment.DrawingBoard.PlantView.Ev_SelectionChanged();

                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Copies the selection into a new list, so the result is a snapshot that later selection
        /// changes do not alter.
        /// </summary>
        public IEnumerable<ProcessUnit> GetSelectedUnits()
        {
            var rv = new List<ProcessUnit>();
            foreach (var unit in _api.Environment.DrawingBoard.PlantView.SelectedUnits)
            {
                rv.Add(new ProcessUnit(_api, _api.Environment.WorkingTable, unit.Identifier));
            }
            return rv;
        }
    }
}
