/*
 * Undoable command that detaches and removes the mark on one unit or port from the tab's mark list
 * for a given prototype, then rebuilds the page parameters. Undo puts back a fresh clone of the
 * prototype attached to the same target rather than the removed object, so Execute (and Redo) find
 * the mark again by its target, not by reference.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
  class RemoveMarkCommand : PlantModifyingCommand
  {
    private readonly GeneralEquation _tab;
    private readonly EqUnitOrPort _target;
    private readonly IEqMark _prototype;

    public RemoveMarkCommand(BasicProject project, EqUnitOrPort target, IEqMark prototype, GeneralEquation tab)
      : base(project)
    {
      _tab = tab;
      _prototype = prototype;
      _target = target;
    }

    private IEqMark GetMark()
    {
      // Marks are matched by target within the prototype's list; the first mark attached to the
      // target wins, and null is returned when none is.
      foreach (IEqMark m in _tab.Marks[_prototype])
        if (m.AttachedTo == _target) return m;
      return null;
    }

    public override void Execute()
    {
      // Execute relies on a mark for the target being present in the list at this point.
      IEqMark m = GetMark();
      m.Detach();
      _tab.Marks[_prototype].Remove(m);
      // The page parameters are rebuilt after the list changes so the page shows the removal.
      _tab.Page.SetupParameters();
    }
    public override void Redo()
    {
      Execute();
    }
    public override void Undo()
    {
      _tab.Marks[_prototype].Add(_prototype.CloneToAttached(_target));
      _tab.Page.SetupParameters();
    }
    public override string Message()
    {
      return Support.Conversion.LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARKREMOVED", _target.Name, _prototype.Name);
    }
    public override bool InContext(object context)
    {
      // Besides the control-modifying context, the command matches its tab, prototype and target.
      if (context == Constants.UndoManager.ControlModifyingCommand) return true;
      if (context == _tab || context == _prototype || context == _target) return true;
      return base.InContext(context);
    }
  }
}
