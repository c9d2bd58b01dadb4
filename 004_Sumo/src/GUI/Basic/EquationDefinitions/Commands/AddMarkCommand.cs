/*
 * Undoable command that attaches a copy of a prototype mark to one unit or port and keeps it in
 * the tab's mark list for that prototype. Execute clones the prototype onto the target, adds the
 * clone to the list keyed by the prototype, and then rebuilds the page's parameters. Undo finds
 * the mark now attached to the target, detaches it, removes it and rebuilds the parameters again.
 * Redo repeats Execute, so it makes a fresh clone.
 */
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    ///<summary>Add a target or comparison marks</summary>
    internal class AddMarkCommand : PlantModifyingCommand
    {
        private GeneralEquation _tab;
        private EqUnitOrPort _target;
        /// <summary>
        /// The clone made by the last Execute; Undo replaces it with whichever listed mark it finds
        /// on the target.
        /// </summary>
        private IEqMark _mark;
        private IEqMark _prototype;


        public AddMarkCommand(BasicProject project, EqUnitOrPort target, IEqMark prototype, GeneralEquation tab)
            : base(project)
        {
            _tab = tab;
            _prototype = prototype;
            _target = target;
        }

        public override void Execute()
        {
            // A new clone on every call, so a Redo never reattaches the mark that Undo detached.
            _mark = _prototype.CloneToAttached(_target);

            // The prototype must already have its own list in Marks, as SRTScheme sets up when it
            // creates its chart.
            _tab.Marks[_prototype].Add(_mark);
            // Parameters are rebuilt because they can depend on the marks; for example, SRTScheme
            // exports its parameters only while exactly one mark exists.
            _tab.Page.SetupParameters();
        }

        public override void Redo()
        {
            Execute();
        }

        public override void Undo()
        {
            // The mark on the target may be a clone that a removal's Undo attached in place of
            // _mark, so the one in the list now is looked up.
            foreach (IEqMark m in _tab.Marks[_prototype])
            {
                // Only the first mark on the target is taken; if none matches, _mark keeps the
                // clone from Execute.
                if (m.AttachedTo == _target)
                {
                    _mark = m;
                    break;
                }
            }
            _mark.Detach();
            _tab.Marks[_prototype].Remove(_mark);

            _tab.Page.SetupParameters();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_ELEMENTMARKED", _target.Name,
                _prototype.Name);
        }

        public override bool InContext(object context)
        {
            // Besides the tab, prototype, mark and target it touched, the command also claims the
            // control-modifying context.
            if (context == Constants.UndoManager.ControlModifyingCommand)
            {
                return true;
            }
            if (context == _tab || context == _prototype || context == _mark || context == _target)
            {
                return true;
            }
            return base.InContext(context);
        }
    }
}
