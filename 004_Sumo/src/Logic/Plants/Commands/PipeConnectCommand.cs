/*
 * Undoable command that inserts an already built pipe into the plant: it registers the pipe with
 * its input and output connectors and adds it to the working table's Pipes under its Identifier.
 * Undo removes the table entry and calls Dispose on the pipe, while Redo repeats Execute's three
 * steps.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;

namespace Sumo.Logic.Plants.Commands
{
    class PipeConnectCommand : PlantModifyingCommand, INameManipulatingCommand
    {
        private Pipe _pipe;
        private WorkingTable _table;

        public IEnumerable<Connector> AffectedConnectors {
            get { return _affectedconnectors; }
        }

        public IEnumerable<Pipe> AffectedPipes {
            get { return _affectedpipes; }
        }

        public IEnumerable<ProcUnit> AffectedUnits {
            get { return _affectedunits; }
        }

        private List<Connector> _affectedconnectors = new List<Connector>();
        private List<Pipe> _affectedpipes = new List<Pipe>();
        private List<ProcUnit> _affectedunits = new List<ProcUnit>();

        /// <summary>
        /// Only the two end connectors are reported as affected; the pipe itself is not added to
        /// the affected pipes.
        /// </summary>
        public PipeConnectCommand(BasicProject project, WorkingTable table, Pipe pipe)
            : base(project)
        {
            _pipe = pipe;
            _table = table;

            _affectedconnectors.Add(pipe.Input);
            _affectedconnectors.Add(pipe.Output);
        }

        public override void Execute()
        {
            _pipe.Input.Pipes.Add(_pipe);
            _pipe.Output.Pipes.Add(_pipe);

            _table.Pipes.Add(_pipe.Identifier, _pipe);
        }

        public override void Undo()
        {
            _table.Pipes.Remove(_pipe.Identifier);
            _pipe.Dispose();
        }

        public override void Redo()
        {
            _pipe.Input.Pipes.Add(_pipe);
            _pipe.Output.Pipes.Add(_pipe);

            _table.Pipes.Add(_pipe.Identifier, _pipe);
        }

        public override string Message()
        {
            // The undo text names the owners of the input and output connectors, so both ends must
            // have an Owner.
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PIPECONNECT", _pipe.Input.Owner.Name, _pipe.Output.Owner.Name);
        }
    }
}
