/*
 * Defines the "Controller" equation scheme, whose tab has an EqController root with Controller, MV
 * and CV drop areas. CreateEq adds two variable choices: index 0 sets the CV parameter and index 1
 * sets the MV parameter, moving the unit's ControlData claim to the new symbol. MV_TargetChanged
 * rebuilds choice 1 from the MV unit's parameter tables and keeps the previous selection where it
 * can. An ExtraEquations action emits the MV assignment, guarded by if/else when the controller
 * unit has a "control" parameter, plus a control-variable entry when a CV is present. IsActive and
 * SetActive read and write that "control" parameter. Tab deletion removes the controller unit, and
 * name-changing commands sync titles and labels.
 */
using System;
using System.Collections.Generic;
using ProcessCodeReader;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Projects.V1;
using System.Drawing;
using Sumo.Translation;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.SumoExport;
using Sumo.GUI.Main;
using Sumo.GUI.Panels.PlantWide;
using Sumo.GUI.Panels.PlantWide.Commands;
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class ControllerSetupScheme : IEqScheme
    {
        #region IEqTabExtension Members        

        public string Name
        {
            get { return "Controller"; }
        }

        public string RegName
        {
            get { return "CONTROLLER"; }
        }

        /// <summary>
        /// Each call registers the handlers again on shared project and undo-manager events, so
        /// they run once per created tab.
        /// </summary>
        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab equation = new GeneralEquationTab(project, name);


            EqController root = new EqController(equation.Chart, null);
            root.SetParameters("Q", "Q");
            equation.Chart.RootElement = root;
            equation.Chart.ShowTitle = false;

            // Index 0: the CV choice, whose visibility Controller_TargetChanged toggles.
            equation.VariableChoices.Add(new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_CONTROLLERS_CV",
                    true,
                    (s) => { root.CV.SetParameters(s); },
                    project,
                    null));

            // Index 1: the MV choice. Before the MV parameter changes, the claim on the old
            // parameter is removed from the unit's ControlData and the new symbol is claimed under
            // the chart. The final delegate calls MV_TargetChanged with no previous target, so it
            // rebuilds the list without releasing any claim.
            equation.VariableChoices.Add(new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_CONTROLLERS_MV",
                     true, (s) =>
                     {
                         if (root.MV.Target != null && root.MV.Target.Unit != null)
                         {
                             string param = root.MV.Target.GetParameter(0);
                             root.MV.Target.Unit.ControlData.Remove(param, equation.Chart);
                             root.MV.Target.Unit.ControlData.Add(s, equation.Chart);
                         }
                         root.MV.SetParameters(s);
                     }, project, delegate()
                     {
                         MV_TargetChanged(root.MV, null);
                     }));
            
            // TargetChanged of a child 
            root.MV.TargetChanged.RegisterProject(MV_TargetChanged);
            // A new controller target can switch the CV choice on or off.
            root.Controller.TargetChanged.RegisterProject(Controller_TargetChanged);

            project.Environment.PlantWide.TabBeingDeleted.RegisterProject(Controller_TabBeingDeleted);

            UndoManager.Instance.Executed.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Undone.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Redone.RegisterProject(UndoManager_Command);

            // Invoked with a PlantwideInfo. It stores the MV's measurement unit on the controller
            // unit and then dereferences root.Controller.Target.Unit, so a controller unit must be
            // set.
            Action<PlantwideInfo> act = delegate(PlantwideInfo pinfo)
            {
                const string dollarInfo = "$info";
                string dollarInfoValue = "Codelocation(Integrated)";
                const string dollarName = "$name";

                string unitstr = root.MV.GetMeasurementUnit();
                root.Controller.Target.Unit.MVUnit = unitstr;

                // needed as data table ids might be given new numbers, while editing the eq.
                project.Environment.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);

                // With a "control" parameter, four entries are added in this order. First comes an
                // "if" block keyed by "{unitsymbol}__control", then code assigning the
                // controller's code to the MV. Next comes an "else" block, then code assigning the
                // MV code generated with paramns true. The order matters because the entries are
                // read in sequence.
                if (root.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control"))
                {
                    string unitsymbol = HumanToAsciiConversion.SumoName(root.Controller.Target.Unit);
                    string internalSymbol = String.Format("{0}__control", unitsymbol);

                    string first = root.MV.GetElementCode(null, false);
                    string firstParam = root.MV.GetElementCode(null, true);
                    string firstUnit = unitstr;
                    string firstCompare = first;
                    string second = root.Controller.GetElementCode(null, false);
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("if", firstCompare, dollarInfoValue, String.Format("{0}__control", unitsymbol)));
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(first, firstCompare, second, dollarInfoValue, firstUnit, null, "Partial if block"));
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("else", firstCompare, dollarInfoValue, null));
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(first, firstCompare, firstParam, dollarInfoValue, firstUnit, null, "Partial if block"));
                }
                else
                {
                    // Without a "control" parameter, the MV gets one plain assignment from the
                    // controller's code, named by the chart's SumoName.
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(root.MV.GetElementCode(null, false), equation.Chart.SumoName, root.Controller.GetElementCode(null, false), dollarInfoValue, unitstr, null, null));
                }

                if (root.IsCVPresent())
                {
                    string unitvariablestr = root.CV.GetMeasurementUnit();
                    root.Controller.Target.Unit.CVUnit = unitvariablestr;
                    SumoCode code = new SumoCode();
                    code.SetProperty("Unit", unitvariablestr);
                    code.SetProperty(dollarInfo, dollarInfoValue);
                    code.SetProperty("Expression", root.CV.GetElementCode(null, false));
                    string symbol = root.Controller.GetElementCode(null, false);
                    // Drops the last two characters of the controller symbol and appends "CV", so
                    // "Ctl_XY" becomes "Ctl_CV". A symbol shorter than two characters makes
                    // Substring throw.
                    symbol = symbol.Substring(0, symbol.Length - 2) + "CV";
                    code.SetProperty("Symbol", symbol);
                    code.SetProperty(dollarName, "Control Variable for " + equation.Title);
                    pinfo.PlantwideCode.Add(code);
                    // Records the CV's unit, connector and first parameter as a control variable.
                    pinfo.AddControlVar(root.CV.Target.Unit, root.CV.Target.Connector, root.CV.GetParameter(0));
                }
            };

            equation.Chart.ExtraEquations.Add(act);

            return equation;
        }

        /// <summary>
        /// Shows choice 0 only when the root reports a CV, and calls InvalidateChoices only when
        /// the visibility actually changes.
        /// </summary>
        private void Controller_TargetChanged(object sender, EqUnitOrPort old)
        {
            EqDropArea controller = (EqDropArea)sender;
            int iPLevel = 0; // controller = 0, MV 1

            if (((IEqElementExpander.GetRoot(controller) as EqController).IsCVPresent()))
            {
                if (!controller.Tab.VariableChoices[iPLevel].Visible)
                {
                    controller.Tab.VariableChoices[iPLevel].Visible = true;
                    controller.Tab.InvalidateChoices();
                }
            }
            else
            {
                if (controller.Tab.VariableChoices[iPLevel].Visible) {
                    controller.Tab.VariableChoices[iPLevel].Visible = false;
                    controller.Tab.InvalidateChoices();
                }
            }
        }

        /// <summary>
        /// Releases the previous target's claim on its first parameter. It then rebuilds choice 1
        /// from the new target unit's parameters and tries to reselect the symbol chosen before.
        /// </summary>
        private void MV_TargetChanged(object sender, EqUnitOrPort old)
        {
            EqDropArea mv = (EqDropArea)sender;
            if (old != null && old.Unit != null)
            {
                old.Unit.ControlData.Remove(old.GetParameter(0), old.Tab);
            }
            int iPLevel = 1; // controller = 0, MV 1
            // A target without a unit is cleared, so the rebuild below is skipped.
            if (mv.Target != null && mv.Target.Unit == null) mv.Target = null;
            if (mv.Target != null)
            {
                // Parameters are refreshed first so the tables read below are current.
                mv.Target.Unit.Parent.Project.Environment.UnitExpander.UpdateUnitParameters(mv.Target.Unit.Parent, mv.Target.Unit);

                // An index at or past the end of Choices means the custom entry was selected, so
                // CustomChoice is kept. Otherwise the symbol of the chosen entry is kept.
                int idx = mv.Tab.VariableChoices[1].SelectedIndex;
                string custom = idx >= mv.Tab.VariableChoices[iPLevel].Choices.Count ? mv.Tab.VariableChoices[iPLevel].CustomChoice : mv.Tab.VariableChoices[iPLevel].Choices[idx].CppSumoSymbol;
                mv.Tab.VariableChoices[iPLevel].Choices.Clear();
                mv.Tab.VariableChoices[iPLevel].SelectedIndex = -1;
                mv.Tab.VariableChoices[iPLevel].CustomChoice = custom;
                foreach (ParameterTable t in mv.Target.Unit.Parameters.Tables)
                {
                    VariableChoice vc = new VariableChoice(t.Name, t.Name);
                    foreach (Parameter p in t.Rows)
                    {
                        if (String.IsNullOrEmpty(p.Rule_Static) && p.Rule_Array.Count == 0) // Y Only
                        {
                            vc.SecondaryChoices.Add(new VariableChoice(p.Symbol, p.Name));
                            // SelectedIndex is set to the current Choices.Count because vc is
                            // appended after its rows are scanned. It holds a match, so it is sure
                            // to be added at exactly that index.
                            if (p.Symbol == custom) // Select the last chosen variable
                            {
                                vc.SecondaryIndex = vc.SecondaryChoices.Count - 1;
                                mv.Tab.VariableChoices[iPLevel].SelectedIndex = mv.Tab.VariableChoices[iPLevel].Choices.Count;
                            }
                        }
                    }
                    if (vc.SecondaryChoices.Count > 0) // At least one of the units is "Y" or something else we want.
                    {
                        mv.Tab.VariableChoices[iPLevel].Choices.Add(vc);
                    }
                }
                if (String.IsNullOrEmpty(custom))
                {
                    mv.Tab.VariableChoices[iPLevel].SelectedIndex = 0;
                }
                else if (mv.Tab.VariableChoices[iPLevel].SelectedIndex == -1) // Found something in plantwide I can take control over.
                {
                    mv.Tab.VariableChoices[iPLevel].SelectedIndex = mv.Tab.VariableChoices[iPLevel].Choices.Count; // Custom choice
                }
                mv.Tab.Reinit();
            }
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            return false; // no params, no marks...
        }

        /// <summary>
        /// Only tabs whose Scheme equals this RegName are handled. Their controller unit is removed
        /// as an undoable command, if one is set.
        /// </summary>
        private void Controller_TabBeingDeleted(object sender, GeneralEquation tab)
        {
            if (tab.Scheme == RegName)
            {
                var eq = tab.RootElement as EqController;
                if (eq.Controller != null && eq.Controller.Target != null && eq.Controller.Target.Unit != null)
                {
                    UndoManager.Instance.Execute(new RemoveUnitCommand(tab.Project, tab.Project.Plant, eq.Controller.Target.Unit));
                }
            }
        }

        /// <summary>
        /// A name-changing command re-titles every Controller tab from its unit's VisibleName. A
        /// tab rename copies the title into the unit's Label. The panel is refreshed once, and only
        /// if something changed.
        /// </summary>
        private void UndoManager_Command(object sender, UndoableCommandEventArgs e)
        {
            bool didchange = false;

            if (e.Command is INameManipulatingCommand)
            {
                foreach (var tab in MainForm.CurrentProject.Environment.PlantWide.GetEquationPages())
                {
                    if (tab.Chart.Scheme == RegName)
                    {
                        var eq = tab.Chart.RootElement as EqController;
                        if (eq.Controller != null && eq.Controller.Target != null && eq.Controller.Target.Unit != null)
                        {
                            tab.Title = eq.Controller.Target.Unit.VisibleName;
                            didchange = true;
                        }
                    }
                }
            }
            else if (e.Command is RenamePlantwideTabCommand)
            {
                var cmd = e.Command as RenamePlantwideTabCommand;
                if (cmd.Tab.Chart.Scheme == RegName)
                {
                    var eq = cmd.Tab.Chart.RootElement as EqController;
                    if (eq.Controller != null && eq.Controller.Target != null && eq.Controller.Target.Unit != null)
                    {
                        eq.Controller.Target.Unit.Label = cmd.Tab.Title;
                        didchange = true;
                    }
                }
            }

            if (didchange)
            {
                MainForm.CurrentProject.Environment.PlantWide.Refresh();
            }
        }

        /// <summary>
        /// Parameters are refreshed before the lookup. A unit with no "control" parameter counts as
        /// the unique controller. A controller unit must be set.
        /// </summary>
        public bool IsUniqueController(GeneralEquation tab)
        {
            BasicProject project = tab.Project;
            EqController root = tab.RootElement as EqController;

            project.Environment.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);

            return !root.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control");
        }

        /// <summary>
        /// Without a "control" parameter the controller is always active. Otherwise its value is
        /// converted with SumoConverter.ToBool.
        /// </summary>
        public bool IsActive(GeneralEquation tab)
        {
            BasicProject project = tab.Project;
            EqController root = tab.RootElement as EqController;

            project.Environment.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);

            return !root.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control") ||
                SumoConverter.ToBool(root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].Value);
        }

        /// <summary>
        /// Writes "1" or "0" and mirrors it into the parameter's view when one exists. If the unit
        /// has no "control" parameter, nothing changes.
        /// </summary>
        public void SetActive(GeneralEquation tab, bool active)
        {
            BasicProject project = tab.Project;
            EqController root = tab.RootElement as EqController;

            project.Environment.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);

            if (root.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control"))
            {
                root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].Value = active ? "1" : "0";
                if (root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].View != null)
                    root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].View.Value = active ? 1 : 0;
            }
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            //nothing
        }

        public Image GetIcon(GeneralEquation tab)
        {
            EqController controller = tab.RootElement as EqController;
            if (controller == null) return null;
            if (controller.Controller == null) return null;
            if (controller.Controller.Target == null) return null;
            if (controller.Controller.Target.Unit == null) return null;

            return controller.Controller.Target.Unit.GetCurrentImage();
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            unit = String.Empty;
            return false;
        }

        #endregion

        #region IEqSchemeCore Members

        /// <summary>
        /// Returns null when the MV drop area or its target is missing.
        /// </summary>
        public ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            EqController controller = tab.RootElement as EqController;
            if (controller.MV == null || controller.MV.Target == null) return null;
            return controller.MV.Target.Unit;
        }

        /// <summary>
        /// Translates the MV target's first parameter with "_". Unlike GetManipulatedUnit, it needs
        /// an EqController root with an MV target.
        /// </summary>
        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return HumanToAsciiConversion.Translate((tab.RootElement as EqController).MV.Target.GetParameter(0), "_");
        }

        #endregion
    }
}
