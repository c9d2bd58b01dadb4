/*
 * Group command that, as each command is added, merges the connectors, pipes and units it reports
 * as affected into sets, so the group exposes their union.
 */
using System.Collections.Generic;
using Sumo.Support.Undomanager;
using Sumo.SumoExport;

namespace Sumo.Logic.Plants.Commands
{
    class NameManipulatingGroupCommand : GroupCommand, INameManipulatingCommand
    {
        public IEnumerable<Connector> AffectedConnectors { get { return _affectedconnectors; } }
        public IEnumerable<Pipe> AffectedPipes { get { return _affectedpipes; } }
        public IEnumerable<ProcUnit> AffectedUnits { get { return _affectedunits; } }

        private HashSet<Connector> _affectedconnectors = new HashSet<Connector>();
        private HashSet<Pipe> _affectedpipes = new HashSet<Pipe>();
        private HashSet<ProcUnit> _affectedunits = new HashSet<ProcUnit>();

        /// <summary>
        /// Commands not implementing INameManipulatingCommand are still passed to the base group
        /// but contribute nothing to the sets. Because HashSets are used, two commands that both
        /// touch connector C leave C listed once.
        /// </summary>
        public override void AddCommand(ICommand command)
        {
            if (command is INameManipulatingCommand)
            {
                INameManipulatingCommand cmd = command as INameManipulatingCommand;

                foreach (Connector c in cmd.AffectedConnectors)
                {
                    _affectedconnectors.Add(c);
                }

                foreach (Pipe p in cmd.AffectedPipes)
                {
                    _affectedpipes.Add(p);
                }

                foreach (ProcUnit u in cmd.AffectedUnits)
                {
                    _affectedunits.Add(u);
                }
            }
            base.AddCommand(command);
        }
    }
}
