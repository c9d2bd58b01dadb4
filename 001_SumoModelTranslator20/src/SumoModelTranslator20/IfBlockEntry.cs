/*
 * One branch of an if block: an operator, a condition, a nesting level, and either plain
 * assignments or array code rows. Setting the condition trims it, converts each identifier to C++
 * form, records the identifiers apart from "E" in any case and "pow", and collects the texts of
 * its double-quoted literals. When the code is written, Surround puts the operator, the condition
 * and braces around the entry's code.
 */
using System;
using System.Collections.Generic;
using SumoModelTranslator20.Interfaces;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class IfBlockEntry : INamespaceProvider, ICodeSurrounder
    {
        private string _condition;
        /// <summary>
        /// Filled as a side effect of the Condition setter through ReplaceWithCPPString.
        /// </summary>
        private readonly IList<string> _conditionalIdentifiers;

        public IfBlockEntry()
        {
            ListOfStringValues = new List<string>();
            ConditionalCodes = new ParentedList<SimpleAssignment>(this);
            ConditionalArrayCodes = new ParentedList<CodeArrayRow>(this);
            _conditionalIdentifiers = new List<string>();
            Operator = string.Empty;
            Condition = string.Empty;
        }
        public string Operator { get; set; }
        public int Level { get; set; }

        public string Condition
        {
            get
            {
                return _condition;
            }
            set
            {
                // Clearing first keeps only the identifiers of the latest condition, since each
                // regex match appends to the list.
                _conditionalIdentifiers.Clear();
                _condition = value;
                _condition = _condition.Trim();
                _condition = ModelCodeBase.IdentifierPattern.Replace(_condition, ReplaceWithCPPString);
                ListOfStringValues.Clear();
                // Literals are taken from the converted condition: a quoted run such as "\" on \""
                // is stored as "on".
                foreach (Match match in Regex.Matches(_condition, "\"[^\"]*\""))
                {
                    ListOfStringValues.Add(match.Value.Trim().Replace("\"", string.Empty).Trim());
                }

            }
        }
        public IList<string> ListOfStringValues { get; set; }

        /// <summary>
        /// "E" in any case and "pow" are still converted but are not recorded as identifiers.
        /// </summary>
        public string ReplaceWithCPPString(Match match)
        {
            if (match.Value.ToUpper() != "E" && match.Value != "pow")
            {
                _conditionalIdentifiers.Add(match.Value);
            }
            return Common.StringToCPP(match.Value);
        }

        public ParentedList<SimpleAssignment> ConditionalCodes { get; set; }
        public ParentedList<CodeArrayRow> ConditionalArrayCodes { get; set; }

        #region INamespaceProvider Members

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

        #endregion

        #region ICodeSurrounder Members

        public IList<LoopExpression> LoopExpressions { get { return new List<LoopExpression>(); } }

        /// <summary>
        /// True only when the operator is non-empty; an entry without one reports no surrounding.
        /// </summary>
        public bool CreateLoopExpressions()
        {
            return Operator != "";
        }

        // Surrounded code is written without extra indentation.
        public string Indent() => "";
        public string IndentBody() => "";

        /// <summary>
        /// Example: operator "else if" with condition "a &gt; b" writes "else if a &gt; b", a
        /// newline, "{", the code, then "}". An "else" entry with an empty condition writes "else "
        /// before the brace.
        /// </summary>
        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            strBuilder.Append(Operator);
            strBuilder.Append(" ");
            strBuilder.Append(Condition);
            strBuilder.Append("\n");
            strBuilder.Append("{");
            strBuilder.Append("\n");
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append("}");
            strBuilder.Append("\n");

        }
        #endregion
        /// <summary>
        /// Creates one Identifier per recorded string, in order of appearance, keeping duplicates.
        /// </summary>
        internal IEnumerable<Identifier> GetConditionalIdentifiers()
        {
            IList<Identifier> identifiers = new List<Identifier>();
            foreach (string idString in _conditionalIdentifiers)
            {
                identifiers.Add(new Identifier(idString));
            }
            return identifiers;
        }
    }
}
