/*
 * Describes a real-valued species that becomes an array once rules are assigned, and builds the
 * C++ for loops that wrap code writing it. Assigning Rules extracts the dimension variables and
 * switches ValueType to ARRAY. CreateLoopExpressions later turns the first array rule into one
 * LoopExpression per dimension, and Surround wraps generated code in their headers and tails.
 * Namespace, container and dimension lookups go through Parent, which must be set first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SumoModelTranslator20.Interfaces;
using SumoModelTranslator20.Utilities;
using Utl = SumoModelTranslator20.Utilities;

namespace SumoModelTranslator20 {

  /// <summary>
  /// Class that manages a list of ion concentrations
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class IonicSpecies : ITypeInfoProvider, ICodeSurrounder, INamespaceProvider, IModelCodeProvider {

    public string Symbol {
      get { return _Symbol; }
      // Commas are replaced by underscores, so "Ca,2" becomes "Ca_2"; a null value throws.
      set { _Symbol = value.Replace(",", "_"); }
    }

    public string Name { get; set; }
    public string Unit { get; set; }

    public IList<string> Rules {
      get { return _rules; }
      // Any assignment, even of an empty list, marks the species as an array and recomputes the
      // dimension variables from the new rules.
      set {
        _rules = value;
        ValueType = ValueType.ARRAY;
        _arrayDimensionVariables = Common.GetArrayRules(Rules);
      }
    }

    public string Expression { get; set; }
    public string Comment { get; set; }

    private string _Symbol = string.Empty;

    private IList<string> _arrayDimensionVariables = new List<string>();
    private IList<string> _rules = new List<string>();

    public IonicSpecies()
    {
      LoopExpressions = new List<LoopExpression>();
      this.ValueType = ValueType.SCALAR;
    }

    public DataType DataType
    {
      get { return DataType.REAL; }
    }

    public ValueType ValueType { get; private set; }

    /// <summary>
    /// Returns the dimension variables prefixed with the C++ namespace, or as they are when the
    /// first one already contains that namespace.
    /// </summary>
    public IList<string> ArrayDimensionVariables
    {
      get
      {
        IList<string> retVal = new List<string>();
        // Only the first entry is checked. If it lacks the namespace, every entry is prefixed;
        // otherwise all entries are returned unchanged in a new list.
        if (_arrayDimensionVariables.Count > 0 && 
             !_arrayDimensionVariables[0].Contains(Common.StringToCPP(GetNamespace())))
        {
          for (int i = 0; i < _arrayDimensionVariables.Count; i++)
          {
            retVal.Add(Common.StringToCPP(GetNamespace()) + _arrayDimensionVariables[i]);
          }
        }
        else
        {
          retVal = new List<string>(_arrayDimensionVariables);
        }
        return retVal;
      }
    }

    public IList<string> InitialDimensions {
      get {
        IList<string> results = new List<string>();
        // For each dimension variable, every parameter collection of the owning process unit
        // (Parent.Parent) is searched and the first match's Value is added. A symbol found in two
        // collections yields two values, and one found nowhere yields none.
        foreach (string var in _arrayDimensionVariables) {

          foreach (ParentedInfoTypeList<Parameter> paramCollection in (Parent.Parent as ProcessUnit).Parameters.ParameterEntries)
          {
            Parameter p = paramCollection.FirstOrDefault(p2 => p2.Symbol.Equals(var));
            if (p != null)
            {
              results.Add(p.Value);
            }
          }
        }

        return results;
      }
    }

    public int Level { get; private set; }


    public IList<LoopExpression> LoopExpressions { get; private set; }

    /// <summary>
    /// This function is called from the rule manager.
    /// </summary>
    /// <returns>
    /// True if loop expressions where created from the rules, flase otherwise.
    /// </returns>
    public bool CreateLoopExpressions()
    {
      // Loops that are already built are kept, so repeated calls don't add duplicates.
      if (LoopExpressions.Any()) return true;

      var arrayRules = _rules.Where(r => ModelCodeBase.ArrayRulePattern.IsMatch(r)).ToList();

      if(arrayRules.Count < 1) return false;

        // Worked example: "[n][m]" loses its opening brackets to give "n]m]". The trailing bracket
        // is then cut, leaving "n]m", and splitting on "]" yields the dimensions n and m.
        string strRule = arrayRules[0].Replace("[", string.Empty).Trim();

        if (strRule.ElementAt(strRule.Length - 1).Equals(']'))
        {
          strRule = strRule.Remove(strRule.Length - 1);
        }

        List<string> rulesList = strRule.Split(']').ToList();
        int i = 0;

        foreach (string rule in rulesList)
        {
          // Each dimension gets the i-th indexer from StringConstants._Indexers and runs from 1 to
          // the namespaced dimension. LoopExpression converts both bounds to zero-based values.
          LoopExpression expr =
            new LoopExpression(
              StringConstants._Indexers.ElementAt(i),
              "1",
              Parent.GetNamespace() +
              rule.Replace("[", "").Replace("]", ""));

          LoopExpressions.Add(expr);
          i++;
        }

      return true;
    }

    // Surrounded code is written without extra indentation.
    public string Indent() => "";
    public string IndentBody() => "";

    /// <summary>
    /// This function will be called from the surround function with all required loop expressions direct in leftHandside in correct order (outer to inner)!
    /// </summary>
    /// <param name="modelCode"></param>
    /// <param name="strBuilder"></param>
    public void Surround(SumoModelTranslator20.Interfaces.ISortableModelCode modelCode, ref StringBuilder strBuilder)
    {
      string head = string.Empty;
      string tail = string.Empty;

      // All headers come before the code and all tails after it, so the loops nest with the first
      // expression outermost. The tails are identical text, so their order doesn't matter.
      foreach (LoopExpression expr in LoopExpressions)
      {
        head += expr.CreateHeader();
        tail += expr.CreateTail();
      }

      strBuilder.Append(head);
      modelCode.ToCPPString(ref strBuilder);
      strBuilder.Append(tail);
    }

    public INamespaceProvider Parent { get; set; }


    #region IModel code impelemntation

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

    public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
    {
    }

    #endregion
  }

}
