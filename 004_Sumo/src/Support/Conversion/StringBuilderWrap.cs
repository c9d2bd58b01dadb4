using System.Text;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// An IStringBuilder over a StringBuilder in memory.
    /// </summary>
    class StringBuilderWrap : IStringBuilder
    {
        private readonly StringBuilder _sb = new StringBuilder();

        public void Append(string str)
        {
            _sb.Append(str);
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }
}
