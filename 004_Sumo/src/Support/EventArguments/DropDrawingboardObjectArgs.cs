/*
 * Carries either a set of ProcUnit objects or a single Connector. Each constructor fills one list
 * and leaves the other empty.
 */
using System.Collections.Generic;
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class DropDrawingboardObjectArgs
    {
        /// <summary>
        /// Runs first in every constructor, so both lists exist before one of them is filled and
        /// the unused one is empty rather than null.
        /// </summary>
        void Init()
        {
            ProcUnits = new List<ProcUnit>();
            Connectors = new List<Connector>();
        }

        public DropDrawingboardObjectArgs(IEnumerable<ProcUnit> units)
        {
            Init();
            ProcUnits.AddRange(units);
        }

        public DropDrawingboardObjectArgs(ProcUnit pu)
        {
            Init();
            ProcUnits.Add(pu);
        }

        public DropDrawingboardObjectArgs(Connector con)
        {
            Init();
            Connectors.Add(con);
        }

        public List<Connector> Connectors { get; private set; }

        public List<ProcUnit> ProcUnits { get; private set; }
    }
}
