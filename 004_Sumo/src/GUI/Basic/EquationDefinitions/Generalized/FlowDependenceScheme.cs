/*
 * Scheme that makes one flow a proportion of another. CreateEq builds a tab whose root is an
 * EqFlowDependence with a calculated drop area and a base drop area, both set to Q, and one
 * proportion parameter that defaults to 0.5. A variable choice list lets the user pick which
 * Q-prefixed parameter of the calculated unit is written. Calculated_TargetChanged rebuilds that
 * list whenever the calculated target changes. The executor added to ExtraEquations emits the
 * parameter and the line "target = prop * base" during model building, warns when the base unit
 * lies downstream of the calculated unit, and registers the base variable as a control variable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Translation;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    ///<summary>Types of equations</summary>
    internal class FlowDependenceScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name => "FlowDependence";

        public string RegName => "FLOWDEPENDENCE";

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            var t = new GeneralEquationTab(project, name);
            t.Chart.EquationTableName = "@TR_OUTPUTSETUP_DISPLAYTREE_FLOWDEP";
            var d = new EqFlowDependence(t.Chart, null);
            d.SetParameters("Q", "Q");
            t.Chart.RootElement = d;
            t.Chart.ShowTitle = false;
            t.Chart.LabelHelp = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_FLOWDEPENDECE_HELPTEXT");
            // One row is added first because SetupParameters fills in Rows[0] and needs it to
            // exist.
            t.Chart.Parameters.Rows.Add(new Parameter());
            this.SetupParameters(t.Chart);
            // Values are copied from the defaults once at creation, so a new tab starts with a
            // proportion of 0.5.
            foreach (Parameter p in t.Chart.Parameters.Rows)
            {
                p.Value = p.DefaultValue;
            }

            // When the user picks symbol s, and the calculated target sits on a unit, that unit's
            // control-data entry for the old symbol, keyed by this chart, is swapped for s. The
            // drop area is then set to s. The last delegate re-runs Calculated_TargetChanged with
            // no old target.
            t.VariableChoices.Add(new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_FLOWDEPENDECE_CALCVAR", true, s =>
            {
                if (d.Calculated.Target != null && d.Calculated.Target.Unit != null)
                {
                    var sm = d.Calculated.Target.GetParameter(0);
                    d.Calculated.Target.Unit.ControlData.Remove(sm, t.Chart);
                    d.Calculated.Target.Unit.ControlData.Add(s, t.Chart);
                }

                d.Calculated.SetParameters(s);
            }, project, () =>
            {
                this.Calculated_TargetChanged(d.Calculated, null);
            }));
            EqFlowDependence computedDependency = d;
            // The handler is registered so that dropping a new calculated target moves control
            // data and rebuilds the choice list.
            computedDependency.Calculated.TargetChanged.RegisterProject(this.Calculated_TargetChanged);

            Action<PlantwideInfo> executor = delegate(PlantwideInfo pinfo)
            {
                string loc = "Codelocation(Integrated)";
                string guardString = t.Chart.SumoName + " ifblock";
                string proportionName = $"{t.Chart.SumoName}_prop";
                // With a chart SumoName of X, the generated code reads "X_prop * <base element
                // code>" and is assigned to the calculated element's code.
                string targetName = computedDependency.Calculated.GetElementCode(new List<string>(), false);
                string measurementUnit = computedDependency.Calculated.GetMeasurementUnit();
                string timedetCode = $"{proportionName} * {computedDependency.Base.GetElementCode(new List<string>(), false)}";
                // The parameter's name matches the one SetupParameters builds, with default "0.5"
                // and unit "-".
                pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(proportionName, "0.5", "-", null));

                pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(targetName, guardString,
                    timedetCode, loc, measurementUnit, null, null));

                // A loop only triggers a warning; the code above has already been added and model
                // building continues.
                if (IsConnected(computedDependency.Calculated.Target.Unit, computedDependency.Base.Target.Unit))
                {
                    TextBroadcaster.Broadcast(this,
                        new SumoMessage(SumoMessageCategory.ModelBuilding,
                            LanguageSupport.Instance()
                                .Translate("@WARNING_PLANTWIDE_GENERALEQUATION_FLOWDEPENDENCE_LOOP", t.Title),
                            LanguageSupport.Instance()
                                .Translate(
                                    "@WARNING_PLANTWIDE_GENERALEQUATION_FLOWDEPENDENCE_LOOP_SUGGESTION"),
                            BasicErrorTypes.Warning));
                }

                // The base unit, connector and first parameter are registered as a control
                // variable after the code is emitted.
                pinfo.AddControlVar(computedDependency.Base.Target.Unit, computedDependency.Base.Target.Connector, computedDependency.Base.GetParameter(0));
            };

            t.Chart.ExtraEquations.Add(executor);

            return t;
        }

        /// <summary>
        /// sender is the calculated drop area, and old is its previous target, whose control-data
        /// entry for this tab is removed first.
        /// </summary>
        private void Calculated_TargetChanged(object sender, EqUnitOrPort old)
        {
            var elem = (EqDropArea)sender;
            if (old != null && old.Unit != null)
            {
                //remove the old data from the controller
                old.Unit.ControlData.Remove(old.GetParameter(0), old.Tab);
            }
            // A target with no unit is treated as no target, so the list rebuild below is skipped.
            if (elem.Target != null && elem.Target.Unit == null)
            {
                elem.Target = null;
            }

            if (elem.Target != null)
            {
                // Unit parameters are refreshed first so that ParameterByCppSymbol lists the
                // unit's current symbols.
                elem.Target.Unit.Parent.Project.Environment.UnitExpander.UpdateUnitParameters(elem.Target.Unit.Parent, elem.Target.Unit);

                // An index past the end of the choices means the custom choice is selected. With
                // three choices and SelectedIndex 3, sel is CustomChoice; otherwise sel is the
                // chosen symbol.
                var oldidx = elem.Tab.VariableChoices[0].SelectedIndex;
                var sel = (oldidx >= elem.Tab.VariableChoices[0].Choices.Count)
                    ? elem.Tab.VariableChoices[0].CustomChoice
                    : elem.Tab.VariableChoices[0].Choices[oldidx].CppSumoSymbol;
                elem.Tab.VariableChoices[0].Choices.Clear();
                elem.Tab.VariableChoices[0].SelectedIndex = -1;
                // The previous symbol is kept as the custom choice, so it survives even if the new
                // unit does not offer it.
                elem.Tab.VariableChoices[0].CustomChoice = sel;

                foreach (KeyValuePair<string, Parameter> p in elem.Target.Unit.Parameters.ParameterByCppSymbol)
                {
                    // Only symbols starting with Q are offered, and the one equal to the previous
                    // selection is reselected.
                    if (p.Key.StartsWith("Q"))
                    {
                        elem.Tab.VariableChoices[0].Choices.Add(new VariableChoice(p.Key, p.Value.Name));
                        if (p.Key == sel)
                            elem.Tab.VariableChoices[0].SelectedIndex = elem.Tab.VariableChoices[0].Choices.Count - 1;
                    }
                }

                // With no previous symbol the first choice is selected. If the previous symbol was
                // not found, the index is set one past the end, meaning custom. For example, if
                // the choices are Q1 and Q2 and the previous symbol was Qx, the index becomes 2
                // and Qx is used.
                if (string.IsNullOrEmpty(sel))
                {
                    elem.Tab.VariableChoices[0].SelectedIndex = 0;
                }
                else if (elem.Tab.VariableChoices[0].SelectedIndex == -1)
                {
                    elem.Tab.VariableChoices[0].SelectedIndex = elem.Tab.VariableChoices[0].Choices.Count;
                }

                elem.Tab.Reinit();
            }
        }

        /// <summary>
        /// Rebuilds the parameter table on every call from Rows[0], which must exist. The row's key
        /// and symbol become "&lt;SumoName&gt;_prop", its SumoName gets the Sumo__Plant__param__
        /// prefix, and its final Name is the tab title plus " proportion".
        /// </summary>
        public bool SetupParameters(GeneralEquation tab)
        {
            //set the name in case the tab title changed
            tab.Parameters.Name = tab.Page.Title;
            // The table is cleared so that a key left over from an earlier SumoName does not stay
            // alongside the new one.
            tab.Parameters.Table.Clear();
            tab.Parameters.Owner = tab.Project.Plant.FlowDepUnit.Parameters;
            //set the first param
            var p = tab.Parameters.Rows[0];
            p.Key = p.Symbol = $"{tab.SumoName}_prop";
            p.Table = tab.Parameters;
            p.SumoName = $"Sumo__Plant__param__{tab.SumoName}_prop";
            p.Name = "Proportion";
            p.Rule = "";
            p.Unit = "-";
            // No upper limit and a lower limit of 0, so any proportion of 0 or more is allowed.
            p.HighLimit = double.NaN;
            p.LowLimit = 0;
            p.Name = tab.Page.Title + " proportion";
            p.DefaultId = p.DefaultValue = "0.5";
            p.DropOnExpand = true;
            p.Collection = tab.Project.Plant.FlowDepUnit.Parameters;
            tab.Parameters.Table.Add(p.Symbol, p);

            // Refreshes the name of a parameter view that is already shown, since the title may
            // have changed.
            if (p.View != null)
            {
                p.View.Name = p.Name;
            }

            return true;
        }

        /// <summary>
        /// Calls SetupParameters first so the names are current, then writes one "set
        /// &lt;SumoName&gt; &lt;Value&gt;;" per row, e.g. "set Sumo__Plant__param__X_prop 0.5;".
        /// </summary>
        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            this.SetupParameters(tab);

            foreach (Parameter p in tab.Parameters.Rows)
            {
                sbuild.Append($"set {p.SumoName} {p.Value};");
            }
        }

        /// <summary>
        /// Breadth-first search that follows only output connectors through their pipes. It returns
        /// true when to equals from or is reachable downstream from it. The visited set ends
        /// cycles; from itself is not marked at the start, so a loop back to it queues it once more
        /// before it is marked.
        /// </summary>
        private bool IsConnected(ProcUnit from, ProcUnit to)
        {
            HashSet<ProcUnit> visited = new HashSet<ProcUnit>();
            Queue<ProcUnit> nextToVisit = new Queue<ProcUnit>();
            nextToVisit.Enqueue(from);

            while ((nextToVisit.Count > 0))
            {
                ProcUnit current = nextToVisit.Dequeue();
                if (current == to)
                {
                    return true;
                }
                foreach (Connector c in current.Connectors)
                {
                    if ((c.CType == ConIO.Outp))
                    {
                        foreach (Pipe p in c.Pipes)
                        {
                            ProcUnit next = p.OtherConnector(c).Owner;
                            if (!visited.Contains(next))
                            {
                                visited.Add(next);
                                nextToVisit.Enqueue(next);
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Always reported as a unique controller and always active; SetActive has no effect.
        /// </summary>
        public bool IsUniqueController(GeneralEquation tab)
        {
            return true;
        }

        public bool IsActive(GeneralEquation tab)
        {
            return true;
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
        }

        public Image GetIcon(GeneralEquation tab)
        {
            // The icon is the first image of the "flowdepicon" palette entry.
            return UnitPalette.Instance().Units["flowdepicon"].Shared.Images[0].Image;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            unit = "";
            return false;
        }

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
