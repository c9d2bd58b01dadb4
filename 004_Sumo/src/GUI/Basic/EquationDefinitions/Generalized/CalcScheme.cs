/*
 * Defines the "Calculation" equation scheme, whose tab has an EqCalc root. CreateEq builds that
 * tab and adds a variable choice that feeds the CV drop area. It also subscribes the scheme's
 * handlers to controller target changes, plant-wide tab deletion and the undo manager's executed,
 * undone and redone events. It registers an action on the chart's ExtraEquations that writes a
 * control-variable SumoCode entry whenever the controller's unit has a CV. Deleting such a tab
 * removes its controller unit through the undo manager, and name-changing commands keep each tab
 * title and its unit label in step. The remaining interface members return false or null, or do
 * nothing.
 */
using System;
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
using Sumo.GUI.Basic.EquationDefinitions.Commands;
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class CalcScheme:IEqScheme
    {
        #region IEqTabExtension Members

        public string Name
        {
            get { return "Calculation"; }
        }

        public string RegName
        {
            get { return "CALCULATION"; }
        }

        /// <summary>
        /// Each call creates one tab and registers the handlers again on the shared project and
        /// undo-manager events, so the handlers run once per created tab.
        /// </summary>
        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab equation = new GeneralEquationTab(project, name);


            EqCalc root = new EqCalc(equation.Chart, null);
            // EqCalc.SetParameters forwards only its first argument to the CV drop area, so this
            // sets the CV parameter to "Q".
            root.SetParameters("Q");
            equation.Chart.RootElement = root;
            equation.Chart.ShowTitle = true;

            // This choice is index 0 in VariableChoices, the one Controller_TargetChanged shows or
            // hides. Picking an entry passes its symbol straight to CV.SetParameters.
            equation.VariableChoices.Add(new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_CONTROLLERS_CV",
                    true,
                    (s) => { root.CV.SetParameters(s); },
                    project,
                    null));

            root.Controller.TargetChanged.RegisterProject(Controller_TargetChanged);

            project.Environment.PlantWide.TabBeingDeleted.RegisterProject(Controller_TabBeingDeleted);

            // Executed, undone and redone all share one handler, so title and label syncing also
            // runs when a command is reverted or reapplied.
            UndoManager.Instance.Executed.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Undone.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Redone.RegisterProject(UndoManager_Command);

            // Invoked with a PlantwideInfo to add this tab's extra plant-wide code. It reads
            // root.Controller.Target.Unit without a null check, so it needs the Calculated drop
            // area to hold a unit.
            Action<PlantwideInfo> act = delegate(PlantwideInfo pinfo)
            {
                const string dollarInfo = "$info";
                string dollarInfoValue = "Codelocation(Integrated)";
                const string dollarName = "$name";

                // needed as data table ids might be given new numbers, while editing the eq.
                project.Environment.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);

                // Without a HasCV unit the action adds nothing to pinfo beyond the unit parameter
                // update.
                if (root.IsCVPresent())
                {
                  string unitstr = root.CV.GetMeasurementUnit();
                  root.Controller.Target.Unit.CVUnit = unitstr;
                  SumoCode code = new SumoCode();
                  code.SetProperty("Unit", unitstr);
                  code.SetProperty(dollarInfo, dollarInfoValue);
                  code.SetProperty("Expression", root.CV.GetElementCode(null, false));
                  // The controller parameter is set to "CV" only long enough to get its code
                  // symbol, then put back to NoVariable as the EqCalc constructor left it. Without
                  // the reset, the drop area would keep "CV" as its variable.
                  root.Controller.SetParameters("CV");
                  string symbol = root.Controller.GetElementCode(null, false);
                  root.Controller.SetParameters(Constants.Equations.NoVariable);
                  code.SetProperty("Symbol", symbol);
                  code.SetProperty(dollarName, "Control Variable for " + equation.Title);
                  pinfo.PlantwideCode.Add(code);
                  // Records the CV's unit, connector and first parameter as a control variable
                  // alongside the code entry.
                  pinfo.AddControlVar(root.CV.Target.Unit, root.CV.Target.Connector, root.CV.GetParameter(0));
                }
            };

            equation.Chart.ExtraEquations.Add(act);

            return equation;
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            return false; // no params, no marks...
        }

        /// <summary>
        /// Shows choice 0 only when the root EqCalc reports a CV. InvalidateChoices is called only
        /// when visibility actually flips, so repeated target changes with the same outcome trigger
        /// no refresh.
        /// </summary>
        private void Controller_TargetChanged(object sender, EqUnitOrPort old)
        {
            EqDropArea controller = (EqDropArea)sender;
            int iPLevel = 0; // controller = 0, MV 1

            if (((IEqElementExpander.GetRoot(controller) as EqCalc).IsCVPresent()))
            {
                if (!controller.Tab.VariableChoices[iPLevel].Visible)
                {
                    controller.Tab.VariableChoices[iPLevel].Visible = true;
                    controller.Tab.InvalidateChoices();
                }
            }
            else
            {
                if (controller.Tab.VariableChoices[iPLevel].Visible)
                {
                    controller.Tab.VariableChoices[iPLevel].Visible = false;
                    controller.Tab.InvalidateChoices();
                }
            }
        }

        /// <summary>
        /// The event fires for every plant-wide tab, so only tabs whose Scheme equals this RegName
        /// are handled. Their controller unit is removed as an undoable command, if one is set.
        /// </summary>
        private void Controller_TabBeingDeleted(object sender, GeneralEquation tab)
        {
            if (tab.Scheme == RegName)
            {
                var eq = tab.RootElement as EqCalc;
                if (eq.Controller != null && eq.Controller.Target != null && eq.Controller.Target.Unit != null)
                {
                    UndoManager.Instance.Execute(new RemoveUnitCommand(tab.Project, tab.Project.Plant, eq.Controller.Target.Unit));
                }
            }
        }

        /// <summary>
        /// A name-changing command re-titles every Calculation tab with its unit's VisibleName, not
        /// just the affected one. A tab rename copies the new title into the unit's Label. The
        /// plant-wide panel is refreshed once at the end, and only if something changed.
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
                        var eq = tab.Chart.RootElement as EqCalc;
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
                // The rename goes from tab to unit here, the reverse direction of the branch
                // above.
                var cmd = e.Command as RenamePlantwideTabCommand;
                if (cmd.Tab.Chart.Scheme == RegName)
                {
                    var eq = cmd.Tab.Chart.RootElement as EqCalc;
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
        /// A Calculation tab is never reported as a unique controller.
        /// </summary>
        public bool IsUniqueController(GeneralEquation tab)
        {
          return false; // No controller, nothing to do
        }

        public bool IsActive(GeneralEquation tab)
        {
            // Always reports inactive, and SetActive below ignores its argument.
            return false;
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            // nothing
        }

        /// <summary>
        /// Shows the controller unit's current image. It returns null as soon as any link from root
        /// to unit is missing, including when the root is not an EqCalc.
        /// </summary>
        public Image GetIcon(GeneralEquation tab)
        {
          EqCalc controller = tab.RootElement as EqCalc;
          if (controller == null) return null;
          if (controller.Controller == null) return null;
          if (controller.Controller.Target == null) return null;
          if (controller.Controller.Target.Unit == null) return null;
          
          return controller.Controller.Target.Unit.GetCurrentImage();
        }

        /// <summary>
        /// Never finds a variable and always hands back an empty unit string.
        /// </summary>
        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            unit = String.Empty;
            return false;
        }

        #endregion

        #region IEqSchemeCore Members

        /// <summary>
        /// A Calculation scheme manipulates nothing, so both IEqSchemeCore members return null.
        /// </summary>
        public ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            return null;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return null;
        }

        #endregion

    }
}
