/*
 * Wraps a typed identifier for the target of an assignment, together with the rules, expansion
 * exempts, namespace provider and optional loop surrounder it was built with. Two instances are
 * equal when their identifiers' symbols match, and the hash code is derived from the same symbol.
 */
using System.Collections.Generic;
using System.Linq;
using SumoModelTranslator20.Interfaces;
using SumoModelTranslator20.Utilities;
using Utl = SumoModelTranslator20.Utilities;

namespace SumoModelTranslator20 {

  /// <summary>
  /// Left hand side which might be an array
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class LeftHandSide : System.IEquatable<LeftHandSide> {
    public INamespaceProvider NamespaceProvider;
    public ICodeSurrounder CodeSurrounder;
    public TypedIdentifier TypedId { get; set; }
    public IList<string> ExpansionExempts = new List<string>();
    public IList<string> Rules = new List<string>();

    public LeftHandSide(string leftHandSide, ICodeSurrounder codeSurrounder, IList<string> rules, INamespaceProvider parent, VariableRole role, string unit = "") {

      TypedId = new TypedIdentifier(leftHandSide, rules, parent, role, unit);

      if (codeSurrounder != null) {
        CodeSurrounder = codeSurrounder;

        // When the surrounder already has loops, the identifier takes the dimension of the first
        // one.
        if (codeSurrounder.LoopExpressions.Any()) TypedId.Dimension = codeSurrounder.LoopExpressions.First().Dimension;
      }

      // Null rules keep the empty default lists instead of storing null.
      if (rules != null) {
        Rules = rules;
        ExpansionExempts = Common.GetExpansionExempts(Rules);
      }

      NamespaceProvider = parent;
    }
    
    /// <summary>
    /// A side without surrounder, typed by the given hints.
    /// </summary>
    public LeftHandSide(string leftHandSide, IList<string> typeHints, INamespaceProvider parent, VariableRole role)
      : this(leftHandSide, null, typeHints, parent, role) {
    }

    public override bool Equals(object obj) {
      if (obj == null) {
        return false;
      }
      // The exact runtime types must match, so a derived instance never equals a base instance
      // through this overload.
      if (GetType() != obj.GetType()) return false;

      return this.TypedId.Symbol == ((LeftHandSide)obj).TypedId.Symbol;
    }

    public override int GetHashCode() {
      return TypedId.Symbol.GetHashCode();
    }

    public bool Equals(LeftHandSide other) {
      if (other == null) return false;
      return this.TypedId.Symbol == other.TypedId.Symbol;
    }
  }
}
