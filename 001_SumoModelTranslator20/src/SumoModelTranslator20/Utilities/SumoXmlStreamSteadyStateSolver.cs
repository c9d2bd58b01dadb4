/*
 * Writes a steady-state solver header as an algebraic solver named "nr", with one input/output
 * pair per state variable in the container. Each input takes its initial value from the variable's
 * "_0" symbol and its bounds from the variable's limits, or from global defaults when a limit is
 * empty. Each output names the variable's time derivative. HasValues lets a caller skip the solver
 * when there are no state variables.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SumoModelTranslator20.Utilities
{
    internal sealed class SumoXmlStreamSteadyStateSolver : SumoXmlStreamSolver
    {
        private readonly ISet<TypedIdentifier> stateVariables;

        public SumoXmlStreamSteadyStateSolver(ModelCodeContainer codeContainer, string code, XmlWriter xml):
            base (xml, code)
        {
            // The state variables are captured once here. Later changes to the container are not
            // seen.
            this.stateVariables = codeContainer.GetSVIdentifiers();
        }

        public bool HasValues
        {
            get { return stateVariables.Count > 0; }
        }

        protected override void PrepareSolver()
        {
            attributes.Add(SumoXmlStream.CreateAttribute("type", "algebraic"));
            attributes.Add(SumoXmlStream.CreateAttribute("name", "nr"));
            attributes.Add(SumoXmlStream.CreateAttribute("parameter", "5,3.4"));
        }

        protected override void StreamInput()
        {
            base.StreamInput();

            // Inputs and outputs alternate, one pair per state variable, and StreamOutput adds
            // nothing more.
            foreach (var sv in stateVariables)
            {
                var svSymbol = sv.CPPVariableName;
                var inputSvAttributeValue = SVToInputAttribute(svSymbol, sv.ValueType);

                // For a variable named "U1_x" with no limits, this writes symbol "RealArray U1_x",
                // initial "U1_x_0", minimum Sumo__MinStateVar and maximum Sumo__MaxStateVar.
                SumoXmlStream.WriteNode(xml, "input",
                    SumoXmlStream.CreateAttribute("symbol", inputSvAttributeValue),
                    SumoXmlStream.CreateAttribute("initial", $"{svSymbol}_0"),
                    SumoXmlStream.CreateAttribute("minimum", string.IsNullOrEmpty(sv.LowLimit) ? $"Sumo__MinStateVar" : sv.LowLimit),
                    SumoXmlStream.CreateAttribute("maximum", string.IsNullOrEmpty(sv.HighLimit) ? $"Sumo__MaxStateVar" : sv.HighLimit));

                var outputSvAttributeValue = SVToOutputAttribute(sv);
                SumoXmlStream.WriteNode(xml, "output",
                    SumoXmlStream.CreateAttribute("symbol", outputSvAttributeValue));
            }
        }

        /// <summary>
        /// The value type is ignored: every state-variable input is declared RealArray.
        /// </summary>
        private string SVToInputAttribute(string svSymbol, ValueType svValueType)
        {
            return $"{"RealArray"} {svSymbol}";
        }

        /// <summary>
        /// Every occurrence of the namespace is removed from the variable name, and "d" and "_dt"
        /// are wrapped around the rest. For namespace "U1" and name "U1_x", the rest is "_x",
        /// giving "RealArray U1d_x_dt".
        /// </summary>
        private string SVToOutputAttribute(TypedIdentifier sv)
        {
            var modelName = sv.Parent.GetNamespace();
            var unitSvSymbolNoNamespace = sv.CPPVariableName.Replace(modelName, "");
            return $"{"RealArray"} {modelName}d{unitSvSymbolNoNamespace}_dt";
        }
    }
}
