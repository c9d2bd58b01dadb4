/*
 * Writes the XML solver header for one equilibrium section as an algebraic solver named "nr" with
 * a fixed parameter string. StreamInput writes one input per code in the section's solver
 * configuration, using its first left-hand identifier and the initial value and bounds of the
 * NREntry it belongs to. StreamOutput writes one output per configured target, matched against the
 * left-hand identifiers of the section's equilibrium code. The base class fixes the order:
 * attributes, start tag, inputs, outputs, then the code block.
 */
using System;
using System.Linq;
using System.Xml;

namespace SumoModelTranslator20.Utilities
{
    internal sealed class SumoXmlStreamEquSolver : SumoXmlStreamSolver
    {
        private readonly ModelCodeContainer codeContainer;
        private readonly SolverConfiguration solverConfig;
        /// <summary>
        /// Key into both the equilibrium solver configuration and the equilibrium model code.
        /// </summary>
        private readonly string section;

        public SumoXmlStreamEquSolver(ModelCodeContainer codeContainer, string section, string code, XmlWriter xml):
            base(xml, code)
        {
            this.codeContainer = codeContainer;
            this.section = section;

            // Leaves solverConfig null when the section has no entry, so StreamInput then writes
            // no inputs and StreamOutput writes no outputs.
            codeContainer.SolverConfig["Equilibrium"].TryGetValue(section, out solverConfig);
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

            // Equation handling specific solver config (should be mandatory)
            if (solverConfig == null)
                return;

            // Equilibrium model
            var inputs = solverConfig.Codes.Select(mc =>
                new { LhId = mc.GetLHSIdentifiers().FirstOrDefault(), NREntry = (mc as ModelCodeBase).Parent as NREntry })
                .ToList();

            // Each configuration code must have an NREntry parent. The `as` cast gives null
            // otherwise, and reading InitialValue would then fail. A code with no left-hand
            // identifier gets an empty symbol.
            foreach (var input in inputs)
                SumoXmlStream.WriteNode(xml, "input", 
                    SumoXmlStream.CreateAttribute("symbol", LhIdToInputAttribute(input.LhId)),
                    SumoXmlStream.CreateAttribute("initial", input.NREntry.InitialValue),
                    SumoXmlStream.CreateAttribute("minimum", input.NREntry.Minimum),
                    SumoXmlStream.CreateAttribute("maximum", input.NREntry.Maximum));
        }

        /// <summary>
        /// The equilibrium code for the section is read before the null check, so the section must
        /// exist in ModelCodeCont even when it has no solver configuration. Codes without a
        /// left-hand identifier cannot match a target.
        /// </summary>
        protected override void StreamOutput()
        {
            base.StreamOutput();

            var equSection = codeContainer.ModelCodeCont["Equilibrium"][section];
            var outputsLhId = equSection.Select(mcc => mcc.GetLHSIdentifiers().FirstOrDefault()).Where(lhid => lhid != null).ToList();

            if (solverConfig == null)
                return;

            foreach (var target in solverConfig.Targets)
            {
                // A target is matched against the C++ variable name first and the C++ symbol
                // second. A target that matches neither raises a GUIFriendlyException carrying
                // that target as its Symbol data.
                var tid = outputsLhId.FirstOrDefault(v => v.CPPVariableName == target);
                if (tid == null)
                    tid = outputsLhId.FirstOrDefault(v => v.CPPSymbol == target);

                if (tid == null)
                    throw new Utl.GUIFriendlyException("Missing solver configuration output. ", "@ERROR_SMT_MISSINGSOLVEROUTPUT", Utl.ExceptionSource.Sumo) { Data = { [Utl.ExDataKey.Symbol] = target } };
                var output = LhIdToOutputAttribute(tid);

                SumoXmlStream.WriteNode(xml, "output", SumoXmlStream.CreateAttribute("symbol", output));
            }
        }

        /// <summary>
        /// Produces "&lt;core type&gt; &lt;variable name&gt;" from the identifier's value type and
        /// C++ name, or "" when there is no identifier.
        /// </summary>
        private static string LhIdToInputAttribute(TypedIdentifier modelCodeLhId)
        {
            if (modelCodeLhId != null)
                return $"{SumoXmlStream.ToCoreType(modelCodeLhId.ValueType)} {modelCodeLhId.CPPVariableName}";
            else
                return "";
        }

        /// <summary>
        /// Unlike the input version this has no null case. It is only called with a target that was
        /// already found.
        /// </summary>
        private static string LhIdToOutputAttribute(TypedIdentifier modelCodeLhId)
        {
            return $"{SumoXmlStream.ToCoreType(modelCodeLhId.ValueType)} {modelCodeLhId.CPPVariableName}";
        }
    }
}
