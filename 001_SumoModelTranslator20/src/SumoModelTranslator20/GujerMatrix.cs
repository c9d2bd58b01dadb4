/*
 * Turns the matrix rows into generated model code. Each row element becomes a coefficient
 * assignment "v<rowIndex>_<stateVariable>" in the DataComm block, and each row's rate symbol is
 * assigned its rate expression in the Integrated block. Then, for each state variable of the
 * parent model with Integrated, Algebraic or Set handling, it assigns "rate_<symbol>" as the sum
 * of coefficient times row rate over every row that mentions it, with optional damping. Once
 * SetUpArrayDimensions or the Rules setter switches the value type to ARRAY, state and measured
 * variables get "[]" appended. In that case CreateLoopExpressions derives loops from the first
 * array rule, and Surround wraps only codes whose left side is a rate symbol. Parent, namespace
 * and process-unit lookups all go through Model, so Model must be set before generating code.
 */
using System;
using System.Collections.Generic;
using SumoModelTranslator20.Interfaces;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class GujerMatrix : IModelCodeProvider, INamespaceProvider, ITypeInfoProvider, ICodeSurrounder
    {
        /// <summary>
        /// Guards SetUpArrayDimensions so that only its first call has any effect.
        /// </summary>
        private bool _dimensionsSetUp;
        /// <summary>
        /// Dimension variable names taken from the array rules; an empty list means the matrix is
        /// scalar.
        /// </summary>
        private System.Collections.Generic.IList<string> _arrayDimensionVariables = new List<string>();
        /// <summary>
        /// Filled by CreateLoopExpressions; once it is non-empty, later calls reuse it unchanged.
        /// </summary>
        private readonly System.Collections.Generic.IList<LoopExpression> _loopExpressions = new List<LoopExpression>();
        /// <summary>
        /// Becomes ARRAY only through SetUpArrayDimensions or the Rules setter; otherwise it keeps
        /// its initial value.
        /// </summary>
        private ValueType _valueType;
        private IList<string> _rules = new List<string>();

        /// <summary>
        /// Matches "r" plus digits as a standalone token, e.g. "r12" in "r12*2", but not in "xr12"
        /// or "r12a"; used to decide which codes need loops.
        /// </summary>
        public static Regex RatePattern = new Regex(@"(?<![\w])r\d+(?![\w])", RegexOptions.Compiled);
        /// <summary>
        /// Matches a whole string of "r" plus digits, e.g. "r3" but not "r3_a"; such rate symbols
        /// are treated as measured variables for bracketing.
        /// </summary>
        public static Regex SomePattern = new Regex(@"^r[0-9]+$", RegexOptions.Compiled);
        public Model Model { get; set; }
        public IList<GMRow> Rows { get; set; }

        public GujerMatrix()
        {
            Rows = new List<GMRow>();
        }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            // In array mode, every generated rate left side and rate reference carries "[]".
            var arrayBrackets = _valueType == ValueType.ARRAY ? "[]" : "";
            foreach(var row in Rows)
            {
                foreach(var rowElement in row.RowElements)
                {
                    // Example: row index 2 with element for state "S" gives "v2_S" in DataComm
                    // section "1"; this left side gets no type-info provider.
                    codeContainer.Add("DataComm", "1", new ModelCode(new LeftHandSide("v" + row.RowIndex + "_" + rowElement.StateVariable, null, Rules, this, VariableRole.SystemState),
                        ApplyArrayBrackets(rowElement.Expression),
                        new CodeLocation("DataComm"), this));
                }

                // The row's own rate symbol, e.g. "r2" or "r2[]" in array mode, is computed from
                // its rate expression.
                codeContainer.Add("Integrated", "1", new ModelCode(new LeftHandSide(row.Symbol + arrayBrackets, this,
                                    Rules, this, VariableRole.SystemState, ""),
                    ApplyArrayBrackets(row.RateExpression),
                    new CodeLocation("Integrated"), this));
            }

            // State variables with any other handling get no rate assignment from the matrix.
            foreach (var modelSV in Model.StateVariables.Where(sv => sv.Handling == Handling.Integrated || sv.Handling == Handling.Algebraic || sv.Handling == Handling.Set))
            {
                var rateToIntegrate = "rate_" + modelSV.Symbol + arrayBrackets;

                // Example: rows 1 and 3 with symbols r1 and r3 both contain S, giving " + (v1_S *
                // r1) + (v3_S * r3)"; the leading " + " is kept. The result is empty when no row
                // references S.
                var rateDefinitions = Rows.ToList().Where(gmRow => gmRow.RowElements.Any(re => re.StateVariable == modelSV.Symbol))
                    .Aggregate("", (current, gmRow) => current + string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}", " + ", "(", "v", gmRow.RowIndex, "_", modelSV.Symbol, " * ", gmRow.Symbol, arrayBrackets, ")"));
                // Without a parent Model, no rate assignments are emitted for state variables.
                var parentModel = Parent as Model;
                if (parentModel != null)
                {
                    // The model's state variable supplies the rules for the rate's left side and
                    // also acts as that code's surrounder.
                    var stateVariable = parentModel.GetStateVariable(modelSV.Symbol);
                    var lhsToIntegrate = new LeftHandSide(rateToIntegrate, stateVariable, stateVariable.Rules, this, VariableRole.SystemState)
                    {
                        CodeSurrounder = parentModel.GetStateVariable(modelSV.Symbol)
                    };
                    // A state variable that no row references still gets a rate, set to "0".
                    if (rateDefinitions != "")
                    {
                        // Damping is only generated for scalar matrices; array matrices always use
                        // the plain sum.
                        if (arrayBrackets == "")
                        {
                            // Damped rates take three steps: store the raw sum, compute "<S>_damp"
                            // in an if block, then scale the raw sum.
                            if (stateVariable.Damp)
                            {
                                // "undamped_rate_<S>" holds the raw weighted sum so the condition
                                // and the final rate can both read it.
                                codeContainer.Add("Integrated", "1", new ModelCode(new LeftHandSide("undamped_" + rateToIntegrate, stateVariable, stateVariable.Rules, this, VariableRole.SystemState),
                                    rateDefinitions,
                                    new CodeLocation("Integrated"), this));

                                var ifBlock = new IfBlock { Parent = this, CodeLocation = new CodeLocation("Integrated") };

                                // Damping applies only when the state is below DampingLimit, its
                                // raw rate is negative, and the rate-to-state ratio exceeds
                                // DerivToStateRatiolimit.
                                var ifEntry = new IfBlockEntry
                                {
                                    Operator = "if",
                                    Condition = stateVariable.Symbol + "< DampingLimit && " +
                                                "undamped_" + (rateToIntegrate) + " < 0.0 && " +
                                                "DerivToStateRatiolimit < abs(undamped_" + (rateToIntegrate) + " / " + (stateVariable).Symbol + ")",
                                };
                                // Logistic factor: at S = DampingLimit/2 the exponent is 0 and the
                                // factor is 0.5; with positive strength and limit it falls toward
                                // 0 as S drops further.
                                ifEntry.ConditionalCodes.Add(new SimpleAssignment(stateVariable.Symbol + "_damp", "1/(1+exp(-DampingStrength/DampingLimit * ( " + stateVariable.Symbol + "-DampingLimit/2.0 )))"));
                                var elseEntry = new IfBlockEntry { Operator = "else" };
                                // A factor of 1.0 leaves the rate undamped.
                                elseEntry.ConditionalCodes.Add(new SimpleAssignment(stateVariable.Symbol + "_damp", "1.0"));

                                ifBlock.IfBlockEntries.Add(ifEntry);
                                ifBlock.IfBlockEntries.Add(elseEntry);


                                // The if block must be added before the damped rate, because that
                                // assignment reads "<S>_damp".
                                ifBlock.FillIntegratedModelCode(ref codeContainer);


                                // Final rate is the damping factor times the undamped rate.
                                codeContainer.Add("Integrated", "1", new ModelCode(lhsToIntegrate,
                                        stateVariable.Symbol + "_damp * undamped_rate_" + modelSV.Symbol + arrayBrackets,
                                        new CodeLocation("Integrated"), this));
                            }
                            else
                            {
                                codeContainer.Add("Integrated", "1", new ModelCode(lhsToIntegrate,
                                    rateDefinitions,
                                    new CodeLocation("Integrated"), this));
                            }
                        }
                        else
                        {
                            codeContainer.Add("Integrated", "1", new ModelCode(lhsToIntegrate,
                                rateDefinitions,
                                new CodeLocation("Integrated"), this));
                        }
                    }
                    else
                    {
                        codeContainer.Add("Integrated", "1", new ModelCode(lhsToIntegrate,
                            "0",
                            new CodeLocation("Integrated"), this));
                    }
                }
            }
        }

        /// <summary>
        /// Only the first call counts. Rules are stored even when they define no array, in which
        /// case the value type stays unchanged.
        /// </summary>
        internal void SetUpArrayDimensions(SimpleAssignment rateArray)
        {
            if (_dimensionsSetUp)
            {
                return;
            }
            _arrayDimensionVariables = Common.GetArrayRules(rateArray.Rules);
            if (_arrayDimensionVariables.Count > 0)
            {
                _valueType = ValueType.ARRAY;
            }
            _rules = rateArray.Rules;
            _dimensionsSetUp = true;
        }

        /// <summary>
        /// Rewrites each identifier match through ReplaceWithArrayedIdentifier.
        /// </summary>
        private string ApplyArrayBrackets(string expression)
        {
            return ModelCodeBase.IdentifierPattern.Replace(expression, ReplaceWithArrayedIdentifier);
        }

        private string ReplaceWithArrayedIdentifier(Match match)
        {
            // Example in array mode: "S*K" becomes "S[]*K" when S is a state variable and K is
            // neither a state nor a measured variable.
            if ((IsStateVariable(match.Value) || IsMeasuredVariable(match.Value)) && _valueType == ValueType.ARRAY)
            {
                return match.Value + "[]";
            }
            return match.Value;
        }

        private bool IsStateVariable(string svString)
        {
            // False whenever the parent is not a Model.
            return Parent is Model model && model.StateVariables.Any(sv => sv.Symbol.Equals(svString));
        }

        private bool IsMeasuredVariable(string mvString)
        {
            if (!(Parent is Model model))
            {
                return false;
            }

            // A symbol counts as measured if it is assigned in a measured-variable assignment
            // block or an NR block, or if it looks like a rate symbol "r<digits>".
            return model.MeasuredVariables.AssignmentBlocks.Any(ab => ab.Assignments.Any(a => a.Symbol == mvString)) ||
                   model.MeasuredVariables.NRBlocks.Any(nrb => nrb.NREntries.Any(b => b.Symbol == mvString)) ||
                   SomePattern.IsMatch(mvString);
        }

        #region INamespaceProvider Members
        /// <summary>
        /// Backed by Model; assigning anything that is not a Model leaves Model null.
        /// </summary>
        public INamespaceProvider Parent {
            get { return Model; }
            set { Model = value as Model; }
        }

        /// <summary>
        /// Delegates to the parent model, so this throws NullReferenceException when Model is null;
        /// the same holds for the two methods below.
        /// </summary>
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

        #endregion INamespaceProvider Members
        #region ITypeInfoProvider Members


        /// <summary>
        /// Matrix values are always REAL.
        /// </summary>
        public DataType DataType {
            get { return DataType.REAL; }
        }
        public ValueType ValueType {
            get { return _valueType; }
        }

        public IList<string> ArrayDimensionVariables
        {
            get
            {
                // A new list is built on every read, so callers cannot alter the stored
                // dimensions.
                IList<string> arrayDims = new List<string>();
                // Prefixes each dimension with the C++ namespace unless the first entry already
                // contains it; in that case the dimensions are returned as they are.
                if (_arrayDimensionVariables.Count > 0 && !_arrayDimensionVariables[0].Contains(Common.StringToCPP(GetNamespace())))
                {
                    foreach (var dimVar in _arrayDimensionVariables)
                    {
                        arrayDims.Add(Common.StringToCPP(GetNamespace()) + dimVar);
                    }
                }
                else
                {
                    arrayDims = new List<string>(_arrayDimensionVariables);
                }
                return arrayDims;
            }
        }

        /// <summary>
        /// For each dimension variable, each parameter list of the grandparent ProcessUnit is
        /// searched for a parameter with that symbol, and its value is yielded. The result is empty
        /// when the grandparent is not a ProcessUnit. A dimension found in two lists yields two
        /// values.
        /// </summary>
        public IList<string> InitialDimensions
        {
            get
            {
                ProcessUnit processUnit = Parent.Parent as ProcessUnit;
                return _arrayDimensionVariables
                    .Where(item => processUnit != null).SelectMany(item => processUnit.Parameters.ParameterEntries.Cast<ParentedList<Parameter>>(), (item, prms) => prms.FirstOrDefault(p => p.Symbol.Equals(item)))
                    .Where(parameter => parameter != null)
                    .Select(parameter => parameter.Value).ToList();
            }
        }

        /// <summary>
        /// Unlike SetUpArrayDimensions, the setter switches to ARRAY unconditionally and leaves
        /// _dimensionsSetUp untouched.
        /// </summary>
        public IList<string> Rules
        {
            get { return _rules; }
            set
            {
                _rules = value;
                _valueType = ValueType.ARRAY;
                _arrayDimensionVariables = Common.GetArrayRules(Rules);
            }
        }
        /// <summary>
        /// Nothing in this class sets it, so it reads 0.
        /// </summary>
        public int Level { get; private set; }
        #endregion ITypeInfoProvider Members
        #region ICodeSurrounder Members
        public IList<LoopExpression> LoopExpressions { get { return _loopExpressions; } }
        /// <summary>
        /// Only the first array rule is used. Example: "[n][m]" loses every "[" to give "n]m]",
        /// then the trailing "]" to give "n]m", and splits into "n" and "m": two loops using
        /// indexers 0 and 1. Returns false only when no rule matches the array-rule pattern.
        /// </summary>
        public bool CreateLoopExpressions()
        {
            if (LoopExpressions.Any())
            {
                return true;
            }
            var arrayDefineRules = _rules.Where(r => ModelCodeBase.ArrayRulePattern.IsMatch(r)).ToList();
            if (arrayDefineRules.Count < 1)
            {
                return false;
            }
            var defineRule = arrayDefineRules[0].Replace("[", "").Trim();
            defineRule = defineRule.ElementAt(defineRule.Length - 1).Equals(']') ? defineRule.Remove(defineRule.Length - 1) : defineRule;
            List<string> arrayDims = defineRule.Split(']').ToList();
            int i = 0;
            foreach (string dim in arrayDims)
            {
                // Each loop gets the next indexer, "1", and the namespace followed by the
                // dimension name.
                LoopExpression loop = new LoopExpression(StringConstants._Indexers.ElementAt(i), "1", Parent.GetNamespace() + dim.Replace("[", "").Replace("]", ""));
                LoopExpressions.Add(loop);
                i++;
            }
            return true;
        }

        // Surrounded code is written without extra indentation.
        public string Indent() => "";
        public string IndentBody() => "";

        /// <summary>
        /// Codes whose left side has no rate symbol are written unwrapped. Otherwise all loop
        /// headers come first, then the code, then the tails in the same order as the headers.
        /// </summary>
        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            if (!CodeHasRateLhId(modelCode))
            {
                modelCode.ToCPPString(ref strBuilder);
                return;
            }

            var headers = "";
            var trailors = "";
            foreach (var loop in LoopExpressions)
            {
                headers += loop.CreateHeader();
                trailors += loop.CreateTail();
            }
            strBuilder.Append(headers);
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append(trailors);
        }

        private bool CodeHasRateLhId(ISortableModelCode modelCode)
        {
            // True if any left-side symbol contains a standalone "r<digits>" token.
            return modelCode.GetLHSIdentifiers().Where(lhsId => RatePattern.IsMatch(lhsId.Symbol)).Any();
        }

        /// <summary>
        /// Builds the index text inserted just inside the first "[]" of the match. With indexers i,
        /// j, k it builds "i][j][k", so "X[]" becomes "X[i][j][k]"; one loop gives "X[i]". The text
        /// is converted with StringToCPP before insertion.
        /// </summary>
        public string ReplaceIndexedIdentifier(Match match)
        {
            var indizesStr = "";
            for (var i = 0; i < LoopExpressions.Count; i++)
            {
                if (i == 0)
                {
                    indizesStr += LoopExpressions[i].Indexer;
                    if (LoopExpressions.Count > 1)
                    {
                        indizesStr += "]";
                    }
                }

                if (i > 0 && i < LoopExpressions.Count - 1)
                {
                    indizesStr += "[" + LoopExpressions[i].Indexer + "]";
                }

                if (i == LoopExpressions.Count - 1 && i > 0)
                {
                    indizesStr += "[" + LoopExpressions[i].Indexer;
                }
            }

            indizesStr = Common.StringToCPP(indizesStr);
            return match.Value.Insert((match.Value.IndexOf("[]") + 1), indizesStr);
        }

        #endregion ICodeSurrounder Members

        /// <summary>
        /// Copies only the rows: each row clone receives a new element for every original element.
        /// Model, rules, value type and loops are not carried over.
        /// </summary>
        public GujerMatrix Clone()
        {
            var gj = new GujerMatrix();
            foreach (var row in Rows)
            {
                var newrow = row.Clone();
                foreach (var re in row.RowElements)
                {
                    newrow.RowElements.Add(new GMRowElement(re.StateVariable, re.Expression));
                }
                gj.Rows.Add(newrow);
            }
            return gj;
        }
    }
}
