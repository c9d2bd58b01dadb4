using System;
using System.Collections.Generic;
using System.Text;

namespace SumoModelTranslator20
{
    using SumoModelTranslator20.Interfaces;

    /// <summary>
    /// Method calls that do not assign to a variable, for example FunctionCall(ans) in the following rule 
    /// 
    /// Code | Expression |
    /// FunctionCall(ans);|  |
    /// | var x =  ans;
    /// </summary>
    /// <code>FunctionCall(ans);</code> 
    public class FunctionCall : ISortableModelCode
    {
        /// <summary>
        /// Model code of the assignment the call originates from
        /// </summary>
        private readonly ModelCode assignmentModelCode;
        private readonly string functionName;
        private readonly string[] functionParameters;

        /// <summary>
        /// Constructor for method without a return value; procedure, "FunctionCall(*args)"
        /// </summary>
        /// <param name="source"></param>
        /// <param name="name"></param>
        /// <param name="parameters"></param>
        public FunctionCall(SimpleAssignment source, string name, string[] parameters)
        {
            var assignmentModelCodeRole = SimpleAssignment.VarTypeFromCodeBlock(source.CodeLocation.Block);
            // Wraps the source assignment so identifier queries report the variables of the
            // originating rule.
            assignmentModelCode = new ModelCode(new LeftHandSide(source.Symbol, source, source.Rules, source, assignmentModelCodeRole, source.Unit), source.Expression, source.CodeLocation, source);
            functionName = name;
            functionParameters = parameters;
        }

        /// <summary>
        /// Constructor for method without a return value; procedure, "FunctionCall(*args)"
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameters"></param>
        public FunctionCall(string name, string[] parameters)
        {
            // Built without a source, assignmentModelCode stays null and the identifier getters
            // return empty lists.
            functionName = name;
            functionParameters = parameters;
        }

        public string GetLHSsymbol()
        {
            // A procedure call assigns nothing, so it has no left-hand symbol.
            return "";
        }

        public IList<TypedIdentifier> GetLHSIdentifiers()
        {
            if (assignmentModelCode == null)
            {
                return Utl.Empty<TypedIdentifier>.Elements;
            }

            return assignmentModelCode.GetLHSIdentifiers();
        }

        public IList<Identifier> GetRHSIdentifiers()
        {
            if (assignmentModelCode == null)
            {
                return Utl.Empty<Identifier>.Elements;
            }

            return assignmentModelCode.GetRHSIdentifiers();
        }

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            strBuilder.Append(ToString());
        }

        public void NormalizeCode()
        {
            // Implementation not needed because a function call can not be a events
        }

        /// <summary>
        /// Overrides ToString for "dummy output"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Parameters are emitted as given, comma-joined, e.g. name "F" with {"a","b"} gives
            // "F(a,b);\n". A null parameter array makes String.Join throw.
            return $"{functionName}({String.Join(",", functionParameters)});\n";
        }

        /// <summary>
        /// Never assigned in the shown code, so it keeps the enum default.
        /// </summary>
        public VariableRole Role { get; }

        public bool IsExtendable
        {
            get { return false; }
        }

        public bool IsCodeNestingExpression
        {
            get { return false; }
        }

        public CodeLocation CodeLocation { get; set; }

        public bool CanBeLoopbreaker
        {
            get { return false; }
        }

        public void ReplaceRightHandSideEquationVariable(string from, string to)
        {
            // Callers that rename variables must skip function calls or handle this exception.
            throw new NotSupportedException("Replacing right hand side variables is not supported for function calls");
        }
    }
}
