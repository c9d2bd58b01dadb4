/*
 * One table row: cell text keyed by FillingColumn object, matched by reference since no equality
 * is overridden.
 */
using System.Collections.Generic;
namespace Sumo.Support.Reporting
{
    internal class FillingRow
    {
        public Dictionary<FillingColumn, string> Cells { get; private set; }

        public FillingRow()
        {
            Cells = new Dictionary<FillingColumn, string>();
        }
    }
}
