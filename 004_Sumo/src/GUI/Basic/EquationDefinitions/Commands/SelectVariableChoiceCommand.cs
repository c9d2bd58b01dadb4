/*
 * Undoable command that changes a variable choice entry on a general equation tab: the primary
 * index, the secondary index of the chosen entry, the custom text and the last action string. The
 * constructor snapshots the entry's current state for Undo, so it has to be built before the
 * choice changes. Execute writes only the model and the text box, while Redo and Undo also set the
 * combo boxes.
 */
using System;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
  class SelectVariableChoiceCommand : PlantModifyingCommand
  {
    GeneralEquation.GUIChoiceEntry _guip;
    int _index1;
    int _index2;
    string _custom;
    string _oldcustom;
    int _oldindex1;
    int _oldindex2;
    string _actionString;
    string _oldActionString;
    GeneralEquation _tab;

    public SelectVariableChoiceCommand(BasicProject project, GeneralEquation tab, GeneralEquation.GUIChoiceEntry guip, int index1, int index2, string custom, string actionString)
      : base(project)
    {
      _tab = tab;
      _guip = guip;
      _custom = custom;
      _oldcustom = guip.Choices.CustomChoice;
      _index1 = index1;
      _index2 = index2;
      _actionString = actionString;
      _oldActionString = guip.Choices.LastAction;
      _oldindex1 = guip.Choices.SelectedIndex;
      // The old secondary index is read only when the old primary index lies inside the choices
      // list; a negative or out-of-range index, such as -1, stores 0.
      _oldindex2 = (_oldindex1 >= 0 && _oldindex1 < guip.Choices.Choices.Count) ? guip.Choices.Choices[guip.Choices.SelectedIndex].SecondaryIndex : 0;
    }

    public override void Execute()
    {
      _guip.Choices.SelectedIndex = _index1;
      // The secondary index lives on the entry picked by the primary index, so it is not written
      // when that index is outside the list.
      if (_index1 >= 0 && _index1 < _guip.Choices.Choices.Count)
        _guip.Choices.Choices[_index1].SecondaryIndex = _index2;
      // The chained assignment keeps the text box and the model's custom choice equal.
      _guip.TextBox.Text = _guip.Choices.CustomChoice = _custom;
      // The action string is applied only after the indices and custom text are in place.
      _guip.Choices.Action(_actionString);
    }

    public override void Redo()
    {
      Execute();
      // Redo also syncs the combo boxes, because Execute alone touches only the model and the text
      // box.
      _guip.ComboBox.SelectedIndex = _index1;
      if (_index2 <= _guip.ComboBox2.Items.Count)
        _guip.ComboBox2.SelectedIndex = _guip.ComboBox2.SelectedIndex = _index2;
    }

    public override void Undo()
    {
      _guip.ComboBox.SelectedIndex = _guip.Choices.SelectedIndex = _oldindex1;
      // The range check uses the old index, so the old secondary value is written back onto the
      // previously chosen entry.
      if (_oldindex1 >= 0 && _oldindex1 < _guip.Choices.Choices.Count)
        _guip.ComboBox2.SelectedIndex = _guip.Choices.Choices[_oldindex1].SecondaryIndex = _oldindex2;
      _guip.TextBox.Text = _guip.Choices.CustomChoice = _oldcustom;
      _guip.Choices.Action(_oldActionString);
    }

    public override bool InContext(object context)
    {
      if (context == Constants.UndoManager.ControlModifyingCommand) return true;
      // Only the tab and the control-modifying context are matched here, not the individual choice
      // entry.
      if (context == _tab) return true;
      return base.InContext(context);
    }

    public override string Message()
    {
      return Support.Conversion.LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_VARIABLECHOICE");
    }
  }
}
