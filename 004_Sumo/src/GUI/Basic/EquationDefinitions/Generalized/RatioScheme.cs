/*
 * Scheme for a ratio of two sums. CreateEq builds a tab whose root is an EqDivision with an EqSum
 * as numerator and another as denominator. Each sum gets a variable choice that sets its
 * parameter. The scheme defines no parameters, marks or extra equations, is never active or a
 * unique controller, and emits no core commands. CheckCodeForVariable recognises only the tab's
 * own SumoName.
 */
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
    internal class RatioScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name => "Ratio";

        public string RegName => "RATIO";

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            var t = new GeneralEquationTab(project, name);
            var divsum = new EqDivision(t.Chart, null);
            // Both sums are created with the division as their parent and then attached as Upper
            // and Lower, so walking up from either sum reaches the division.
            var upsum = new EqSum(t.Chart, divsum);
            var lowsum = new EqSum(t.Chart, divsum);
            divsum.Upper = upsum;
            divsum.Lower = lowsum;
            t.Chart.RootElement = divsum;

            VariableChoices up = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_NUMERATOR", true, s => upsum.SetParameters(s) , project);
            VariableChoices low = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_DENOMINATOR", true, s => lowsum.SetParameters(s), project);
            // The numerator choice is added before the denominator choice.
            t.VariableChoices.Add(up);
            t.VariableChoices.Add(low);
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
            // Returns false because there are no parameters to prepare; GetCoreCommands likewise
            // writes nothing.
            return false;
        }

        public Image GetIcon(GeneralEquation tab)
        {
            return ImageCache.Ratio;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // If var equals the tab's SumoName, the unit comes from the root division. Any other
            // name gives an empty unit and false.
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
            return null;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return null;
        }

        #endregion
    }
}
