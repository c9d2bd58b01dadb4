#region Using Directives

using SumoModelTranslator20.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public abstract class StateVariableBase : ITypeInfoProvider, ICodeSurrounder, INamespaceProvider
    {

        #region Fields

        private string symbol = "";
        private IList<string> rules = new List<string>();
        private IList<string> arrayDimensionVariables = new List<string>();
        private IList<string> arrayDimensionValues = new List<string>();
        private IList<LoopExpression> loopExpressions = new List<LoopExpression>();

        #endregion

        #region Construction

        public StateVariableBase()
        {
            ValueType = ValueType.SCALAR;
            Damp = false;
        }

        #endregion

        #region Properties
        public string Symbol
        {
            get { return symbol; }
            // Commas are not valid in generated C++ identifiers, so they become underscores.
            set { symbol = value.Replace(",", "_"); }
        }

        public IList<string> Rules
        {
            get { return rules; }
            set
            {
                rules = value;
                arrayDimensionVariables = Common.GetArrayRules(value);

                // A rule list with no array rules leaves ValueType unchanged, so an earlier ARRAY
                // setting stays.
                if (arrayDimensionVariables.Any())
                {
                    ValueType = SumoModelTranslator20.ValueType.ARRAY;
                }
            }
        }

        public string Name { get; set; }

        public bool Damp { get; set; }

        public string ReplaceIndexedIdentifier(Match match)
        {
            string indexer = string.Empty;

            // The first indexer gets no leading "[" and the last gets no trailing "]", because the
            // brackets around the whole run come from the matched "[]".
            for (int i = 0; i < LoopExpressions.Count; i++)
            {
                if (i == 0)
                {
                    indexer += LoopExpressions[i].Indexer;
                    if (LoopExpressions.Count > 1)
                        indexer += "]";
                }

                if (i > 0 && i < LoopExpressions.Count - 1)
                    indexer = indexer + "[" + LoopExpressions[i].Indexer + "]";

                if (i == LoopExpressions.Count - 1 && i > 0)
                    indexer = indexer + "[" + LoopExpressions[i].Indexer;
            }


            indexer = Common.StringToCPP(indexer);

            // Fills the first "[]" in the match: the opening bracket is already there, so the
            // indexer supplies "i][j][k" and the match's own closing bracket finishes it, e.g.
            // three loops give "[i][j][k]".
            return match.Value.Insert(match.Value.IndexOf("[]") + 1, indexer);
        }

        public void ApplyRegTest(ref string toApplyOn, Regex indexedIdentiferPattern)
        {
            toApplyOn = indexedIdentiferPattern.Replace(toApplyOn, new MatchEvaluator(ReplaceIndexedIdentifier));
        }

        #endregion

        #region IVariableInfoProvider Implementations

        public DataType DataType
        {
            get { return DataType.REAL; }
        }

        public ValueType ValueType { get; private set; }

        public IList<string> ArrayDimensionVariables
        {
            get
            {
                // A scalar has no dimension variables, so an empty string stands in here.
                string firstDimension = arrayDimensionVariables.FirstOrDefault();
                if (firstDimension == null)
                    firstDimension = "";

                //If array dimension already contains a namespace representation "<PU name>_", don't add again.
                string nameSpace = Common.StringToCPP(GetNamespace());
                // An empty first dimension also counts as containing the namespace when the
                // namespace is empty, and then the dimensions are returned as they are.
                if (firstDimension.Contains(nameSpace))
                    return new List<string>(arrayDimensionVariables);

                return arrayDimensionVariables.Select(dimVar => nameSpace + dimVar).ToList();


            }
        }

        public IList<string> InitialDimensions
        {
            get
            {
                // The values are cached after the first lookup, so changes to the unit's
                // parameters made later are not picked up.
                if (arrayDimensionValues.Any()) return arrayDimensionValues;

                //Look for the array dimension variable values starting from the parent Process unit's parameters.
                ProcessUnit parentPU = Parent as ProcessUnit;

                if (parentPU == null)
                {
                    //The state variable could be part of a converted state group, in which case the parameters are stored in the converted 
                    //state group pu's access ProcessUnit.
                    parentPU = Parent.Parent as ProcessUnit;
                }


                if (parentPU == null)
                    throw new Exception("State variable " + symbol + " has no process unit.");

                // Pairs each dimension variable with every parameter entry of the unit and keeps
                // the value of the matching symbol, so values come out in dimension order; a
                // dimension with no matching parameter adds nothing, and one matched by several
                // parameters adds several values.
                arrayDimensionValues = arrayDimensionVariables.SelectMany(dimVar => parentPU.Parameters.ParameterEntries, (dimVar, paramInfo) => new { dimVar, paramInfo })
                       .SelectMany(a => a.paramInfo, (a, param) => new { a, param }).Where(a => a.param.Symbol == a.a.dimVar).Select(a => a.param.Value).ToList();

                return arrayDimensionValues;
            }

        }

        public int Level { get; private set; }

        #endregion

        #region Custom

        public IList<LoopExpression> LoopExpressions { get { return loopExpressions; } }

        public bool CreateLoopExpressions()
        {
            //Because a reference to a state variable of arbitrary dims in ODEs etc. are handled through create loopexpressions, then suppose
            //we push this array state variable out of the process unit, we want any future code to remap to the correct column, i.e. the array element forms a part
            //of the process units subset as well. This is saved here before exiting the method.

            if (LoopExpressions.Any()) return true;

            //We're going to need this a few times, grab it once and keep it. 
            IList<string> arrayRules = rules.Where(r => ModelCodeBase.ArrayRulePattern.IsMatch(r)).ToList();

            if (arrayRules.Count < 1) return false;  //something wrong with the rules.

            //Remove the first square bracket and the last square bracket.
            string rule = arrayRules[0].Replace("[", string.Empty).Trim();
            // The rule is assumed to be non-empty after removing "[", otherwise indexing its last
            // character throws.
            if (rule.ElementAt(rule.Length - 1).Equals(']'))
            {
                rule = rule.Remove(rule.Length - 1);  //removes the last ']'
            }

            // Every segment between brackets becomes one nested loop from "1" to the namespaced
            // dimension variable; _Indexers must hold at least as many names as there are
            // dimensions.
            List<string> indices = rule.Split(']').ToList();
            int indCtr = 0;
            foreach (string ind in indices)
            {
                LoopExpression loopExpression = new LoopExpression(
                StringConstants._Indexers.ElementAt(indCtr),
                "1", Parent.GetNamespace() + ind.Replace("[", "").Replace("]", ""));
                LoopExpressions.Add(loopExpression);
                indCtr++;
            }

            return true;
        }

        // Surrounded code is written without extra indentation.
        public string Indent() => "";
        public string IndentBody() => "";

        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            string precedingStatements = string.Empty;
            string consequentStatements = string.Empty;

            // Headers are collected in loop order and tails in the same order, so each tail is
            // expected to close one level without naming which.
            foreach (LoopExpression loopExp in LoopExpressions)
            {
                precedingStatements += loopExp.CreateHeader();
                consequentStatements += loopExp.CreateTail();
            }

            strBuilder.Append(precedingStatements);
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append(consequentStatements);

        }

        #endregion

        #region ITreeNode Members

        public INamespaceProvider Parent { get; set; }

        #endregion

        #region INamespaceProvider Members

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

        #endregion
    }
}
