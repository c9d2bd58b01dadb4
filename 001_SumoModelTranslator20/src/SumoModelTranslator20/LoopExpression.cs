/*
 * Represents one C++ for loop whose indexer and bounds are given 1-based and stored 0-based. The
 * constructor lowers numbers by one and appends "-1" to symbolic values. CreateHeader and
 * CreateTail then emit the opening and closing text, which a surrounder places around generated
 * code; each tail closes one header's brace.
 */
using System;
using System.Text;
using SumoModelTranslator20.Utilities;

namespace SumoModelTranslator20 {
  /// <summary>
  /// helper class to create loop expressions on the fly
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class LoopExpression {
    private string indexer;

    public LoopExpression(string indexer, string from, string to) {

      Step = "+1";

      // An empty indexer is rejected before any conversion.
      if (string.IsNullOrEmpty(indexer))
      {
        throw new Utl.GUIFriendlyException("Missing array index in Expression.", "@ERROR_SMT_MISSINGARRAYINDEXINEXPR",
                                           Utl.ExceptionSource.ProcessCode);
      }

      Indexer = indexer;

      From = from;
      To = to;

      int intVal;
      // For example, indexer "3" becomes "2". A symbolic indexer such as "k" becomes "k-1" only
      // when both bounds are empty, and in that branch from and to must not be null.
      if (int.TryParse(Indexer, out intVal))
      {
        Indexer = (intVal - 1).ToString();
      }
      else if (From.Equals(string.Empty) && To.Equals(string.Empty))
      {
        Indexer = Indexer + "-1";
      }

      if (!string.IsNullOrEmpty(From))
      {
        // For example, from "1" becomes "0" and to "N" becomes "N-1".
        From = int.TryParse(From, out intVal) ? (intVal - 1).ToString() : From + "-1";
      }

      if (!string.IsNullOrEmpty(To))
      {
        To = int.TryParse(To, out intVal) ? (intVal - 1).ToString() : To + "-1";
      }
    }


    public string Step {
      get;
      set;
    }

    /// <summary>
    /// Indexer in the sense of a variable in the loop expression. Such as i in for(int i = 0; i < numVar; ++i)
    /// </summary>
    public string Indexer {
      get {
        return indexer;
      }
      set {
        indexer = value;
        CPPIndexer = Common.StringToCPP(value);
      }
    }


    public string CPPIndexer {
      get;
      private set;
    }

    public string From { get; set; }

    public string To { get; set; }

    public string Dimension { get; set; }


    /// <summary>
    /// Creates head of the loop expression 
    /// </summary>
    public string CreateHeader() {
      StringBuilder strGen = new StringBuilder();
      strGen.AppendLine("//LOOP BEGIN");
      strGen.AppendLine("//loop header begin");
      strGen.Append("for ");
      var indexer = Indexer;
      var from = Common.StringToCPP(From);
      var to = Common.StringToCPP(To);
      // A Step starting with '-' counts down using ">=", and any other Step counts up using "<=";
      // Step must not be empty. The bounds are inclusive because the constructor already
      // subtracted one, so from "1" to "N" gives "for (int i = 0; i <= N-1; i = i+1) {" once the
      // bounds pass through Common.StringToCPP.
      var eqStr = Step[0] == '-' ? ">=" : "<=";
      strGen.AppendLine(string.Format("(int {0} = {1}; {0} {4} {2}; {0} = {0}{3}) {{", indexer,
                                                                                 from, to, Step, eqStr));
      strGen.AppendLine("//loop header end");
      strGen.AppendLine("\t//loop body begin");
      strGen.Append("\t");
      return strGen.ToString();
    }

    /// <summary>
    /// Creates tail of the loop expression 
    /// </summary>
    public string CreateTail() {

      StringBuilder strGen = new StringBuilder();
      strGen.AppendLine("\t//loop body end");
      strGen.AppendLine("//loop tail begin");
      strGen.AppendLine("}");
      strGen.AppendLine("//loop tail end");
      strGen.AppendLine("//LOOP END");
      strGen.AppendLine();
      return strGen.ToString();
    }
  }
}
