/*
 * Simplest scheme: CreateEq builds a tab whose root is a single EqSum, with one variable choice
 * that sets the sum's parameter. It defines no parameters, marks or extra equations, is never
 * active or a unique controller, and emits no core commands. CheckCodeForVariable matches only the
 * tab's own SumoName.
 */
using System.Drawing;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    ///<summary>Types of equations</summary>
    internal class SumScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name => "Sum";

        public string RegName => "SUM";

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            var t = new GeneralEquationTab(project, name);
            // The sum is created with a null parent because it is the root element.
            var sum = new EqSum(t.Chart, null);
            VariableChoices up = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_VARIABLE", true, s => sum.SetParameters(s), project);
            t.Chart.RootElement = sum;
            t.VariableChoices.Add(up);
            return t;
        }

        public bool IsUniqueController(GeneralEquation tab)
        {
            return false;
        }

        public bool IsActive(GeneralEquation tab)
        {
            return false;
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            // Returns false because there are no parameters to prepare.
            return false;
        }

        public Image GetIcon(GeneralEquation tab)
        {
            return ImageCache.Sum;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // If var equals the tab's SumoName, the unit comes from the root sum. Any other name
            // gives an empty unit and false.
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
            // No unit or symbol is manipulated, so both methods return null.
            return null;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return null;
        }
        #endregion
    }
}
