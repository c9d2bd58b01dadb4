/*
 * Holds a table's header and its list of code lines of type T. GetCodeLines hands out copies made
 * through each line's Clone, while GetLightCodeLines returns the stored list itself, so changes to
 * those items reach the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utl;

namespace ProcessCodeReader
{
    public class SumoTableOf<T> where T : IProvideSumoProperty<string>, IClone<T>, new()
    {
        /// <summary>
        ///     There are Header and CodeLines
        /// </summary>
        public IProvideSumoProperty<string> Header
        {
            get { return this.header; }
        }

        /// <summary>
        ///  Create a clone of codelines.
        /// </summary>
        /// <returns></returns>
        public IList<T> GetCodeLines()
        {
            // Every call clones every line, so the cost grows with the table's size.
            return this.codeLines.Select(cl => cl.Clone()).ToList();
        }

        /// <summary>
        ///  更轻量的调用，在下面的场合使用： 只读，临时使用（一会儿就销毁）
        /// </summary>
        public IEnumerable<T> GetLightCodeLines()
        {
            return this.codeLines;
        }

        public void SetCodeLines(IEnumerable<T> codeLines)
        {
            // ToList takes a snapshot, so a lazy query runs once here and later changes to its
            // source are not seen.
            this.codeLines = codeLines.ToList();
        }

        /// <summary>
        /// A null filter keeps all lines, the same as the one-argument overload.
        /// </summary>
        public void SetCodeLines(IEnumerable<T> codeLines, Func<T, bool> filter)
        {
            if (filter == null)
            {
                this.codeLines = codeLines.ToList();
            }
            else
            {
                this.codeLines = codeLines.Where(filter).ToList();
            }
        }

        protected IProvideSumoProperty<string> header = new CodeQueryFilter();

        protected IList<T> codeLines = Empty<T>.Elements;

    }

    public class SumoTable : SumoTableOf<SumoCode>
    {

    }

}
