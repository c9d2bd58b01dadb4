/*
 * Writes an ODE solver header whose name is looked up from a numeric solver code string in a fixed
 * catalog. For example, "3" becomes "heun". An unknown code leaves the name null. Inputs, outputs
 * and code streaming are inherited unchanged from the base class.
 */
using System.Collections.Generic;
using System.Xml;

namespace SumoModelTranslator20.Utilities
{
    internal sealed class SumoXmlStreamIntegratedSolver : SumoXmlStreamSolver
    {
        private readonly string solver;

        public SumoXmlStreamIntegratedSolver(string solverCode, string code, XmlWriter xml):
            base(xml, code)
        {
            if(solverCatalog.TryGetValue(solverCode, out var value))
            {
                solver = value;
            }
        }

        protected override void PrepareSolver()
        {
            attributes.Add(SumoXmlStream.CreateAttribute("type", "ode"));
            attributes.Add(SumoXmlStream.CreateAttribute("name", solver));
        }

        // Dictionary of int vs. solver names.
        private static Dictionary<string, string> solverCatalog = new Dictionary<string, string>
        {
            ["1"] = "fixed_euler",
            ["2"] = "adaptive_euler",
            ["3"] = "heun",
            ["4"] = "rkpd",
            ["5"] = "bdf",
            ["6"] = "adams",
            ["7"] = "radau",
        };
    }
}
