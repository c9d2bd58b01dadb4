/*
 * Describes one connector of a unit, built by ProcessUnit.GetPorts. It records the port name, its
 * direction and phase, and, when the port is piped, the pipe id and the unit and port at the other
 * end. Its context menu is the drawing board's shared cm_conn menu, so reading ContextMenu also
 * points the plant view at this port.
 */
using System;

namespace Sumo.SumoExport
{
    public class PortInfo
    {
        public int UnitId { get; private set; }
        public string PortName { get; private set; }
        public bool Output { get; private set; }
        public int OtherUnitId { get; private set; }
        public string OtherPort { get; private set; }
        public string Phase { get; private set; }
        public int PipeId { get; private set; }

        private SumoMenu _contextmenu;
        private SumoAPI _api;
        public SumoMenu ContextMenu
        {
            get
            {
                if (_contextmenu == null)
                {
                    _contextmenu = new SumoMenu(_api, _api.Environment.DrawingBoard.cm_conn.Items);
                }
                // Every read sets the plant view's selected unit, connector and pipe to this port,
                // even when the menu is already cached, so the menu items act on this port. The
                // unit must still be in the working table.
                _api.Environment.DrawingBoard.PlantView.Selected = _api.Environment.WorkingTable.Units[UnitId];
                _api.Environment.DrawingBoard.PlantView.SelectedConn = _api.Environment.DrawingBoard.PlantView.Selected.GetConnector(PortName);
                // PipeId 0 is the constructor default for an unconnected port and clears the
                // selected pipe.
                _api.Environment.DrawingBoard.PlantView.SelectedPipe = PipeId > 0 ? _api.Environment.WorkingTable.Pipes[PipeId] : null;
                return _contextmenu;
            }
        }

        internal PortInfo(SumoAPI api, int unitId, string portname, bool output, string phase, int otherunit = 0, string otherport = "", int pipeid = 0)
        {
            _api = api;
            UnitId = unitId;
            PortName = portname;
            Output = output;
            Phase = phase;
            OtherUnitId = otherunit;
            OtherPort = otherport;
            PipeId = pipeid;
        }
    }
}
