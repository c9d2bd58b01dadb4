/*
 * Writes algebraic solver descriptions as XML. SumoXmlStream holds the writer helpers and the
 * mapping of value types to core type names. At construction, SumoXmlStreamAlgebraicSolver gathers
 * one entry per left-hand-side identifier of a loop section's breaker and of all its inheriting
 * loops. It then fills its base class's solver hooks with fixed solver attributes and with one
 * input node and one output node per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Utl;

namespace SumoModelTranslator20.Utilities
{
    internal static class SumoXmlStream
    {
        public const string TReal = "Real";
        public const string TRealArray = "RealArray";

        /// <summary>
        /// Only the value type counts: ARRAY maps to RealArray and every other value maps to Real,
        /// whatever the data type.
        /// </summary>
        public static string ToCoreType(ValueType t)
        {
            switch (t)
            {
                case ValueType.ARRAY:
                    return TRealArray;
                default:
                    return TReal;
            }
        }

        internal static void WriteNode(XmlWriter writer, string name, params KeyValuePair<string, string>[] attributes)
        {
            writer.WriteStartElement(name);
            foreach (var kvp in attributes) writer.WriteAttributeString(kvp.Key, kvp.Value);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Leaves the element open, unlike WriteNode; the caller must close it with
        /// WriteEndElement.
        /// </summary>
        internal static void WriteStartNode(XmlWriter writer, string name, params KeyValuePair<string, string>[] attributes)
        {
            writer.WriteStartElement(name);
            foreach (var kvp in attributes) writer.WriteAttributeString(kvp.Key, kvp.Value);
        }

        internal static void WriteStartNode(XmlWriter writer, string name, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            writer.WriteStartElement(name);
            foreach (var kvp in attributes) writer.WriteAttributeString(kvp.Key, kvp.Value);
        }

        internal static void WriteNode(XmlWriter writer, string name, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            writer.WriteStartElement(name);
            foreach (var kvp in attributes) writer.WriteAttributeString(kvp.Key, kvp.Value);

            writer.WriteEndElement();
        }

        internal static KeyValuePair<TKey, TValue> CreateAttribute<TKey, TValue>(TKey key, TValue value)
        {
            return new KeyValuePair<TKey, TValue>(key, value);
        }
    }

    internal sealed class SumoXmlStreamAlgebraicSolver : SumoXmlStreamSolver
    {
        private readonly IEnumerable<SolverConfig> solverConfigItems;

        public SumoXmlStreamAlgebraicSolver(
            Dictionary<string, LoopSection> algSolverSettings,
            string section,
            string code,
            XmlWriter xml)
            : base(xml, code)
        {
            // The dictionary indexer throws KeyNotFoundException when section is not a key.
            LoopSection parentSection = algSolverSettings[section];
            var sectionAndChildren = new List<LoopSection> { parentSection };
            sectionAndChildren.AddRange(parentSection.AllInheritantLoops.Select(childSection => childSection));

            // ToList fixes the entry list at construction, while the section values (initial,
            // limits, target) are still read at streaming time.
            solverConfigItems = sectionAndChildren.SelectMany(s => s.LoopBreaker.GetLHSIdentifiers().Select(id =>
                new SolverConfig {Id = id, Section = s}))
                .ToList();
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
            // Base inputs are written first. Each entry then adds an input whose initial, minimum
            // and maximum come from its own section, which may be an inheriting loop rather than
            // the requested one.
            foreach (var cfg in solverConfigItems)
            {
                SumoXmlStream.WriteNode(xml, "input",
                    SumoXmlStream.CreateAttribute("symbol", IdToInputAttribute(cfg.Id)),
                    SumoXmlStream.CreateAttribute("initial", cfg.Section.LoopBreakerValue),
                    SumoXmlStream.CreateAttribute("minimum", cfg.Section.LoopBreakerMinValue),
                    SumoXmlStream.CreateAttribute("maximum", cfg.Section.LoopBreakerMaxValue));
            }
        }

        protected override void StreamOutput()
        {
            base.StreamOutput();
            foreach (var cfg in solverConfigItems)
            {
                SumoXmlStream.WriteNode(xml, "output", SumoXmlStream.CreateAttribute("symbol", IdToOutputAttribute(cfg)));
            }
        }

        private static string IdToInputAttribute(TypedIdentifier id)
        {
            // A trailing "_error" is dropped from the input symbol: scalar "flow_error" becomes
            // "Real flow", while "flow" stays "Real flow".
            if (id.CPPVariableName.EndsWith("_error"))
                return string.Format("{0} {1}", SumoXmlStream.ToCoreType(id.ValueType), id.CPPVariableName.Substring(0, id.CPPVariableName.Length - "_error".Length));
            else
                return string.Format("{0} {1}", SumoXmlStream.ToCoreType(id.ValueType), id.CPPVariableName);
        }

        private static string IdToOutputAttribute(SolverConfig cfg)
        {
            var id = cfg.Id;
            // A non-empty section Target replaces the variable name, with trailing
            // ArrayNotationChars trimmed. Otherwise the name gets an "_error" suffix unless it
            // already has one, so scalar "flow" and "flow_error" both give "Real flow_error".
            if (!string.IsNullOrEmpty(cfg.Section.Target))
                return string.Format("{0} {1}", SumoXmlStream.ToCoreType(id.ValueType), cfg.Section.Target.TrimEnd(ProcessCodeLexer.Constants.Expansion.ArrayNotationChars));

            return string.Format("{0} {1}", SumoXmlStream.ToCoreType(id.ValueType), id.CPPVariableName.EndsWith("_error") ? id.CPPVariableName : id.CPPVariableName + "_error");
        }

        private struct SolverConfig
        {
            public LoopSection Section;

            public TypedIdentifier Id;
        }
    }
}
