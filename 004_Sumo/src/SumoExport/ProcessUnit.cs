/*
 * Handle to one process unit, used by plugins to inspect its ports and read or change its names.
 * It stores only the unit id and the working table, so every call looks the unit up again. IsAlive
 * tells whether the id still exists; the other members index Units directly and need the unit to
 * be there.
 */
using System;
using System.Collections.Generic;
using Sumo.Logic.Plants;

namespace Sumo.SumoExport
{
    public class ProcessUnit
    {
        WorkingTable _table;
        SumoAPI _api;

        public int Id { get; private set; }
        private SumoMenu _contextmenu;
        public SumoMenu ContextMenu {
            get
            {
                if (_contextmenu == null)
                {
                    // UpdateUnitContextMenu is called only when the wrapper is first built, and
                    // the item collection of the menu it returns is reused afterwards.
                    _contextmenu = new SumoMenu(_api, _api.Environment.DrawingBoard.UpdateUnitContextMenu().Items);
                }

                //we need to set the selected unit properly, so the underlying menuitems point to the correct unit when
                //e.g. disconnect menu is filled and a unit might be connected to one of multiple ports
                _api.Environment.DrawingBoard.PlantView.Selected = _table.Units[this.Id]; 

                return _contextmenu;
            }
        }

        internal ProcessUnit(SumoAPI api, WorkingTable table, int id)
        {
            this.Id = id;
            this._table = table;
            this._api = api;
        }

        /// <summary>
        /// Ids are keys of the working table's unit dictionary, so this turns false once the unit
        /// is removed from that dictionary.
        /// </summary>
        public bool IsAlive()
        {
            return _table.Units.ContainsKey(this.Id);
        }

        /// <summary>
        /// Returns one PortInfo per connector, in connector order. Only the first pipe of a
        /// connector is reported. An unconnected port gets other unit 0, an empty other port and
        /// pipe id 0.
        /// </summary>
        public IEnumerable<PortInfo> GetPorts()
        {
            var rv = new List<PortInfo>();
            foreach (var port in _table.Units[Id].Connectors)
            {
                if (port.Pipes.Count > 0)
                {
                    var otherport = port.Pipes[0].OtherConnector(port);
                    rv.Add(new PortInfo(_api, this.Id, port.OriginalName, port.CType == ConIO.Outp, port.AType, otherport.Owner.Identifier, otherport.OriginalName, port.Pipes[0].Identifier));
                }
                else
                    rv.Add(new PortInfo(_api, this.Id, port.OriginalName, port.CType == ConIO.Outp, port.AType));
            }
            return rv;
        }

        public bool SetGUIName(string name)
        {
            // The label changes only when AllowedLabel reports Valid for this id. Any other result
            // leaves it unchanged and returns false.
            if (_table.AllowedLabel(name, this.Id) == Sumo.Logic.Plants.AllowedNameResult.Valid)
            {
                _table.Units[this.Id].Label = name;
                return true;
            }
            return false;
        }

        public string GetGUIName()
        {
            return _table.Units[this.Id].Label;
        }

        public bool SetSumoName(string name)
        {
            // AllowedName takes the unit object rather than the id. The name changes only on a
            // Valid result.
            if (_table.AllowedName(name, _table.Units[this.Id]) == Sumo.Logic.Plants.AllowedNameResult.Valid)
            {
                _table.Units[this.Id].Name = name;
                return true;
            }
            return false;
        }

        public string GetSumoName()
        {
            return _table.Units[this.Id].Name;
        }

        public string GetUnitComponentName()
        {
            return _table.Units[this.Id].Shared.CompName;
        }
    }
}
