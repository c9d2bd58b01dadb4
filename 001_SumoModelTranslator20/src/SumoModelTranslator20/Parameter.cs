/*
 * Represents one model parameter: it normalises the parameter's value and symbol, derives its data
 * and value type from its rules, and writes the C++ code that assigns it. Scalar parameters are
 * built from raw fields. Per-index parameters are cloned from a template by ToParameters, one for
 * each DefaultsWithColumn entry. Namespace and container lookups go up through Parent, so Parent
 * must be set before CPPSymbol, loop creation or code generation is used. FillIntegratedModelCode
 * adds assignment ModelCodes to a container, and Surround later wraps those codes in loops or
 * expands them into per-index assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class Parameter : ITypeInfoProvider, ICodeSurrounder, INamespaceProvider, IModelCodeProvider
    {
        public Parameter(string symbol, string name, string val, string unit, string lowLimit,
            string highLimit, IList<string> rules)
        {
            LoopExpressions = new List<LoopExpression>();
            DataType = DataType.REAL;
            ValueType = ValueType.SCALAR;

            Symbol = symbol;
            // Commas in the symbol become underscores, so "a,b" turns into "a_b".
            Symbol = Symbol.Replace(",", "_");
            Name = name;
            Unit = unit;
            LowLimit = lowLimit;
            HighLimit = highLimit;
            Rules = rules;
            // Numbers in scientific notation inside the value are rewritten as plain
            // invariant-culture numbers, for example "1.5e3" becomes "1500".
            Value = SciNumPattern.Replace(val, ReplaceScientificString);

            // Runs last because it reads Rules and Symbol, and it may rewrite Value for Boolean
            // rules.
            SetTypeInfo();
        }

        /// <summary>
        /// Copies a template's settings for one entry of an array default; valueName holds the
        /// index or index range, and value holds the value for it.
        /// </summary>
        public Parameter(Parameter template, string valueName, string value)
        {
            LoopExpressions = new List<LoopExpression>();

            DataType  = template.DataType;
            ValueType = template.ValueType;

            // Parent is copied so the copy resolves the same namespace as the template.
            Parent    = template.Parent;

            Name      = template.Name;
            LowLimit  = template.LowLimit;
            HighLimit = template.HighLimit;
            Unit      = template.Unit;
            Value     = SciNumPattern.Replace(value, ReplaceScientificString);
            Rules     = template.Rules;

            var indexPair = valueName.ToArrayIndexRange();
            arrayIndexFrom = indexPair.Item1;
            arrayIndexTo = indexPair.Item2;

            // A single start index is written into the first bracket of the template symbol, so
            // "k[]" with index "2" becomes "k[2]"; ranges and empty names keep the template
            // symbol.
            if(arrayIndexFrom != "" && arrayIndexTo == "")
            {
                int indexOfBracket = template.Symbol.IndexOf('[');
                Symbol = (indexOfBracket >= 0) ? template.Symbol.Insert(indexOfBracket + 1, arrayIndexFrom) : template.Symbol;
            }
            else
            {
                Symbol = template.Symbol;
            }
        }

        /// <summary>
        /// The checks run in order and later matches win, so a rule list with both "Integer" and
        /// "String" gives STRING. A Boolean value becomes "1" only when it is "true" in any letter
        /// case; anything else becomes "0".
        /// </summary>
        private void SetTypeInfo()
        {
            DataType = DataType.REAL;

            if (Rules.Contains("Integer") || Rules.Contains("Dimension"))
            {
                DataType = DataType.INT;
            }
            if (Rules.Contains("Boolean"))
            {
                DataType = DataType.BOOL;
                Value = (Value.ToLower() == "true") ? "1" : "0";
            }
            if (Rules.Contains("String"))
            {
                DataType = DataType.STRING;
            }

            // Only an empty bracket pair marks an array, so a symbol such as "k[2]" stays scalar
            // here.
            if (Symbol.Contains("[]"))
            {
                ValueType = ValueType.ARRAY;
                _arrayDimensionVariables = Common.GetArrayRules(Rules);
            }
            else
            {
                ValueType = ValueType.SCALAR;
            }
        }

        /// <summary>
        /// If parsing fails, numVal stays 0 and the match is replaced by "0".
        /// </summary>
        public string ReplaceScientificString(Capture match)
        {
            double numVal;
            Double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out numVal);
            return numVal.ToString(CultureInfo.InvariantCulture);
        }

        public string Symbol { get; set; }
        /// <summary>
        /// Cuts CPPSymbol at the first bracket, so "ns_k[]" gives "ns_k".
        /// </summary>
        public string ScalarCPPSymbol
        {
            get
            {
                if (CPPSymbol.Contains("["))
                {
                    return CPPSymbol.Remove(CPPSymbol.IndexOf('['));
                }
                else
                {
                    return CPPSymbol;
                }
            }
        }
        public string Name { get; set; }
        public string LowLimit { get; set; }
        public string HighLimit { get; set; }
        public IList<string> Rules { get; set; }
        public string Unit { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Leading dots are trimmed from Symbol before the namespace is prefixed, and every dot in
        /// the result becomes an underscore; a namespace "pu." with symbol ".x" gives "pu_x".
        /// </summary>
        public string CPPSymbol
        {
            get
            {
                return (GetNamespace() + Symbol.TrimStart(".".ToCharArray()))
                    .Replace(".", "_");
            }
        }

        /// <summary>
        /// Used for array parameters. Key - array index, Value - parameter value for given index
        /// </summary>
        public Dictionary<string, string> DefaultsWithColumn { get; set; }

        public DataType DataType { get; private set; }
        public ValueType ValueType { get; private set; }

        private IList<string> _arrayDimensionVariables = new List<string>();
        public IList<string> ArrayDimensionVariables
        {
            // Dimension names get the C++ namespace prefix only when the first one does not
            // already contain it; when it does, they are returned as they are.
            get
            {
                IList<string> dimList = new List<string>();
                if (_arrayDimensionVariables.Count > 0 && !_arrayDimensionVariables[0].Contains(Common.StringToCPP(GetNamespace())))
                {
                    for (int i = 0; i < _arrayDimensionVariables.Count; i++)
                    {
                        dimList.Add(Common.StringToCPP(GetNamespace()) + _arrayDimensionVariables[i]);
                    }
                }
                else
                {
                    dimList = new List<string>(_arrayDimensionVariables);
                }
                return dimList;
            }
        }

        /// <summary>
        /// Resolves each dimension symbol to the Value of the sibling parameter with that Symbol,
        /// searching every list of the parent Parameters. A symbol found in several lists adds
        /// several values, a symbol not found adds none, and a parent that is not Parameters yields
        /// an empty list.
        /// </summary>
        public IList<string> InitialDimensions
        {
            get
            {
                IList<string> retval = new List<string>();
                foreach(string symbol in _arrayDimensionVariables)
                {
                    if(Parent is Parameters)
                    {
                        foreach(ParentedInfoTypeList<Parameter> parameterList in ((Parameters)Parent).ParameterEntries)
                        {
                            Parameter parElement = parameterList.FirstOrDefault(p => p.Symbol.Equals(symbol));
                            if(parElement != null)
                            {
                                retval.Add(parElement.Value);
                            }
                        }
                    }
                }
                return retval;
            }
        }

        
        /// <summary>
        /// Start and end of the index range taken from valueName in the template constructor; both
        /// stay null for parameters built from raw fields.
        /// </summary>
        private string arrayIndexFrom;
        private string arrayIndexTo;
        

        public int Level { get; private set; }

        public IList<LoopExpression> LoopExpressions { get; private set; }

        /// <summary>
        /// Builds at most one LoopExpression, and only once; later calls return true while the list
        /// has an entry. Returns false when no rule matches ModelCodeBase.ArrayRulePattern.
        /// </summary>
        public bool CreateLoopExpressions()
        {
            if(LoopExpressions.Any())
            {
                return true;
            }

            string arrayRule = Rules.FirstOrDefault(r => ModelCodeBase.ArrayRulePattern.IsMatch(r));

            if (arrayRule == null)
            {
                return false;
            }

            // With no index range, the loop starts at "1", uses the first generic indexer name and
            // runs up to the rule's first indexer prefixed with the parent's namespace. With both
            // ends set, that indexer runs from start to end. With only a start index, that index
            // is passed in place of the indexer name and the bound is empty.
            bool rangeIsEmpty = string.IsNullOrEmpty(arrayIndexFrom) && string.IsNullOrEmpty(arrayIndexTo);
            bool areBothIndexes = !string.IsNullOrEmpty(arrayIndexTo) | rangeIsEmpty;
            string from = string.IsNullOrEmpty(arrayIndexFrom) ? "1" : arrayIndexFrom;

            var indexers = arrayRule.ToArrayIndexers().ToList();
            string to = rangeIsEmpty ? indexers.First() : arrayIndexTo;

            LoopExpressions = new List<LoopExpression>()
            {
                new LoopExpression(
                    areBothIndexes ? StringConstants._Indexers[0] : from, 
                    from,
                    areBothIndexes ? (Parent.GetNamespace() + to) : "")
            };
            return true;
        }

        // Surrounded code is written without extra indentation.
        public string Indent() => "";
        public string IndentBody() => "";

        public void Surround(Interfaces.ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            // Without ';' in the value, only loop expressions with a non-empty bound are written
            // around the model code, so a single fixed index produces plain code.
            if (!Value.Contains(";"))
            {
                string surroundingLoopsHeader = string.Join("", LoopExpressions.Where(e => !string.IsNullOrEmpty(e.To)).Select(e => e.CreateHeader()));
                string surroundingLoopsTails = string.Join("", LoopExpressions.Where(e => !string.IsNullOrEmpty(e.To)).Select(e => e.CreateTail()));
                strBuilder.Append(surroundingLoopsHeader);
                modelCode.ToCPPString(ref strBuilder);
                strBuilder.Append(surroundingLoopsTails);
            }
            else
            {
                // A semicolon value with a "sum" rule becomes one averaged assignment. The
                // left-hand side gets the first loop indexer inside its "[]" and is set to the sum
                // body divided by the first dimension parameter, giving "k[i] = <sum body> /
                // ns_n;". Nothing is written when there is no dimension variable.
                if (Rules.Any(s => s.Contains("sum")))
                {
                    var parameters = Parent as Parameters;

                    var dimPrm = ArrayDimensionVariables.FirstOrDefault();
                    if (dimPrm != null && !dimPrm.Equals(string.Empty))
                    {
                        var dimParam = parameters.GetParameters().FirstOrDefault(p => p.CPPSymbol.Equals(dimPrm));
                        var modelCodeName = (modelCode as ModelCode).CPPLeftHandSide;

                        string strHeader = string.Empty;
                        string strTail = string.Empty;
                        int cnt = 0;
                        foreach (var exp in LoopExpressions)
                        {
                            strHeader += exp.CreateHeader();
                            strTail += exp.CreateTail();
                            ++cnt;
                        }
                        strBuilder.Append(strHeader);

                        var indexerStr = string.Empty;
                        if (LoopExpressions.FirstOrDefault() != null)
                        {
                            indexerStr = LoopExpressions.FirstOrDefault().Indexer;
                        }
                        strBuilder.Append(modelCodeName.Insert(modelCodeName.IndexOf("[]") + 1, indexerStr) + 
                            " = " + GetSumValue() + " / " + dimParam.CPPSymbol + ";\n");
                        strBuilder.Append(strTail);

                    }
                }
                else
                {
                    // Otherwise each semicolon-separated value goes to the next index counting
                    // from 0, so "3;4" gives "k[0] = 3;" and "k[1] = 4;".
                    List<string> splitValues = Value.Split(';').ToList();
                    int i = 0;
                    foreach (string val in splitValues)
                    {
                        string bracketedName = (modelCode as ModelCode).CPPLeftHandSide;
                        strBuilder.Append(bracketedName.Insert(bracketedName.IndexOf("[]") + 1, i.ToString()));
                        strBuilder.Append(" = ");
                        strBuilder.Append(val);
                        strBuilder.Append(";\n");
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the text between "sum(" and the first ")", so "sum(a+b)" gives "a+b". Only the
        /// prefix up to and including the first "(" is removed.
        /// </summary>
        private string GetSumValue()
        {
            string sumRule = Rules.FirstOrDefault(s => s.StartsWith("sum"));
            sumRule = sumRule.Substring(sumRule.IndexOf("(") + 1);
            sumRule = sumRule.Substring(0, sumRule.IndexOf(")"));
            return sumRule;
        }

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }

        /// <summary>
        /// Adds one LoadBlock/setvalues assignment for each per-index default, or one for this
        /// parameter when it has none.
        /// </summary>
        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            AddModelCodes(this, codeContainer);
        }
        /// <summary>
        /// Writes the assignment to a target named after the owning model, "&lt;model
        /// CPPName&gt;__&lt;Symbol&gt;", and throws when the grandparent is not a Model.
        /// </summary>
        public void FillIntegratedModelCodeAsNotInherited(ModelCodeContainer codeContainer)
        {
            var model = Parent.Parent as Model;
            if(model == null)
            {
                throw new Exception("Parameter: " + CPPSymbol + "has empty model.");
            }
            var lhsList = new string[] { model.CPPName + "__" + Symbol};
            foreach(var lhs in lhsList)
            {
                AddModelCode(lhs, codeContainer);
            }
            
        }

        private ModelCode AddModelCode(string lhSymbol, ModelCodeContainer codeContainer)
        {
            string headline = "LoadBlock";
            string subheadline = "setvalues";
            var parameters = GetIndexedParameters().ToList();
            

            ModelCode mc = new ModelCode(new LeftHandSide(lhSymbol, this, Rules, this, VariableRole.Parameter, Unit),
                Value, new CodeLocation(headline, subheadline), this);
            codeContainer.Add(headline, subheadline, mc);
            return mc;
        }

        private void AddModelCode(Parameter source, ModelCodeContainer codeContainer)
        {
            string headline = "LoadBlock";
            string subheadline = "setvalues";

            ModelCode mc = new ModelCode(new LeftHandSide(source.Symbol, source, source.Rules, source, VariableRole.Parameter, source.Unit), 
                source.Value, new CodeLocation(headline, subheadline), source);
            codeContainer.Add(headline, subheadline, mc);
        }

        private void AddModelCodes(Parameter source, ModelCodeContainer codeContainer)
        {
            var parameters = GetIndexedParameters().ToList();
            if (!parameters.Any())
            {
                AddModelCode(source, codeContainer);
            }
            else
            {
                foreach(var p in parameters)
                {
                    AddModelCode(p, codeContainer);
                }
            }
        }

        /// <summary>
        /// Each enumeration creates new Parameter copies from DefaultsWithColumn, so the results
        /// are not cached.
        /// </summary>
        private IEnumerable<Parameter> GetIndexedParameters()
        {
            if(DefaultsWithColumn == null || !DefaultsWithColumn.Any())
            {
                return Enumerable.Empty<Parameter>();
            }
            else
            {
                return DefaultsWithColumn.ToParameters(this);
            }
        }

        /// <summary>
        /// Matches digits with an optional fraction, followed by an exponent marker and exponent
        /// digits with an optional sign, such as "2.5E-3".
        /// </summary>
        static Regex SciNumPattern = new Regex(@"[0-9]+(\.[0-9]+)?[E|e][+|-]?([0-9]+)+",
                                       RegexOptions.Compiled);
    }

    internal static class DefaultsExtensions
    {
        /// <summary>
        /// Each entry's key is the index name or range and its value is the parameter value; the
        /// clones are made lazily, on enumeration.
        /// </summary>
        public static IEnumerable<Parameter> ToParameters(this Dictionary<string,string> source, Parameter template)
        {
            return source.Select(paramDefault => new Parameter(template, paramDefault.Key, paramDefault.Value));
        }
    }
}
