/*
 * Undoable command that removes every mark made from one prototype on an equation tab. Execute
 * records the unit or port each mark was attached to, detaches the marks and empties the list.
 * Undo clones the prototype again onto each recorded target, so the restored marks are new objects
 * rather than the detached ones. Redo reruns Execute on whatever marks are present at that time.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    ///<summary>Remove all marks</summary>
    internal class ClearMarksCommand : PlantModifyingCommand
    {
        private GeneralEquation _tab;
        private IEqMark _prototype;
        /// <summary>
        /// Targets of the marks removed by the last Execute, in list order; Undo recreates marks
        /// from these.
        /// </summary>
        private List<EqUnitOrPort> _elements = new List<EqUnitOrPort>();

        public ClearMarksCommand(BasicProject project, IEqMark prototype, GeneralEquation tab)
            : base(project)
        {
            _tab = tab;
            _prototype = prototype;
        }

        public override void Execute()
        {
            // Cleared first so that a Redo after an Undo records only the current targets and does
            // not add them twice.
            _elements.Clear();
            foreach (IEqMark m in _tab.Marks[_prototype])
            {
                _elements.Add(m.AttachedTo);
                // Marks are detached inside the loop, but the list is emptied only after it, so
                // the enumerated collection is not changed mid-loop.
                m.Detach();
            }
            _tab.Marks[_prototype].Clear();
            _tab.Page.SetupParameters();
        }

        public override void Redo()
        {
            Execute();
        }

        public override void Undo()
        {
            foreach (EqUnitOrPort m in _elements)
            {
                // The clones are appended to whatever the list already holds; AddMarkCommand.Undo
                // later finds these by their target.
                _tab.Marks[_prototype].Add(_prototype.CloneToAttached(m));
            }
            _tab.Page.SetupParameters();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARKSCLEARED", _prototype.Name);
        }

        public override bool InContext(object context)
        {
            if (context == Constants.UndoManager.ControlModifyingCommand)
            {
                return true;
            }
            // Unlike AddMarkCommand, individual marks and targets are not matched, only the tab
            // and the prototype.
            if (context == _tab || context == _prototype)
            {
                return true;
            }
            return base.InContext(context);
        }
    }
}
