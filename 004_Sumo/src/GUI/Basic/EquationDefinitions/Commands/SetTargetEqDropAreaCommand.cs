/*
 * Undoable command that points a drop area on a general equation tab at a unit or port, or clears
 * it when the given target is null. The previous target is captured at construction, so Undo can
 * write it back.
 */
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
  class SetTargetEqDropAreaCommand : PlantModifyingCommand
  {
    private readonly GeneralEquation _tab;
    private readonly EqUnitOrPort _target;
    private readonly EqUnitOrPort _oldtarget;
    private readonly EqDropArea _droparea;

    public SetTargetEqDropAreaCommand(BasicProject project, EqUnitOrPort target, EqDropArea droparea, GeneralEquation tab)
      : base(project)
    {
      _tab = tab;
      _target = target;
      _oldtarget = droparea.Target;
      _droparea = droparea;
    }
    public override void Execute()
    {
      _droparea.Target = _target;
    }
    public override void Redo()
    {
      Execute();
    }
    public override void Undo()
    {
      _droparea.Target = _oldtarget;
    }
    public override string Message()
    {
      // A null target is the clear case and uses the cleared message, which names only the drop
      // area.
      return _target != null
        ? Support.Conversion.LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_DROPPED", _droparea.Name, _target.Name)
        : Support.Conversion.LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_CLEARED", _droparea.Name);
    }
    public override bool InContext(object context)
    {
      // The command matches the tab, the new target and the drop area, but not the old target.
      if (context == _tab || context == _target || context == _droparea) return true;
      return base.InContext(context);
    }
  }
}
