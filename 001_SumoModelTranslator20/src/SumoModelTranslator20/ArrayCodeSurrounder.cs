/*
 * A surrounder that adds nothing around the code. Surround writes the model code's C++ text into
 * the builder with no loop header or tail. LoopExpressions hands out a new empty list on each
 * read, and CreateLoopExpressions always reports true. CodeArrayTable uses it as the surrounder of
 * the block holding one table's per-column assignments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class ArrayCodeSurrounder : ICodeSurrounder
    {
        public int Level { get; private set; }

        #region ICodeSurroundable

        public IList<LoopExpression> LoopExpressions
        {
            get
            {
                return new List<LoopExpression>();
            }
        }

        public bool CreateLoopExpressions()
        {
            return true;
        }

        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            modelCode.ToCPPString(ref strBuilder);
        }

        /// <summary>
        /// True when some loop expression has empty From and To and the indexer "0", meaning a bare
        /// element-zero index with no range.
        /// </summary>
        private bool DefinesFirstElementCalculation(IEnumerable<LoopExpression> iList)
        {
            return iList.Any(le => le.From == string.Empty && le.To == string.Empty && le.Indexer == "0");
        }

        #endregion ICodeSurroundable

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
