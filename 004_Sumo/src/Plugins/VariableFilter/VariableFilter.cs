/*
 * Describes what the filter form offers. A FilterType names a target, lists its operators and
 * builds filters. An OperatorType gives a display name and whether a value is needed, which is
 * true unless a subclass changes it.
 */
using Sumo.Engine;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.Plugins.VariableFilter
{
    abstract class FilterType
    {
        public string Target { get; protected set; }
        public List<OperatorType> Operators { get; private set; }
        public abstract IFilter CreateFilter(OperatorType type, string value, bool include);

        public FilterType()
        {
            Operators = new List<OperatorType>();
        }
    }

    class OperatorType
    {
        public string OperatorName { get; protected set; }
        public bool NeedValue { get; protected set; }

        public OperatorType()
        {
            NeedValue = true;
        }
    }
}
