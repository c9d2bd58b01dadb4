/*
 * Holds one ProcUnit, which is read-only after construction.
 */
using Sumo.Logic.Plants;

namespace Sumo.Support.EventArguments
{
    class ProcUnitArgs
    {
        public ProcUnitArgs(ProcUnit unit)
        {
            Unit = unit;
        }

        public ProcUnit Unit { get; private set; }
    }
}
