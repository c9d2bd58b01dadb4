/*
 * Classifies code lines as derivatives or as integrated or accumulated state variables, then
 * generates the extra code that accumulated states need. The constructor gathers the known state
 * variables once. AddDerivative, AddNonExpandable and AddExpandable register lines under their
 * symbol with trailing brackets removed, and Execute must run after all registration. Execute
 * pairs each derivative "d<X>_dt" with the lines of "<X>" in the same namespace. It marks plain
 * states "sv" and, for accumulated ones, appends a saved-derivative line and an update line to the
 * caller's list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ProcessCodeLexer.Constants;
using ProcessCodeReader;
using Utl;
using static ProcessCodeLexer.Constants.Expansion;

namespace ProcessCodeLexer
{
    public class StateVariableCalculator : IProcessStateVariable
    {
        /// <summary>
        /// Lines registered as integrated or accumulated, grouped by scalar symbol. Several lines
        /// may share one symbol.
        /// </summary>
        readonly Dictionary<string, List<SumoCode>> integrated = new Dictionary<string, List<SumoCode>>();
        readonly Dictionary<string, SumoCode> derivatives      = new Dictionary<string, SumoCode>();
        readonly Dictionary<string, SumoCode> stateVariables   = new Dictionary<string, SumoCode>();

        /// <summary>
        /// Keys overwrite on duplicates. The process unit's lines are added last, so they replace a
        /// model Components line with the same scalar symbol.
        /// </summary>
        public StateVariableCalculator(IEnumerable<SumoCode> processUnitSVs, ExpansionSource model)
        {
            List<SumoCode> list = model.Get()
                .GetCode(ComponentsSheet)
                .Where(cl => cl.GetProperty("Handling") == Constants.Rule.HandlingIntegrated).ToList();
            list.AddRange(processUnitSVs);
            list.ForEach(cl => this.stateVariables[ScalarSymbol(cl)] = cl);
        }

        public bool AddDerivative(SumoCode codeLine)
        {
            string info = ScalarSymbol(codeLine);
            if (!info.EndsWith("_dt")) return false;

            // Besides ending in "_dt", the symbol must contain a "d" with at least one character
            // between it and "_dt", so "d_dt" is rejected.
            if (!RegexDerivativeParts.Match(info).Success) return false;
            codeLine.SetProperty(VariableRole, SumoVariableRoles.Derivative);
            // Registering a later line with the same symbol replaces the earlier derivative.
            derivatives[info] = codeLine;
            // Derivatives are given the symbolic limits -BigNumber and BigNumber, which overwrites
            // any limits already on the line.
            codeLine.SetProperty("Low limit",  "-BigNumber");
            codeLine.SetProperty("High limit", "BigNumber");
            return true;
        }

        public bool AddNonExpandable(SumoCode codeLine)
        {
            string info = ScalarSymbol(codeLine);
            // Only symbols known from the constructor are accepted. The known line fills in every
            // non-tag property that the new line lacks.
            if (!stateVariables.TryGetValue(info, out SumoCode foundLine)) return false;

            foreach (string name in foundLine.PropertyNames.Except(codeLine.PropertyNames).ToList().Where(p=>!p.IsTag()))
                codeLine.SetProperty(name, foundLine.GetProperty(name));
            // The role follows the known line's Handling. If it is neither Integrated nor
            // Accumulated, no role is set here, but the line is still registered.
            if (foundLine.GetProperty("Handling") == Constants.Rule.HandlingIntegrated)
                codeLine.SetProperty(VariableRole, SumoVariableRoles.SystemState); 
            else if (foundLine.GetProperty("Handling") == Constants.Rule.HandlingAccumulated)
                codeLine.SetProperty(VariableRole, SumoVariableRoles.AccumulatedStateVariable); 
            if (!integrated.ContainsKey(info))
                integrated[info] = new List<SumoCode>();
            integrated[info].Add(codeLine);
            return true;
        }

        public bool AddExpandable(SumoCode codeLine)
        {
            string info = ScalarSymbol(codeLine);
            // Unlike AddNonExpandable, this reads the line's own Handling. Anything other than
            // Integrated or Accumulated is rejected and left unregistered.
            if (codeLine.GetProperty("Handling") == Constants.Rule.HandlingIntegrated)
                codeLine.SetProperty(VariableRole, SumoVariableRoles.SystemState); 
            else if (codeLine.GetProperty("Handling") == Constants.Rule.HandlingAccumulated)
                codeLine.SetProperty(VariableRole, SumoVariableRoles.AccumulatedStateVariable); 
            else return false;

            if (!integrated.ContainsKey(info))
                integrated[info] = new List<SumoCode>();
            integrated[info].Add(codeLine);
            return true;
        }

        public void Execute(List<SumoCode> codelineAccumulator)
        {
            foreach (string info in derivatives.Keys)
            {
                Match match = RegexDerivativeParts.Match(info);
                // A derivative key that does not split into d…_dt is skipped.
                string svSymbol = match.Success ? match.Groups[2].Value : "";
                if (string.IsNullOrEmpty(svSymbol)) continue;

                // The derivative's namespace is put back in front, e.g. "R1..dV_dt" gives "R1..V",
                // which matches how state lines were keyed.
                Match nsMatch = RegexNamespace.Match(info);
                if (nsMatch.Success)
                    svSymbol = nsMatch.Value + svSymbol;
                // A derivative without a registered state of the same name produces no code.
                if (!integrated.TryGetValue(svSymbol, out var sharedVariables)) continue;

                foreach (SumoCode sv in sharedVariables)
                    if (sv.GetProperty(VariableRole) == SumoVariableRoles.AccumulatedStateVariable)
                    {
                        // Each accumulated state line switches the derivative's role to "adt" and
                        // yields two lines. For "R1..dV_dt" and state "R1..V", before
                        // preprocessing, these are "saved_R1..dV_dt" with Expression "R1..dV_dt",
                        // and a clone of the state with Expression
                        // "R1..V+saved_R1..dV_dt*ActualStep/cs_d".
                        SumoCode adt = derivatives[info];
                        adt.SetProperty(VariableRole, SumoVariableRoles.AccumulatedDerivative);
                        SumoCode saveDerivative = adt.Clone();
                        saveDerivative.SetProperty("$info", "Codelocation(SaveAccumulated)");
                        var derivativeSymbol = info;
                        // If the derivative's own Symbol carries "[]", the saved symbol and its
                        // Expression keep the array marker, e.g. "saved_R1..dV_dt[]".
                        if (saveDerivative.GetProperty("Symbol").Contains(ArrayNotation))
                            // We talk about a derivative in an ND array
                            derivativeSymbol = info + ArrayNotation;
                        string savedDerivative = "saved_"+ derivativeSymbol;
                        saveDerivative.SetProperty("Symbol", savedDerivative);
                        saveDerivative.SetProperty("Expression", derivativeSymbol);
                        saveDerivative.SetProperty(VariableRole, SumoVariableRoles.SystemState); 
                        SumoCode add = sv.Clone();
                        add.SetProperty("$info", "Codelocation(Accumulated)");
                        var expr = add.GetProperty("Symbol");
                        expr += $"+{savedDerivative}*ActualStep/cs_d";
                        add.SetProperty("Expression", expr);
                        // Both new lines pass their Symbol and Expression through the default
                        // preprocessor before being appended, with the saved-derivative line
                        // first.
                        var simplePreprocessor = SimplePreprocessor.Default;
                        saveDerivative.SetProperty("Symbol", simplePreprocessor.Replace(saveDerivative.GetProperty("Symbol")));
                        saveDerivative.SetProperty("Expression", simplePreprocessor.Replace(saveDerivative.GetProperty("Expression")));
                        add.SetProperty("Symbol", simplePreprocessor.Replace(add.GetProperty("Symbol")));
                        add.SetProperty("Expression", simplePreprocessor.Replace(add.GetProperty("Expression")));
                        codelineAccumulator.Add(saveDerivative);
                        codelineAccumulator.Add(add);
                    }
                    else
                        sv.SetProperty(VariableRole, SumoVariableRoles.StateVariable);
            }
        }

        /// <summary>
        /// Returns Symbol with trailing '[' and ']' characters removed. A missing Symbol yields "",
        /// which is then used as a key like any other.
        /// </summary>
        static string ScalarSymbol(SumoCode codeLine)
        {
            return (codeLine.GetProperty("Symbol"))?.TrimEnd(ArrayNotationChars) ?? "";
        }
    }
}
