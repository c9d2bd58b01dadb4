/*
 * Undoable replacement of an EqSum's element list. The constructor snapshots both the new and the
 * old lists. Execute and Redo put the new elements in place, and Undo puts the old ones back. The
 * sum's own list object is kept each time; only its contents are cleared and refilled.
 */
using System.Collections.Generic;
using System.Linq;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    ///<summary>Undoable changes to the elements of an EqSum</summary>
    internal class ModifyEqSumCommand : PlantModifyingCommand
    {
        private EqSum _sum;
        private List<IEqElement> _new;
        private List<IEqElement> _old;

        public ModifyEqSumCommand(BasicProject project, EqSum sum, List<IEqElement> lnew, List<IEqElement> lold) : base(project)
        {
            _sum = sum;
            // ToList copies both lists, so later edits to the caller's lists do not change what
            // Undo or Redo restore; the elements themselves are shared, not copied.
            _new = lnew.ToList();
            _old = lold.ToList();
        }

        public override void Execute()
        {
            // Clearing before AddRange is required; without it the elements would be appended to
            // the current ones and appear twice.
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_new);
        }

        public override void Redo()
        {
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_new);
        }

        public override void Undo()
        {
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_old);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("--modify eq sum--");
        }

        public override bool InContext(object context)
        {
            // Only the sum itself matches; unlike the mark commands, the control-modifying context
            // is not claimed.
            if (context == _sum)
            {
                return true;
            }
            return base.InContext(context);
        }
    }
}
