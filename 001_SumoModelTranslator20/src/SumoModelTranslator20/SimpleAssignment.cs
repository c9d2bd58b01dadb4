/*
 * Represents one "symbol = expression" line of a model and turns it into generated model code
 * placed in a ModelCodeContainer. Its setters rewrite data as it arrives. Symbols have separators
 * normalised, exponents get an explicit plus sign, insertion expressions move into an Insert(...)
 * symbol, and rules set the data and value type and wrap the expression in boundary functions.
 * FillIntegratedModelCode is the main entry: it applies array indexing, filters by attribute
 * rules, then emits an event call, a directive (Insert, Execute or Schedule) or an ordinary
 * assignment. Namespace, model and process unit lookups all go up the Parent chain, so Parent must
 * be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using SumoModelTranslator20.Interfaces;
using ValueType = SumoModelTranslator20.ValueType;

namespace SumoModelTranslator20 {
    [ComVisible(false)]
    public class SimpleAssignment : ITypeInfoProvider, ICodeSurrounder, INamespaceProvider, IModelCodeProvider
    {
        private string _Symbol = string.Empty;
        public string NamespaceInsertionString = string.Empty;
        private string _expression = string.Empty;
        private List<string> _rules = new List<string>();
        private IList<string> _arrayDimensionVariables = new List<string>();
        /// <summary>
        /// Matches numbers whose exponent has no sign, such as 2.5e3. Exponents that already carry
        /// a sign, such as 1e-3, do not match and are left alone.
        /// </summary>
        private static Regex SciNum2Pattern =
            new Regex(@"[0-9]+(\.[0-9]+)?[E|e]([0-9]+)+", RegexOptions.Compiled);

        /// <summary>
        /// Symbol is set before Expression, so the Expression setter already sees the normalised
        /// symbol when it decides whether to wrap it in Insert(...). Commas are replaced before
        /// semicolons: "a,b;c" becomes "a_b,c", leaving semicolons as the only source of commas.
        /// </summary>
        public SimpleAssignment(string symbol, string expression)
        {
            LoopExpressions = new List<LoopExpression>();
            ValueType = ValueType.SCALAR;
            DataType = DataType.REAL;
            Symbol = symbol.Replace(",", "_").Replace(";", ",");
            Expression = SciNum2Pattern.Replace(expression, InsertPlusSign);
        }

        /// <summary>
        /// Copies fields directly rather than through the setters. This keeps Clone from repeating
        /// the Insert wrapping, exponent rewriting or boundary wrapping a second time. Rules and
        /// dimension lists get new list objects, and LoopExpressions starts empty.
        /// </summary>
        private SimpleAssignment(SimpleAssignment source) {
            ValueType = source.ValueType;
            DataType = source.DataType;
            _Symbol = source._Symbol;
            _expression = source._expression;
            Parent = source.Parent;
            Name = source.Name;
            Unit = source.Unit;
            Comment = source.Comment;
            _arrayDimensionVariables = source._arrayDimensionVariables.ToList();
            LoopExpressions = new List<LoopExpression>();
            _rules.AddRange(source._rules.ToList());
        }

        /// <summary>
        /// Inserts "+" right after the first 'e', or after 'E' if there is no lowercase one.
        /// Example: "1.5E3" gives index 3, so the result is "1.5E+3".
        /// </summary>
        public string InsertPlusSign(Match match)
        {
            var indexOfE = match.Value.IndexOf("e");
            if (indexOfE < 0)
                indexOfE = match.Value.IndexOf("E");
            return match.Value.Insert(indexOfE + 1, "+");
        }
        public string Symbol {
            get { return _Symbol; }
            // Adding "[]" to the symbol turns the value into an array. The dimension variables are
            // then read from whatever Rules holds at that moment. In the constructor that list is
            // still empty.
            set
            {
                _Symbol = value;
                if (_Symbol.Contains("[]")) {
                    ValueType = ValueType.ARRAY;
                    _arrayDimensionVariables = Common.GetArrayRules(Rules);
                }
            }
        }
        public string Name { get; set; }

        public string Expression {
            get { return _expression; }
            // When an insertion expression arrives and the symbol is not already an insertion, the
            // symbol becomes "Insert(model..symbol)" and the expression is cleared.
            // ProcessInsertCall later detects exactly this form.
            set {
                _expression = value;
                if (Common.IsInsertionExpression(_expression) && !Common.IsInsertionExpression(Symbol)) {
                    string model = "";
                    if (!Symbol.Contains("MODEL_"))
                    {
                        // The model prefix is taken from the expression only when the symbol
                        // carries no MODEL_ tag itself. A non-empty match is followed by ".."
                        // before the symbol.
                        model = ExcelParser.ModelParameterPattern.Match(_expression).Value;
                        if (!string.IsNullOrEmpty(model))
                            model += "..";
                    }
                    Symbol = "Insert(" + model + Symbol + ")";
                    _expression = "";
                }
            }
        }
        public string Unit { get; set; }

        public List<string> Rules {
            get { return _rules; }
            // Type info is recomputed first. Then each boundary rule wraps the current expression
            // again. Example: expression x with two rules gives f2(f1(x, b1), b2). Assigning Rules
            // twice wraps twice.
            set {
                _rules = value;
                SetTypeInfo();
                foreach (var rule in Common.GetBoundaryRules(Rules)) {
                    Expression = string.Format("{0}({1}, {2})", Common.GetFunctionForOperator(rule), Expression, Common.GetBoundary(rule));
                }
            }
        }
        public string Comment { get; set; }

        /// <summary>
        /// The first matching rule wins, checked in order: Integer or Dimension gives INT, then
        /// Boolean, then String. When a data-type rule matches, the method returns before ValueType
        /// is touched. Only REAL values get ARRAY or SCALAR from the symbol here.
        /// </summary>
        private void SetTypeInfo() {
            DataType = DataType.REAL;
            if (Rules.Contains(StringConstants.Integer) || Rules.Contains((StringConstants.Dimension))) {
                DataType = DataType.INT;
                return;
            }
            if (Rules.Contains(StringConstants.Boolean)) {
                DataType = DataType.BOOL;
                return;
            }
            if (Rules.Contains(StringConstants.String)) {
                DataType = DataType.STRING;
                return;
            }
            if (Symbol.Contains("[]")) {
                ValueType = ValueType.ARRAY;
                _arrayDimensionVariables = Common.GetArrayRules(Rules);
                return;
            }
            ValueType = ValueType.SCALAR;
        }

        /// <summary>
        /// Requires Parent to be an AssignmentBlock; any other parent makes the cast throw.
        /// </summary>
        public CodeLocation CodeLocation {
            get { return ((AssignmentBlock)Parent).CodeLocation; }
        }

        /// <summary>
        /// Regex callback that marks a matched rate as an array by appending "[]".
        /// </summary>
        public string ApplyIndexingToRate(Match match) {
            return match.Value + "[]";
        }

        /// <summary>
        /// Regex callback for identifiers in an array assignment. An already indexed identifier is
        /// returned unchanged. If the name is a state variable, a measured-variable assignment or
        /// an NR entry of the process unit's model, the identifier gains "[]". This assignment's
        /// own symbol is also made an array, which the Symbol setter then marks as ARRAY.
        /// </summary>
        public string ApplyBracketsToSVandCVAR(Match match) {
            if (match.Value.Contains("["))
                return match.Value;
            Model model = GetContainerProcessUnit().Model;
            if (model != null) {
                if (model.StateVariables.Any(sv => sv.Symbol.Equals(match.Value))) {
                    if (!Symbol.Contains("[]")) {
                        Symbol = Symbol + "[]";
                    }
                    return match.Value + "[]";

                }
                foreach (var assignmentBlock in model.MeasuredVariables.AssignmentBlocks) {
                    // TrimEnd with "[]" as a char array strips any trailing '[' and ']'
                    // characters, so "x[]" compares equal to the match "x".
                    if (assignmentBlock.Assignments.Any(a=> a.Symbol.TrimEnd("[]".ToCharArray()).Equals(match.Value))) {
                        if (!Symbol.Contains("[]")) {
                            Symbol = Symbol + "[]";
                        }
                        return match.Value + "[]";
                    }
                }
                foreach (var nrBlock in model.MeasuredVariables.NRBlocks)
                {
                    if (nrBlock.NREntries.Any(nre => nre.Symbol.TrimEnd("[]".ToCharArray()) == match.Value))
                    {
                        if (!Symbol.Contains("[]"))
                        {
                            Symbol = Symbol + "[]";
                        }
                        return match.Value + "[]";
                    }
                }
            }
            return match.Value;
        }

        public static VariableRole VarTypeFromCodeBlock(string codeBlockName) {
            switch (codeBlockName) {
                case StringConstants.RuleBase:
                    return VariableRole.ExpertKnowledge;
                case "DataComm":
                case StringConstants.Final:
                    return VariableRole.Algebraic;
                default:
                    return VariableRole.SystemState;
            }
        }

        /// <summary>
        /// Emits nothing when ApplyRule rejects the assignment. Otherwise exactly one kind of
        /// output is produced, checked in this order: event call, then directive, then ordinary
        /// assignment. Array rules are applied first so that every later branch sees the bracketed
        /// symbol and expression.
        /// </summary>
        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            if (Common.GetArrayRules(Rules).Count > 0)
            {
                if (!Symbol.Contains("[]"))
                {
                    Symbol += "[]";
                }

                // Only state and measured identifiers become indexed here; other identifiers keep
                // their plain form.
                var varRegex = ModelCodeBase.IdentifierWithBracket;
                Expression = varRegex.Replace(Expression, ApplyBracketsToSVandCVAR);
                var rateRegex = GujerMatrix.RatePattern;
                if (rateRegex.IsMatch(Expression)) {
                    Expression = rateRegex.Replace(Expression, ApplyIndexingToRate);
                }
            }

            var varType = VarTypeFromCodeBlock(CodeLocation.Block);

            if (!ApplyRule())
                return;

            if (ProcessEventCalls(codeContainer, varType))
                return;

            if (ProcessSumoDirectives(codeContainer))
                return;

            ISortableModelCode modelCode = null;
            // A Create( rule produces two statements in order. First "Symbol_prev = Symbol" saves
            // the old value, then "Symbol = Expression" updates it. Both share one location, so
            // the previous value is kept before it is overwritten.
            if (Rules.Any(r=> r.StartsWith("Create(")))
            {
                var location = new CodeLocation(CodeLocation.Block, CodeLocation.Section);
                modelCode =
                    new ModelCodeBlock(
                        new List<ISortableModelCode>
                        {
                            new ModelCode(new LeftHandSide(Symbol + "_prev", this, Rules, this, varType, Unit), Symbol, location, this),
                            new ModelCode(new LeftHandSide(Symbol, this, Rules, this, varType, Unit), Expression, location, this)
                        }, this, this);
                modelCode.CodeLocation = location;
            }
            else {
                // Equilibrium code in section "1" is filed under the process unit's CPP name
                // instead of "1", so each process unit gets its own section.
                String section = CodeLocation.Block == "Equilibrium" && CodeLocation.Section == "1" ? GetContainerProcessUnit().CPPName : CodeLocation.Section;
                modelCode = new ModelCode(new LeftHandSide(Symbol, this, Rules, this, varType, Unit), Expression, new CodeLocation(CodeLocation.Block, section), this);
            }
            if (modelCode == null)
                return;
            // The code is filed under its own location. For Create( this is the block location set
            // just above.
            codeContainer.Add(modelCode.CodeLocation.Block, modelCode.CodeLocation.Section, modelCode);

        }

        /// <summary>
        /// Applies only with a "Call" rule. The function name is "call_", the event constant, "_",
        /// the namespace and the symbol, converted by StringToCPP. An expression of exactly "Now"
        /// passes no argument; any other expression is passed as the single argument.
        /// </summary>
        private bool ProcessEventCalls(ModelCodeContainer codeContainer, VariableRole varType) {
            if (!Rules.Contains("Call")) return false;
            ProcessUnit pu = GetContainerProcessUnit();
            var output = Common.StringToCPP("call_" +StringConstants.Event+"_" + GetNamespace() + Symbol);
            var fc = new FunctionCall(this, output, (Expression == "Now") ? new string[] {} : new[] {Expression });
            fc.CodeLocation = new CodeLocation(CodeLocation.Block, CodeLocation.Section);
            codeContainer.Add(fc.CodeLocation.Block, fc.CodeLocation.Section, fc);
            return true;
        }

        private string InsertFnArgument(string arg) {
            int indexOfFirstPara = Expression.IndexOf('(');
            if (indexOfFirstPara < 0)
                return Expression;
            arg += ",";
            return Expression.Insert(indexOfFirstPara, arg);
        }

        /// <summary>
        /// Tries Insert, Execute and Schedule in that order. The first handler that claims the
        /// assignment stops the search.
        /// </summary>
        private bool ProcessSumoDirectives(ModelCodeContainer codeContainer)
        {
            if (ProcessInsertCall(codeContainer))
                return true;
            if (ProcessExecuteCall(codeContainer))
                return true;
            if (ProcessScheduleCall(codeContainer))
                return true;
            return false;
        }

        private bool ProcessInsertCall(ModelCodeContainer codeContainer)
        {
            if (!Common.IsInsertionExpression(Symbol))
                return false;
            ProcessUnit pu = GetContainerProcessUnit();
            Model model = pu.Model;
            // With several models in the process unit, the model is chosen by the MODEL_ tag found
            // in the expression, or in the symbol when the expression is empty. With no tag it
            // defaults to MODEL_1. That model is freshly created and attached to the process unit
            // before its measured variables insert their code.
            if (pu.ModelNames.Count > 1)
            {
                string id = string.IsNullOrEmpty(Expression) ? Symbol : Expression;
                string modelName = id.Contains("MODEL_") ? Common.GetModelFromString(id) : "MODEL_1";
                int index = pu.ModelIds.IndexOf(modelName);
                model = ExcelParser.CreateModel(pu.ModelNames[index]);
                model.ParentProcessUnit = pu;
                model.OverrideSVHandlingFrom(pu);
                model.Parent = pu;
            }
            model.MeasuredVariables.InsertModelCode(ref codeContainer, this);
            return true;
        }

        private bool ProcessExecuteCall(ModelCodeContainer codeContainer)
        {
            if (!Expression.Contains("Execute("))
                return false;
            // Trimming '(' leaves the function name "Execute"; the symbol is its only argument.
            var fc = new FunctionCall(this, "Execute(".TrimEnd('('), new string[] { Symbol });
            fc.CodeLocation = new CodeLocation(CodeLocation.Block, CodeLocation.Section);
            codeContainer.Add(fc.CodeLocation.Block, fc.CodeLocation.Section, fc);
            return true;
        }

        private bool ProcessScheduleCall(ModelCodeContainer codeContainer)
        {
            if (!Expression.Contains("Schedule("))
                return false;
            // Example: "Schedule(5)" splits into ["5)"], and trimming gives "5". This yields
            // Schedule(Symbol, 5).
            var splitExpression = Expression.Split(new string[] { "Schedule(" }, StringSplitOptions.RemoveEmptyEntries);
            var fc = new FunctionCall(this, "Schedule(".TrimEnd('('), new string[] { Symbol, splitExpression[0].TrimEnd(')') });
            fc.CodeLocation = new CodeLocation(CodeLocation.Block, CodeLocation.Section);
            codeContainer.Add(fc.CodeLocation.Block, fc.CodeLocation.Section, fc);
            return true;
        }



        /// <summary>
        /// Returns true with no attribute rules, when the first attribute rule is "Call", or when
        /// none of them are attributes the process unit provides. Otherwise every provided
        /// attribute rule must be present and must match the unit's attribute value; the first
        /// failure returns false.
        /// </summary>
        public bool AcceptsRules() {
            IList<string> attributeRules = Common.AttributeRules(Rules);
            ProcessUnit pu = Parent.GetContainerProcessUnit();
            if (!attributeRules.Any())
                return true;
            if (attributeRules[0] == "Call")
                return true;
            IList<string> savAttrRules = Common.IntersectAttributeRules(attributeRules, Common.GetAttributesProvider(pu));
            if (!savAttrRules.Any())
                return true;
            foreach (var rule in savAttrRules) {
                if (Rules.Contains(rule)) {
                    if (!Common.MatchRuleWithAttributeValue(pu, rule)) {
                        return false;
                    }
                }
                else
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Hidden always suppresses the assignment. A "Call" or handling rule makes it acceptable
        /// by default. Attribute rules that the process unit provides override that default: ok
        /// becomes the outcome of matching them all, so a failed attribute beats "Call". With
        /// attribute rules but none that are handlings or provided, only "Call" makes the result
        /// true.
        /// </summary>
        private bool ApplyRule() {
            bool ok = false;
            if (Rules.Contains(StringConstants.Hidden))
                return ok;
            if (Rules.Contains("Call"))
            {
                ok = true;
            }
            ProcessUnit pu = Parent.GetContainerProcessUnit();
            IList<string> atts = Common.AttributeRules(Rules);
            if (atts.Count > 0) {
                if (atts.Intersect(StringConstants.Handlings).Any())
                    ok = true;
                IList<string> savAtts = Common.IntersectAttributeRules(atts, Common.GetAttributesProvider(pu));
                if (savAtts.Count > 0) {
                    bool match = false;
                    foreach (var sav in savAtts) {
                        match = false;
                        // "Non-" rules are negations. A model-specific one matches when that
                        // model's attribute is false. Other Non- rules are passed whole to
                        // MatchRuleWithAttributeValue.
                        if (sav.Contains("Non-")) {
                            if (sav.StartsWith("MODEL_"))
                            {
                                var mdl = Common.GetModel(sav);
                                if (mdl != null && !mdl.Equals(string.Empty))
                                {
                                    var attStr = Common.GetAttriburte(sav.Replace("Non-", string.Empty));
                                    if (!pu.ModelSpecificAttributes[pu.ModelNames[pu.ModelIds.IndexOf(mdl)]][attStr])
                                        match = true;
                                }
                                    
                            }
                            else
                                match = Common.MatchRuleWithAttributeValue(pu, sav);
                        }
                        else
                        {
                            if (sav.StartsWith("MODEL_"))
                            {
                                var mdl = Common.GetModel(sav);
                                if (mdl != null && !mdl.Equals(string.Empty))
                                    if (pu.ModelSpecificAttributes[pu.ModelNames[pu.ModelIds.IndexOf(mdl)]][Common.GetAttriburte(sav)])
                                        match = true;
                            }
                            else
                                match = Common.MatchRuleWithAttributeValue(pu, sav);
                        }
                        // The loop stops at the first failed rule, so match ends true only if
                        // every rule matched.
                        if (!match) break;
                    }
                    ok = match;
                }
            } else {
                // An assignment with no attribute rules is always emitted unless Hidden.
                ok = true;
            }
            return ok;
        }

        public DataType DataType { get; private set; }
        public ValueType ValueType { get; private set; }

        /// <summary>
        /// Prefixes each dimension variable with the C++ form of the grandparent's namespace.
        /// Whether to prefix is decided from the first entry alone. Example: prefix "pu_" and
        /// ["n","m"] give ["pu_n","pu_m"], while ["pu_n","m"] is returned unchanged.
        /// </summary>
        public IList<String> ArrayDimensionVariables {
            get {
                IList<String> fullArrayDimensionVariables = new List<string>();
                string prefix = Common.StringToCPP(((CodeContainer)Parent.Parent).GetNamespace());
                bool prefixed = _arrayDimensionVariables.Count > 0 && !string.IsNullOrEmpty(prefix) && _arrayDimensionVariables[0].Contains(prefix);
                for (var k = 0; k < _arrayDimensionVariables.Count; k++) {
                    fullArrayDimensionVariables.Add(prefixed ? _arrayDimensionVariables[k] : prefix + _arrayDimensionVariables[k]);
                }
                return fullArrayDimensionVariables;
            }
        }

        /// <summary>
        /// Resolves each dimension variable to the value of a parameter with that symbol on the
        /// great-grandparent process unit. One value is added per parameter list that contains it,
        /// so a name found in two lists adds two entries and an unknown name adds none.
        /// </summary>
        public IList<string> InitialDimensions {
            get {
                IList<string> dims = new List<string>();

                foreach (var arrayDimensionVar in _arrayDimensionVariables) {
                    foreach (var list in ((ProcessUnit)Parent.Parent.Parent).Parameters.ParameterEntries) {
                        Parameter p = list.FirstOrDefault(x => x.Symbol.Equals(arrayDimensionVar));
                        if (p != null)
                            dims.Add(p.Value);
                    }
                }

                return dims;
            }
        }

        public int Level { get; private set; }

        public IList<LoopExpression> LoopExpressions { get; private set; }

        /// <summary>
        /// Builds loops only once; later calls keep the existing ones. Only the first array rule is
        /// read. Example: "[n][m]" with '[' removed is "n]m]", the trailing ']' is cut, and
        /// splitting gives n and m. Each gets the next indexer in order, a start of "1" and the
        /// namespaced dimension as its end.
        /// </summary>
        public bool CreateLoopExpressions() {
            if (LoopExpressions.Any())
                return true;

            IList<String> dimensions = Rules.Where(r=> ModelCodeBase.ArrayRulePattern.IsMatch(r)).ToList();
            if (dimensions.Count < 1)
                return false;

            var dimensionLine = dimensions[0].Replace("[", String.Empty).Trim();
            if(dimensionLine.ElementAt(dimensionLine.Length-1).Equals(']'))
                dimensionLine = dimensionLine.Remove(dimensionLine.Length - 1);
            var dimList = dimensionLine.Split(']').ToList();
            var indexer = 0;
            foreach (var d in dimList) {
                var loopExp = new LoopExpression(StringConstants._Indexers.ElementAt(indexer), "1", Parent.GetNamespace() + d.Replace("[", "").Replace("]", ""));   
                LoopExpressions.Add(loopExp);
                indexer++;
            }
            return true;
        }

        // Surrounded code is written without extra indentation.
        public string Indent() => "";
        public string IndentBody() => "";

        /// <summary>
        /// Writes all loop headers, then the body, then the tails. Both headers and tails follow
        /// LoopExpressions order.
        /// </summary>
        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder) {
            string headers = String.Empty, tails = String.Empty;
            foreach (var loopExp in LoopExpressions) {
                headers += loopExp.CreateHeader();
                tails += loopExp.CreateTail();
            }
            strBuilder.Append(headers);
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append(tails);

        }

        /// <summary>
        /// Rewrites the string in place through ref, replacing every pattern match with
        /// ReplaceIndexedIdentifier.
        /// </summary>
        public void ApplyRegTest(ref String toApplyOn, Regex indexedIdentiferPattern) {
            toApplyOn = indexedIdentiferPattern.Replace(toApplyOn, ReplaceIndexedIdentifier);
        }

        /// <summary>
        /// Builds "i][j][k" from the loop indexers and inserts it just after the '[' of the first
        /// "[]". Example: two loops with i and j give "i][j", so "x[]" becomes "x[i][j]". One loop
        /// gives "x[i]", and no loops leave "x[]".
        /// </summary>
        public String ReplaceIndexedIdentifier(Match match) {
            var indexedIdentifier = String.Empty;
            for (var i = 0; i < LoopExpressions.Count; i++) {
                if (i == 0) {
                    indexedIdentifier += LoopExpressions[i].Indexer;
                    if (LoopExpressions.Count > 1)
                        indexedIdentifier += "]";
                }
                if (i > 0 && i < LoopExpressions.Count - 1)
                    indexedIdentifier = indexedIdentifier + "[" + LoopExpressions[i].Indexer + "]";
                if (i == LoopExpressions.Count - 1 && i > 0)
                    indexedIdentifier = indexedIdentifier + "[" + LoopExpressions[i].Indexer;
                
            }
            indexedIdentifier = Common.StringToCPP(indexedIdentifier);
            return match.Value.Insert(match.Value.IndexOf("[]") + 1, indexedIdentifier);
        }

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace() {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel() {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit() {
            return Parent.GetContainerProcessUnit();
        }

        /// <summary>
        /// The clone shares Parent and gets empty loops, so CreateLoopExpressions must run again
        /// for it.
        /// </summary>
        public SimpleAssignment Clone()
        {
            return new SimpleAssignment(this);
        }

        public override string ToString()
        {
            return String.Format("{0} = {1}", Symbol, Expression);
        }
    }
}
