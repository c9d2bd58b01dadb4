/*
 * Describes a model symbol together with its rules. The constructor derives the data type from the
 * rules, marks bracketed symbols as arrays, rejects arrays that have neither a numeric indexer nor
 * an array rule, and then extracts the array dimension variables. Parent links the identifier into
 * a namespace chain. InitialDimensions uses that chain to look up dimension variables as
 * parameters of the enclosing model, the process unit or a child process unit.
 * GetContainerAssignement uses it to find the enclosing assignment. The extension class sets one
 * parent on many identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;
using Utl;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class TypedIdentifier : Identifier, ITypeInfoProvider
    {
        public IList<string> Rules { get; } = new List<string>();
        public IList<string> ArrayDimensionVariables { get; } = new List<string>();

        public TypedIdentifier(string identifier, IList<string> rules, INamespaceProvider parent = null, VariableRole role = VariableRole.Undefined, string unit = "") : 
            base(identifier)
        {
            // These defaults stay when rules is null: scalar and real.
            ValueType = ValueType.SCALAR;
            DataType = DataType.REAL;
            if (rules != null)
            {
                Rules = rules;
                SetTypeInfo();
            }
            // Array handling runs after the rule check, so a symbol with brackets is marked ARRAY
            // even when rules is null; in that case the check below reads the empty Rules list
            // and reports the missing array rule.
            if (Symbol.Contains('[') && ModelCodeBase.SimpleArrayPattern.IsMatch(Symbol))
            {
                ValueType = ValueType.ARRAY;

                // The symbol passes when ArrayNumberIndexerPattern matches it or any rule matches
                // ArrayRulePattern; otherwise construction fails.
                if (!ModelCodeBase.ArrayNumberIndexerPattern.IsMatch(Symbol) && !Rules.Any(r => ModelCodeBase.ArrayRulePattern.IsMatch(r)))
                {
                    // Parent is not yet assigned here, so the process unit for the error data
                    // comes from the parent argument, and "<?>" is reported when there is none.
                    var processUnit = parent?.GetContainerProcessUnit();
                    throw new GUIFriendlyException($"Missing array rule in identifier", "@ERROR_SMT_MISSINGARRAYRULE", ExceptionSource.ProcessCode)
                    {
                        Data =
                        {
                            [ExDataKey.Symbol] = Symbol,
                            [ExDataKey.ProcessUnit] = processUnit?.Class ?? "<?>"
                        }
                    };
                }
            }
            ArrayDimensionVariables = Common.GetArrayRules(Rules);
            Parent = parent;
            Role = role;
            Unit = unit;
        }
        public ArrayDistributionConfig ArrayDistribution { get; set; }
        public INamespaceProvider Parent { get; set; }
        public VariableRole Role { get; set; }
        public string Unit { get; set; }
        public string NormalizedNamespace { get; set; }
        public string LowLimit { get; set; }
        public string HighLimit { get; set; }

        public string InitialValue { get; set; }

        private void SetTypeInfo()
        {
            DataType = DataType.REAL;
            // Integer and Dimension win over Boolean, which wins over String: rules {"Boolean",
            // "Integer"} give INT, and rules with none of these leave REAL.
            if (Rules.Contains("Integer") || Rules.Contains("Dimension"))
                DataType = DataType.INT;
            else if (Rules.Contains("Boolean"))
                DataType = DataType.BOOL;
            else if (Rules.Contains("String"))
                DataType = DataType.STRING;
        }

        public DataType DataType { get; private set; }
        public ValueType ValueType { get; private set; }
        public string Dimension { get; set; }

        public IList<string> InitialDimensions
        {
            get
            {
                IList<string> initialDimensions = new List<string>();
                // Parent must be set before this is read; without a containing process unit the
                // list is empty.
                if (Parent.GetContainerProcessUnit() == null)
                    return initialDimensions;
                // Each hit adds one value. A name found in both the model and the process unit, or
                // in several parameter groups, adds several values, and a name found nowhere adds
                // none, so the list length need not match ArrayDimensionVariables.
                foreach (var vDim in ArrayDimensionVariables)
                {
                    bool foundInAdGlobal = false;
                    if (Parent.Parent.Parent is Model model)
                    {
                        foreach (var parent in model.Parameters.ParameterEntries)
                        {
                            Parameter existingParameter = parent.FirstOrDefault(p => p.Symbol.Equals(vDim));
                            if (existingParameter != null)
                            {
                                initialDimensions.Add(existingParameter.Value);
                                foundInAdGlobal = true;
                            }
                        }
                    }
                    foreach (var parent in Parent.GetContainerProcessUnit().Parameters.ParameterEntries)
                    {
                        Parameter existingParameter = parent.FirstOrDefault(p => p.Symbol.Equals(vDim));
                        if (existingParameter != null)
                        {
                            initialDimensions.Add(existingParameter.Value);
                            foundInAdGlobal = true;
                        }
                    }
                    // Fallback for names like "Pump__N": the part before the first "__" selects a
                    // child process unit by CPPName, and the part after it is looked up among that
                    // unit's parameters.
                    if (!foundInAdGlobal && vDim.Contains("__"))
                    {
                        var subAdPar = Parent.GetContainerProcessUnit().ProcessUnits.FirstOrDefault(pu => pu.CPPName.Equals(vDim.Substring(0, vDim.IndexOf("__"))));
                        if (subAdPar != null)
                        {
                            foreach (var parent in subAdPar.Parameters.ParameterEntries)
                            {
                                Parameter existingParameter = parent.FirstOrDefault(p => p.Symbol.Equals(vDim.Substring(vDim.IndexOf("__") + 2)));
                                if (existingParameter != null)
                                {
                                    initialDimensions.Add(existingParameter.Value);
                                    foundInAdGlobal = true;
                                }
                            }
                        }
                    }
                }
                return initialDimensions;
            }
        }

        public bool IsArrayIdentifier()
        {
            return Symbol.IsArray();
        }

        public bool IsIndexedIdentifier()
        {
            // Checks that the text between the first brackets is non-empty: "x[i]" splits into
            // three parts with "i" second, so it is indexed, while "x[]" and "x" are not.
            return Symbol.IsIndexedArray();
        }

        public string GetExtendedSymbol(string suffix)
        {
            return GetExtendedIdentifier(Symbol, suffix);
        }

        public string GetExtendedVariable(string suffix)
        {
            return GetExtendedIdentifier(CPPVariableName, suffix);
        }

        private string GetExtendedIdentifier(string id, string suffix)
        {
            // Array symbols get the suffix before the first bracket, so "x[i]" with "_error" gives
            // "x_error[i]"; everything else, including an array id without '[', gets it appended.
            if (ValueType != ValueType.ARRAY) return id + suffix;

            var openBracketIndex = id.IndexOf('[');
            return openBracketIndex >= 0
                ? $"{id.Substring(0, openBracketIndex)}{suffix}{id.Substring(openBracketIndex, id.Length - openBracketIndex)}"
                : id + suffix;
        }

        public SimpleAssignment GetContainerAssignement()
        {
            INamespaceProvider found = Parent;
            // Walks up the Parent chain and returns the nearest SimpleAssignment; reaching an
            // IntegratedModel or the end of the chain gives null.
            while (found != null)
            {
                if (found is IntegratedModel) break;

                if (found is SimpleAssignment assignement)
                    return assignement;
                
                found = found.Parent;
            }
            return null;
        }
    }

    internal static class TypedIdentifierExtensions
    {
        public static void SetParent(this IEnumerable<TypedIdentifier> source, INamespaceProvider parent)
        {
            foreach (var typedIdentifier in source)
                typedIdentifier.Parent = parent;
        }
    }
}
