/*
 * Undoable commands that change a process unit in a plant: setting a boolean attribute, picking an
 * entry in an attribute group, swapping a unit for another prototype, and changing a model option
 * that may cause such a swap. Each command keeps what it needs to put the earlier state back.
 * ChangeProcessUnitCommand moves the unit's identity, pipes, attributes, input data and parameters
 * onto the replacement. Its Undo runs the same transfer in the other direction. ChangePUOption
 * builds a ChangeProcessUnitCommand and executes it directly whenever the model picks a prototype
 * with a different component name.
 */
using Sumo.Logic;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using System;
using System.Collections.Generic;

namespace Sumo.GUI.Panels.PlantConfiguration.Commands
{
    /// <summary>
    /// Sets one boolean PU-level attribute on a unit. Execute and Redo do the same thing, and Undo
    /// writes back the value read when the command was built.
    /// </summary>
    class ChangeAttribute : PlantModifyingCommand
    {
        private ProcUnit _pu;
        private string _att;
        private bool _newval;
        private bool _oldval;

        public ChangeAttribute(ProcUnit pu, string attribute, bool value) : base(pu.Parent.Project)
        {
            _pu = pu;
            _att = attribute;
            _newval = value;
            // The old value is read here, not in Execute, so the command must be built before the
            // attribute changes or Undo will restore the wrong value.
            _oldval = pu.Attributes.PULevelAttributes[attribute].Value;
        }

        public override void Execute()
        {
            _pu.Attributes.PULevelAttributes[_att].Value = _newval;
        }

        public override void Redo()
        {
            _pu.Attributes.PULevelAttributes[_att].Value = _newval;
        }

        public override void Undo()
        {
            _pu.Attributes.PULevelAttributes[_att].Value = _oldval;
        }

        public override string Message()
        {
            // The translated true or false text is passed as the third argument of the undo
            // message.
            string newvaltext = (_newval ? LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_TRUE") : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_FALSE"));
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEATTRIBUTE", _pu.VisibleName, _pu.Attributes.PULevelAttributes[_att].Name, newvaltext);
        }
    }

    /// <summary>
    /// Selects an entry in one attribute group and sets the unit's AutoChosenPU flag in the same
    /// step, so Undo restores both together.
    /// </summary>
    class ChangeAttributeGroupSelection : PlantModifyingCommand
    {
        private ProcUnit _pu;
        private string _att;
        private AttributeGroupEntry _newval;
        private AttributeGroupEntry _oldval;
        private bool _oldauto;
        private bool _newauto;

        public ChangeAttributeGroupSelection(ProcUnit pu, string attribute, string value, bool autoselect) : base(pu.Parent.Project)
        {
            _pu = pu;
            _att = attribute;
            // The entry is looked up by its symbol string when the command is built, and the
            // current selection is saved at the same moment.
            _newval = pu.Attributes.AttributeGroups[attribute].Values[value];
            _oldval = pu.Attributes.AttributeGroups[attribute].Selected;
            _oldauto = pu.AutoChosenPU;
            _newauto = autoselect;
        }

        public override void Execute()
        {
            _pu.Attributes.AttributeGroups[_att].Selected = _newval;
            _pu.AutoChosenPU = _newauto;
        }

        public override void Redo()
        {
            _pu.Attributes.AttributeGroups[_att].Selected = _newval;
            _pu.AutoChosenPU = _newauto;
        }

        public override void Undo()
        {
            _pu.Attributes.AttributeGroups[_att].Selected = _oldval;
            _pu.AutoChosenPU = _oldauto;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEATTRIBUTEGROUPENTRY", _pu.VisibleName, _pu.Attributes.AttributeGroups[_att].Name, _newval.Name);
        }
    }

    /// <summary>
    /// Replaces a unit in its working table with an instance of another prototype. Connectors are
    /// matched by OriginalName, and attributes and parameters are matched by key or symbol.
    /// </summary>
    class ChangeProcessUnitCommand : PlantModifyingCommand
    {
        ProcUnit _oldprocunit;
        ProcUnit _newprocunit;
        WorkingTable _table;
        bool _oldchosen;
        bool _newchosen;
        /// <summary>
        /// Set when the new unit has no connector with the OriginalName of one of the old unit's
        /// connectors. Execute then returns before the table and pipes are touched.
        /// </summary>
        public bool WasIncompatible { get; private set; }

        public ProcUnit OldProcUnit
        {
            get { return _oldprocunit; }
        }

        public ChangeProcessUnitCommand(BasicProject project, ProcUnit procunit, ProcUnit newprototype, bool autochosen, Dictionary<string, Attribute<string>> expandedHandling)
            : base(project)
        {

            WasIncompatible = false;
            _oldprocunit = procunit;
            _oldchosen = _oldprocunit.AutoChosenPU;
            _newchosen = autochosen;
            // If a unit for this prototype was made before, it is reused, so switching back to a
            // prototype returns the same object.
            if (_oldprocunit.SameUnit.ContainsKey(newprototype))
            {
                _newprocunit = _oldprocunit.SameUnit[newprototype];
            }
            else
            {
                // The prototype is loaded before cloning. The clone is then registered in the old
                // unit's SameUnit map under the prototype and takes over its custom model
                // parameters.
                UnitPalette.Instance().EnsureLoad(newprototype);
                _newprocunit = newprototype.Clone(_oldprocunit.Parent);
                _newprocunit.SameUnit = _oldprocunit.SameUnit;
                _newprocunit.SameUnit[newprototype] = _newprocunit;
                _newprocunit.CustomModelParameters = _oldprocunit.CustomModelParameters;
            }
            // The table is saved here because Execute assigns it to the incoming unit's Parent.
            _table = _oldprocunit.Parent;
        }


        /// <summary>
        /// Copies a comment only if it differs from its default and a value only if it differs from
        /// its default, so the destination keeps its own defaults otherwise.
        /// </summary>
        protected void CopyParameter(Parameter source, Parameter dest)
        {
            if (source.Comment != source.DefaultComment)
                dest.Comment = source.Comment;

            if (source.DefaultValue != source.Value)
            {
                dest.Value = source.Value;

                if (dest.Rule_Array.Count > 0)
                {
                    //reset array values to fit new length
                    dest.CreateArrayValues(false);

                    // Copies up to the shorter of the two lengths; for example, with source length
                    // 5 and destination length 3, only indices 0 to 2 are copied.
                    if (source.Rule_Array.Count > 0)
                        for (int ii = 0; ii < source.ArrayLength && ii < dest.ArrayLength; ii++)
                            dest.ArrayValues[ii] = source.ArrayValues[ii];

                    dest.CreateArrayValues(false); //re-create
                }
            }
        }

        public override void Execute()
        {
            Execute(this._newchosen);
        }

        /// <summary>
        /// Undo calls this overload with the old flag after swapping the unit fields, so the same
        /// steps also move everything back.
        /// </summary>
        protected void Execute(bool autochosen)
        {
            this._newprocunit.AutoChosenPU = autochosen;
            // Reference equality happens when SameUnit already mapped the prototype to this very
            // unit, so only the auto-chosen flag changes.
            if ((object)_newprocunit == (object)_oldprocunit)
                return;

            _newprocunit.Identifier = _oldprocunit.Identifier;
            _newprocunit.Name = _oldprocunit.Name;
            _newprocunit.Label = _oldprocunit.Label;
            _newprocunit.Location = _oldprocunit.Location;

            _newprocunit.Rotates = _oldprocunit.Rotates;
            _newprocunit.VerticalMirror = _oldprocunit.VerticalMirror;
            _newprocunit.HorizontalMirror = _oldprocunit.HorizontalMirror;

            _newprocunit.ModelBased = _oldprocunit.ModelBased;

            _newprocunit.ShowName = this._oldprocunit.ShowName;
            _newprocunit.Parent = _table;
            _newprocunit.ControlData = this._oldprocunit.ControlData;

            // All connectors are checked before any pipe is moved, so an incompatible model leaves
            // the pipes on the old unit. The identity, location and attributes above are already
            // copied by then, and the old unit still sits in the table.
            foreach (Connector connector in this._oldprocunit.Connectors)
            {
                Connector list = this._newprocunit.GetConnector(connector.OriginalName);
                if (list == null)
                {
                    this.WasIncompatible = true;
                    return;
                }
            }

            // The identifier was copied above, so the new unit takes the old unit's slot in the
            // table.
            _table.Units[_newprocunit.Identifier] = _newprocunit;

            foreach (Connector connector1 in this._oldprocunit.Connectors)
            {

                Connector connector2 = this._newprocunit.GetConnector(connector1.OriginalName);

                // Each pipe is re-pointed at whichever end referenced the old connector. The old
                // connector's list is then cleared so no pipe stays linked from both units.
                foreach (Pipe pipe in connector1.Pipes)
                {
                    connector2.Pipes.Add(pipe);
                    if ((object)pipe.Input == (object)connector1)
                        pipe.Input = connector2;
                    else
                        pipe.Output = connector2;
                }
                connector1.Pipes.Clear();
            }

            // Only attributes that the new unit also defines are carried over; the others keep the
            // new unit's values.
            foreach (var kvp in this._oldprocunit.Attributes.PULevelAttributes)
            {
                if (this._newprocunit.Attributes.PULevelAttributes.ContainsKey(kvp.Key))
                    this._newprocunit.Attributes.PULevelAttributes[kvp.Key].Value = kvp.Value.Value;
            }

            foreach (var kvp in this._oldprocunit.Attributes.AttributeGroups)
            {

                // A group with no selection is skipped. A selection moves over only if the new
                // group has an entry with the same symbol.
                if (kvp.Value.Selected == null)
                    continue;

                if (this._newprocunit.Attributes.AttributeGroups.ContainsKey(kvp.Key) &&
                    this._newprocunit.Attributes.AttributeGroups[kvp.Key].Values.ContainsKey(kvp.Value.Selected.Symbol))
                {
                    this._newprocunit.Attributes.AttributeGroups[kvp.Key].Selected =
                        this._newprocunit.Attributes.AttributeGroups[kvp.Key].Values[kvp.Value.Selected.Symbol];
                }
            }

            // The unit expander refreshes the new unit's parameters first, and the old values
            // below are then copied onto the result.
            _newprocunit.Parent.Project.Environment.UnitExpander.UpdateUnitParameters(_newprocunit.Parent, _newprocunit);

            //keep old input data where it applies
            this._newprocunit.InputData.Clear();
            // The old input tables are moved onto the new unit, and each one is revalidated
            // against it.
            this._newprocunit.InputData.AddRange(this._oldprocunit.InputData);
            foreach (InputDataTable inputDataTable in this._newprocunit.InputData)
                inputDataTable.Revalidate(this._newprocunit);

            //keep old parameters where it applies
            foreach (var kvp in _oldprocunit.Parameters.ParameterBySymbol)
            {
                // Only symbols that exist on both units are copied, through CopyParameter.
                if (this._newprocunit.Parameters.ParameterBySymbol.ContainsKey(kvp.Key))
                {
                    Parameter oldparam = (Parameter)kvp.Value;
                    Parameter newparam = (Parameter)_newprocunit.Parameters.ParameterBySymbol[kvp.Key];

                    CopyParameter(oldparam, newparam);

                }
            }

            // Validity is recomputed from the model after the transfer, since the new prototype
            // may not suit the table.
            System.Collections.Generic.Dictionary<string, Attribute<string>> HandlingOverrideLib = new Dictionary<string,Attribute<string>>();
            //reset unit validity for model based process units...no need to yet for standard
            this._newprocunit.IsValidForModel = this._newprocunit.ModelBased.IsValidModelForUnit(this._table, this._newprocunit, out HandlingOverrideLib);


        }

        public override void Undo()
        {
            // Swaps the two units so Execute moves everything from the replacement back to the
            // original with the old flag, then swaps them back so Redo runs forward again.
            ProcUnit temp = _oldprocunit;
            _oldprocunit = _newprocunit;
            _newprocunit = temp;
            Execute(this._oldchosen);
            _newprocunit = _oldprocunit;
            _oldprocunit = temp;
        }

        public override void Redo()
        {
            Execute();
        }

        public override string Message()
        {
            // The message names the old unit, whose Name is also given to the replacement.
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEUNIT", _oldprocunit.Name);
        }
    }

    /// <summary>
    /// Changes one GUI option of a model-based unit: Msg1 names the group and Msg2 the entry
    /// symbol. The model then chooses a prototype, and the unit is swapped if that prototype's
    /// component differs.
    /// </summary>
    class ChangePUOption : PlantModifyingCommand
    {
        private ProcUnit _pu;
        private ProcUnit _new;
        private DoubleStringEventArgs _e;
        private Dictionary<string, AttributeGroupEntry> _oldselected = new Dictionary<string, AttributeGroupEntry>();

        public ChangePUOption(BasicProject project, ProcUnit pu, DoubleStringEventArgs e) : base(project)
        {
            _pu = pu;
            _e = e;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEPUOPTION", _pu.VisibleName);
        }

        public override void Execute()
        {
            // The snapshot of every GUI group selection is taken again on each Execute, so Redo
            // records it afresh.
            _oldselected.Clear();
            foreach (KeyValuePair<string, AttributeGroup> kvp in _pu.ModelBased.GUIGroups)
                _oldselected[kvp.Key] = kvp.Value.Selected;

            _pu.ModelBased.GUIGroups[_e.Msg1].Selected = _pu.ModelBased.GUIGroups[_e.Msg1].Values[_e.Msg2];
            // The unit is marked auto-chosen before asking the model, so the prototype comes from
            // the model's choice.
            _pu.AutoChosenPU = true;
            System.Collections.Generic.Dictionary<string, Attribute<string>> HandlingOverrideLib;
            ProcUnit proto = _pu.ModelBased.ChoosePrototype(_pu.Parent, out HandlingOverrideLib);
            if (proto.Shared.CompName != _pu.Shared.CompName)
                new ChangeProcessUnitCommand(_project, _pu, proto, true, HandlingOverrideLib).Execute();

            // Read back from the table by identifier, this is the replacement if a swap happened
            // and the same unit otherwise. The option is then mirrored into its attribute groups.
            _new = _pu.Parent.Units[_pu.Identifier];
            _new.Attributes.AttributeGroups[_e.Msg1].Selected = _new.Attributes.AttributeGroups[_e.Msg1].Values[_e.Msg2];
        }

        public override void Undo()
        {
            // Restores the saved GUI selections first, so the model picks the prototype that
            // matches the earlier options.
            foreach (KeyValuePair<string, AttributeGroup> kvp in _pu.ModelBased.GUIGroups)
                kvp.Value.Selected = _oldselected[kvp.Key];
            
            _pu.AutoChosenPU = true;
            System.Collections.Generic.Dictionary<string, Attribute<string>> HandlingOverrideLib = new Dictionary<string,Attribute<string>>();
            ProcUnit proto = _pu.ModelBased.ChoosePrototype(_pu.Parent, out HandlingOverrideLib);
            // Compares against the unit now in the table and swaps it back to the chosen prototype
            // if the component names differ.
            if (proto.Shared.CompName != _new.Shared.CompName)
                new ChangeProcessUnitCommand(_project, _new, proto, true, HandlingOverrideLib).Execute();
            // Old selections are re-applied to the original unit's attribute groups by symbol, and
            // a group that had no selection gets null.
            foreach (KeyValuePair<string, AttributeGroup> kvp in _pu.ModelBased.GUIGroups)
                _pu.Attributes.AttributeGroups[kvp.Key].Selected = _oldselected[kvp.Key] == null ? null : _pu.Attributes.AttributeGroups[kvp.Key].Values[_oldselected[kvp.Key].Symbol];
        }

        public override void Redo()
        {
            Execute();
        }
    }
}
