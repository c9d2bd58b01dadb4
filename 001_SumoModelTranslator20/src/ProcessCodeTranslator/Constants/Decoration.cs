/*
 * Holds the fixed names, separators and namespace prefixes that decorate translated code, plus
 * shared regular expressions for array notation and the default loop index names.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProcessCodeTranslator.Constants
{
    public class Decoration
    {
        public const string PortIn = "in";
        public const string PortOut = "out";
        public const string FunctionName = "FnName";
        public const string PureFunction = "Pure";
        public const string CppSeparator = "__";
	    public const string NamespaceSeparator = ".."; 
        public const string SumoName = "Sumo";
        public const string DefaultNamespace = "Sumo__";
        public const string ConstantNamespace = "Sumo__Constant__";
        public const string Parent = "Parent";
        public const string Root = "Root";
        public const string CppNamespace = "NAMESPACE__";
        public const string NamespaceProperty = "$ns";
        public const string ProcessUnitProperty = "$pu";
        public const string PipeNameProperty = "$pipe";

        /// <summary>
        /// Matches a dot only when no digit follows, so decimal points such as "1.5" are never
        /// matched.
        /// </summary>
        public static Regex RegexPostProcess = new Regex(@"\.(?!\d)", RegexOptions.Compiled);
        /// <summary>
        /// Group 2 is the text after "Expression" or "Default" and the whitespace after it;
        /// ExtractArrayExpression reads it as a loop start bound.
        /// </summary>
        public static Regex RegexArrayExpression = new Regex(@"((?:Expression|Default)\s+)(.+)", RegexOptions.Compiled);
        /// <summary>
        /// Matches each identifier; ToArrayModelCode replaces every match in a loop bound with the
        /// full indexer string.
        /// </summary>
        public static Regex RegexArraySizeVariable = new Regex(@"[a-zA-Z]\w*", RegexOptions.Compiled);

        /// <summary>
        /// ForLoopSurrounder.Create takes First() of this set as the index symbol when none is
        /// given.
        /// </summary>
        public static HashSet<string> RunningIndexers = new HashSet<string>() { "i", "j" };


    }
}
