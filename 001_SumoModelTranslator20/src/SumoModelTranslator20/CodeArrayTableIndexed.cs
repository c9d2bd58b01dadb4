/*
 * Represents a single column of a CodeArrayTable. CodeArrayTable uses it as the surrounder, rules
 * source and reindexer for that column's assignment. The constructor copies the table's Parent,
 * Symbol, location, headers, rows and rules, sharing the header and row lists, and then prefixes
 * the namespace onto non-numeric header parts. Surround wraps the code between the column's loop
 * header and tail. Reindex lowers numeric indexes by one and, for columns without a range,
 * subtracts one inside string indexes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20 {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CodeArrayTableIndexed : CodeArrayTable, ICodeSurrounder {
        public int ColumnIndex { get; private set; }

        public CodeArrayTableIndexed(CodeArrayTable codeArrayTable, int index)
        {
            //Copy all properties
            this.Parent = codeArrayTable.Parent;
            // Symbol and Rules go through their setters, so IsArray, the data type and the
            // dimension names are set on this instance.
            this.Symbol = codeArrayTable.Symbol;
            this.CodeLocation = codeArrayTable.CodeLocation;
            this.ExpressionHeaders = codeArrayTable.ExpressionHeaders;
            this.CodeArrayRows = codeArrayTable.CodeArrayRows;
            this.Rules = codeArrayTable.Rules;
            this.ColumnIndex = index;


            // ExpressionHeaders is the table's own list, so the prefixing changes the
            // LoopExpressions that the table and every later column view see.
            ApplyNamespacingToExpressionHeaders();
        }

        private void ApplyNamespacingToExpressionHeaders()
        {
            foreach (LoopExpression loopExpr in ExpressionHeaders)
            {
                if (loopExpr.From.Contains(GetNamespace()) ||
                    loopExpr.To.Contains(GetNamespace()) ||
                    loopExpr.Indexer.Contains(GetNamespace()))
                {
                    // This returns instead of continuing: the first header that already holds the
                    // namespace ends the whole pass. That stops a second column view from
                    // prefixing the shared headers again.
                    return;
                }

                int fromToNumber;
                // Numeric bounds stay as they are, so From "1" is kept, while From "n" becomes the
                // namespace followed by "n".
                if (!loopExpr.From.Equals(string.Empty) &&
                    !int.TryParse(loopExpr.From, out fromToNumber))
                {
                    loopExpr.From = GetNamespace() + loopExpr.From;
                }

                if (!loopExpr.To.Equals(string.Empty) &&
                    !int.TryParse(loopExpr.To, out fromToNumber))
                {
                    loopExpr.To = GetNamespace() + loopExpr.To;
                }

                int indexerNumber;
                // Only non-numeric indexers without a range are rewritten. Every identifier match
                // gets the namespace put in front of it.
                if (loopExpr.From.Equals(string.Empty) &&
                    loopExpr.To.Equals(string.Empty) &&
                    !int.TryParse(loopExpr.Indexer, out indexerNumber))
                {
                    Regex iPattern = ModelCodeBase.IdentifierPattern;
                    loopExpr.Indexer = iPattern.Replace(loopExpr.Indexer, ReplaceWithNamespacedIdentifier);
                }
            }
        }


        public string ReplaceWithNamespacedIdentifier(Match match)
        {
            return GetNamespace() + match.Value;
        }

        #region ICodeSurrounder

        public int Level { get; private set; }

        public IList<LoopExpression> LoopExpressions
        {
            get { return ExpressionHeaders; }
        }

        public bool CreateLoopExpressions()
        {
            // Loops are wanted only when the column has both From and To; a column with a bare
            // indexer returns false.
            LoopExpression column = ExpressionHeaders.ElementAt(ColumnIndex);
            if (column.From != "" && column.To != "")
            {
                return true;
            }


            return false;
        }

        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            LoopExpression column = ExpressionHeaders.ElementAt(ColumnIndex);

            strBuilder.Append(column.CreateHeader());
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append(column.CreateTail());
        }


        public string ReplaceIndexedIdentifier(Match match)
        {
            // Joins namespace plus indexer for every header, converts the result to C++ form and
            // inserts it between the brackets of the first "[]" in the match.
            string namespacedColIndexer = LoopExpressions.Aggregate(string.Empty, (current, loopexp) => current + (GetNamespace() + loopexp.Indexer));
            namespacedColIndexer = Common.StringToCPP(namespacedColIndexer);
            return match.Value.Insert(match.Value.IndexOf("[]") + 1, namespacedColIndexer);
        }

        #endregion ICodeSurrounder

        internal string GetIndexer()
        {
            return ExpressionHeaders.ElementAt(ColumnIndex).Indexer;
        }

        internal string Reindex(string rightHandSide)
        {
            // Numeric indexes shift down by one, so "[3]" becomes "[2]". This happens only when
            // the column's indexer is itself an integer; otherwise the match is left unchanged.
            string result = ModelCodeBase.ArrayNumberIndexerPattern.Replace(rightHandSide, ReplaceNumericIndexer);

            if (ExpressionHeaders[ColumnIndex].From.Equals(string.Empty))
            {
                // For a column with no range, "[i]" becomes "[i-1]".
                result = ModelCodeBase.ArrayStringIndexerPattern.Replace(result, ReplaceStringIndexer);
            }

            return result;
        }

        public string ReplaceNumericIndexer(Match match)
        {
            int numberIndexer, columnIndexer;
            if (int.TryParse(match.Value.Replace('[', ' ').Replace(']', ' '), out numberIndexer) &&
                int.TryParse(LoopExpressions[ColumnIndex].Indexer, out columnIndexer))
            {
                return "[" + (numberIndexer - 1).ToString() + "]";
            }
            return match.Value;
        }

        public string ReplaceStringIndexer(Match match)
        {
            string matchStr = match.Value;

            int bracketIndex = match.Value.IndexOf("]");
            if (bracketIndex > -1)
            {
                matchStr = matchStr.Insert(bracketIndex, "-1");
            }

            return matchStr;
        }

        public string Indent()
        {
            throw new System.NotSupportedException();
        }

        public string IndentBody()
        {
            throw new System.NotSupportedException();
        }
    }
}
