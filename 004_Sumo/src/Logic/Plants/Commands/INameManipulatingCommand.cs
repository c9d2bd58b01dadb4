using System.Collections.Generic;

namespace Sumo.Logic.Plants.Commands
{
    /// <summary>
    /// This interface is used for the name-manipulating commands knowing how much, in particularly, pipes,
    /// connectors and plants they change
    /// </summary>
    internal interface INameManipulatingCommand
    {
        /// <summary>
        /// Lists the pipes, connectors and units whose names this command changes, so references
        /// can be updated.
        /// </summary>
        IEnumerable<Pipe> AffectedPipes { get; }
        IEnumerable<Connector> AffectedConnectors { get; }
        IEnumerable<ProcUnit> AffectedUnits { get; }
    }
}
