/*
 * Carries a block of hand-written C++ together with the identifiers it reads and writes, so it can
 * be ordered with the other model code. The first call to GetLHSIdentifiers or GetRHSIdentifiers
 * prefixes each identifier symbol with the parent namespace, once only. NormalizeCode puts the
 * C++-safe namespace in place of NAMESPACE__, and ToCPPString writes the block inside braces
 * between marker comments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]

    public class CppCode : ISortableModelCode, INamespaceProvider
    {
        public string Code = string.Empty;
        public IList<TypedIdentifier> LHSIdentifiers = new List<TypedIdentifier>();
        public IList<TypedIdentifier> RHSIdentifiers = new List<TypedIdentifier>();
        private bool _nameSpacingApplied;

        public string GetLHSsymbol()
        {
            return "";
        }

        /// <summary>
        /// Marks name spacing as done, so identifiers added here, and any already in the lists, are
        /// never prefixed.
        /// </summary>
        public void AddInput(TypedIdentifier input)
        {
            _nameSpacingApplied = true;
            RHSIdentifiers.Add(input);
        }

        public void AddOutput(TypedIdentifier output)
        {
            _nameSpacingApplied = true;
            LHSIdentifiers.Add(output);
        }

        /// <summary>
        /// Runs at most once. The identifiers are rebuilt rather than renamed, each with the
        /// namespace before its symbol, role SystemState and an empty last argument.
        /// </summary>
        private void ApplyNameSpacing()
        {
            if (_nameSpacingApplied) return;
            var rhsids = RHSIdentifiers.ToList();
            var lhsids = LHSIdentifiers.ToList();
            RHSIdentifiers.Clear();
            LHSIdentifiers.Clear();
            foreach (TypedIdentifier id in rhsids)
            {
                RHSIdentifiers.Add(new TypedIdentifier(GetNamespace()+id.Symbol, id.Rules, id.Parent, VariableRole.SystemState, string.Empty));
            }

            foreach (TypedIdentifier id in lhsids)
            {
                LHSIdentifiers.Add(new TypedIdentifier(GetNamespace()+id.Symbol, id.Rules, id.Parent, VariableRole.SystemState, string.Empty));
            }
            _nameSpacingApplied = true;
        }

        public IList<TypedIdentifier> GetLHSIdentifiers()
        {
            ApplyNameSpacing();
            return LHSIdentifiers;
        }

        /// <summary>
        /// A new list is returned on each call; adding to it does not change RHSIdentifiers.
        /// </summary>
        public IList<Identifier> GetRHSIdentifiers()
        {
            ApplyNameSpacing();
            return RHSIdentifiers.Cast<Identifier>().ToList();
        }

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            strBuilder.Append("// cpp block start");
            strBuilder.Append("\n");
            // Leading and trailing newlines of Code are trimmed so the braces sit on their own
            // lines.
            string codeWithEnclosingBraces = "{\n" + Code.Trim('\n') + "\n}";
            strBuilder.Append(codeWithEnclosingBraces);
            strBuilder.Append("\n");
            strBuilder.Append("// cpp block end");
            strBuilder.Append("\n");
        }

        /// <summary>
        /// Example: with namespace "PU1.Reactor" every NAMESPACE__ becomes "PU1_Reactor".
        /// </summary>
        public void NormalizeCode()
        {
            Code = Code.Replace("NAMESPACE__", Common.StringToCPP(GetNamespace()));
        }

        #region ISortableModelCode Members

        public bool IsExtendable
        {
            get { return false; }
        }

        public bool IsCodeNestingExpression
        {
            get { return false; }
        }

        #endregion

        #region ICodeLocator Members

        public CodeLocation CodeLocation { get; set; }

        #endregion

        #region INamespace Members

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

        public bool CanBeLoopbreaker { get { return false; } }

        /// <summary>
        /// Cpp code is not harmed when it is interrupted by weak pairs
        /// </summary>
        public void ReplaceRightHandSideEquationVariable(string from, string to)
        {
        }

        #endregion
    }
}
