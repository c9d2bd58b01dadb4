/*
 * Scheme built on a division of two sums: the upper sum takes units with M_XTSSforSRT and no
 * ports, and the lower sum takes ports with F_XTSS and no units. A single ControlledMark, capped
 * at one by a MaxedList of size 1, picks the unit and connector whose Q<connector>_target is
 * manipulated. SetupParameters defines a target of 20 d and a Boolean control switch, and exports
 * them only while exactly one mark exists. With a mark present, the executor emits an if/else
 * block: when the switch is on, the flow target is computed from the equation; otherwise it takes
 * the unit's own target parameter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
    internal class SRTScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name => "SRT";

        public string RegName => "SRT";

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            var t = new GeneralEquationTab(project, name);
            t.Chart.EquationTableName = "@TR_OUTPUTSETUP_DISPLAYTREE_SRT";
            var divsum = new EqDivision(t.Chart, null);
            var upsum = new EqSum(t.Chart, divsum);
            var lowsum = new EqSum(t.Chart, divsum);
            divsum.Upper = upsum;
            divsum.Lower = lowsum;
            upsum.AllowPorts = false;
            lowsum.AllowUnits = false;
            upsum.SetParameters("M_XTSSforSRT");
            lowsum.SetParameters("F_XTSS");
            t.Chart.LabelHelp = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_SRT_HELPTEXT");
            t.Chart.RootElement = divsum;
            ControlledMark controlPrototype = new ControlledMark(t.Chart);
            // This is the only entry in Marks; SetupParameters, GetManipulatedUnit and
            // GetManipulatedSymbol all read Marks.Values.First() and rely on that.
            t.Chart.Marks[controlPrototype] = new MaxedList<IEqMark>(1);
            //add 2 parameters
            t.Chart.Parameters.Rows.Add(new Parameter());
            t.Chart.Parameters.Rows.Add(new Parameter());
            this.SetupParameters(t.Chart);
            foreach (Parameter p in t.Chart.Parameters.Rows)
            {
                p.Value = p.DefaultValue;
            }
            Action<PlantwideInfo> executor = delegate(PlantwideInfo pinfo)
            {
                // Without a mark the executor adds nothing, so no parameters or code are generated
                // for this tab.
                if (t.Chart.Marks[controlPrototype].Count == 1)
                {
                    IEqMark mark = t.Chart.Marks[controlPrototype][0];
                    string loc = "Codelocation(Integrated)";
                    string targetName = $"{t.Chart.SumoName}_target";
                    string guardName = $"{t.Chart.SumoName}_control";
                    // For a unit whose CalculatedSumoName is U and connector 2, this gives
                    // "U..Q2_target", and the parameter name below gives "U..param..Q2_target".
                    string controllerName = mark.AttachedTo.Unit.CalculatedSumoName + ".." + "Q" + mark.AttachedTo.Connector +
                                            "_target";
                    string controllerParamName = mark.AttachedTo.Unit.CalculatedSumoName + ".." + "param" + ".." + "Q" + mark.AttachedTo.Connector + "_target";
                    string guardString = HumanToAsciiConversion.Translate("Sumo__Plant__" + controllerName, "_");
                    string mU = mark.AttachedTo.GetMeasurementUnit();
                    List<string> data = new List<string>();
                    data.Add(mark.Name);
                    // The equation is ((upper / target) - lower) divided by the XTSS of the marked
                    // connector. The mark's name is passed in the list given to each
                    // GetElementCode call.
                    string equ =
                        $"(({upsum.GetElementCode(data, false)}/{targetName})-{lowsum.GetElementCode(data, false)})/{HumanToAsciiConversion.SumoName(mark.AttachedTo.GetConnector(), "XTSS", false)}";

                    // The parameters match the rows from SetupParameters: a target defaulting to
                    // "20" in d, and a guard defaulting to "0" with rule Boolean.
                    pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(targetName, "20", "d", null));
                    pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(guardName, "0", "", "Boolean"));

                    // The order of if, computed assignment, else, and assignment from the unit's
                    // parameter forms one conditional; all four share guardString.
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("if",
                        guardString, loc, guardName));

                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(HumanToAsciiConversion.Translate("Sumo__Plant__" + controllerName, "_"), guardString, equ, loc,
                        mU, null, "Partial if block"));

                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("else", guardString, loc, null));
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(HumanToAsciiConversion.Translate("Sumo__Plant__" + controllerName, "_"),
                        guardString, HumanToAsciiConversion.Translate("Sumo__Plant__" + controllerParamName, "_"), loc, mU, null,
                        "Partial if block"));
                }
            };

            t.Chart.ExtraEquations.Add(executor);
            return t;
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            // Exports only when the first (and only) mark list holds exactly one mark;
            // GetCoreCommands checks ExportsParameters.
            bool flag = tab.Marks.Values.First().Count == 1;
            tab.ExportsParameters = flag;
            tab.Parameters.Name = tab.Page.Title;
            tab.Parameters.Owner = tab.Project.Plant.SRTUnit.Parameters;
            // The table is cleared and rebuilt so keys from a previous SumoName do not remain.
            tab.Parameters.Table.Clear();

            //set the first param
            var p = tab.Parameters.Rows[0];
            p.Key = p.Symbol = $"{tab.SumoName}_target";
            p.Table = tab.Parameters;
            p.SumoName = $"Sumo__Plant__param__{tab.SumoName}_target";
            p.Name = tab.Page.Title + " Target";
            p.Rule = "";
            p.Unit = "d";
            p.HighLimit = double.NaN;
            p.LowLimit = 0;
            // "20" is the same default the executor passes for the target parameter.
            p.DefaultId = p.DefaultValue = "20";
            p.DropOnExpand = true;
            p.Collection = tab.Project.Plant.SRTUnit.Parameters;
            tab.Parameters.Table.Add(p.Symbol, p);

            var p2 = tab.Parameters.Rows[1];
            p2.Key = p2.Symbol = $"{tab.SumoName}_control";
            p2.Table = tab.Parameters;
            p2.SumoName = $"Sumo__Plant__param__{tab.SumoName}_control";
            p2.Name = tab.Page.Title + " Control";
            // The rule and the 0..1 limits make this a switch; IsActive and SetActive read and
            // write it as "1"/"0".
            p2.Rule = "Boolean";
            p2.Unit = "";
            p2.HighLimit = 1;
            p2.LowLimit = 0;
            p2.DefaultId = p2.DefaultValue = "0";
            p2.DropOnExpand = true;
            p2.Collection = tab.Project.Plant.SRTUnit.Parameters;
            // Only the control switch has the tab set as its manipulator.
            p2.Manipulator = tab;
            tab.Parameters.Table.Add(p2.Symbol, p2);

            if (p.View != null)
            {
                p.View.Name = p.Name;
            }
            if (p2.View != null)
            {
                p2.View.Name = p2.Name;
            }
            return true;
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            this.SetupParameters(tab);

            // With no mark, or more than one, nothing is written, which matches the executor
            // generating no code.
            if (tab.ExportsParameters)
            {
                foreach (Parameter p in tab.Parameters.Rows)
                {
                    sbuild.Append($"set {p.SumoName} {p.Value};");
                }
            }
        }

        public bool IsUniqueController(GeneralEquation tab)
        {
            return false;
        }

        public bool IsActive(GeneralEquation tab)
        {
            // Active only when the control row's value is exactly "1"; this depends on
            // SetupParameters putting the switch in row 1.
            return (tab.Parameters.Rows[1].Value == "1");
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
            Parameter p = tab.Parameters.Rows[1];
            // Writes the string value, and also the numeric 1 or 0 to the view if one is shown.
            p.Value = active ? "1" : "0";
            if (p.View != null)
            {
                p.View.Value = active ? 1 : 0;
            }
        }

        public Image GetIcon(GeneralEquation tab)
        {
            // The icon is the first image of the "srticon" palette entry.
            return UnitPalette.Instance().Units["srticon"].Shared.Images[0].Image;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            if (var == tab.SumoName)
            {
                unit = tab.RootElement.GetMeasurementUnit();
                return true;
            }
            unit = "";
            return false;
        }

        public ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            var marks = tab.Marks.Values.First();
            // Returns null when no mark exists; otherwise returns the unit of the single mark.
            if (marks.Count < 1)
            {
                return null;
            }
            return marks[0].AttachedTo.Unit;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            var marks = tab.Marks.Values.First();
            if (marks.Count < 1)
            {
                return null;
            }
            // With connector 2 this returns "Q2_target", the same symbol pattern the executor
            // assigns.
            return $"Q{marks[0].AttachedTo.Connector}_target";
        }
        #endregion
    }
}
