/*
 * Collects the tokens used when rewriting Sumo expressions into C++, together with the names of
 * the code blocks and sections that generated code is placed in.
 */
namespace ProcessCodeTranslator.Constants
{
    public class Translation
    {
        public const string DefaultRoot = "Root";
        public static string Plantwide = "$plantwide";
        public static string PlantwideNamespace = "$pwns";
        public static string OverwrittenParam = "$owp";
        /// <summary>
        /// Sumo separates function arguments with ';', while C++ output uses the ',' below.
        /// </summary>
        public const char SumoArgSeparator = ';';
        public const char CppArgSeparator = ',';
        public const string IdInnerSeparator = ",";
        public const string SnakeCaseSeparator = "_";
        /// <summary>
        /// Square brackets mark a concentration and parentheses an activity; ConcPrefix and
        /// ActPrefix name their C++ forms.
        /// </summary>
        public const char ConcOpen = '[';
        public const char ConcClose = ']';
        public const char ActOpen = '(';
        public const char ActClose = ')';
        public const string ConcPrefix = "conc_";
        public const string ActPrefix = "act_";
        public const string Power = "pow";
        public const char PowerSign = '^';
        /// <summary>
        /// Block delimiters end with CRLF, matching the "{\r\n" and "}\r\n" that
        /// IfSubBlockSurrounder appends.
        /// </summary>
        public const string CppCodeBlockStart = "{\r\n";
        public const string CppCodeBlockEnd = "}\r\n";

        public const string LoadBlock = "LoadBlock";
        public const string SetValuesSection = "setvalues";
        public const string CodeLocation = "Codelocation(";
        public const string DefaultCodeSection = "1";

        /// <summary>
        /// prepareExpression compares the block name against Integrated, Equilibrium, ZeroTime and
        /// Algebraic to choose Newton-Raphson and solver handling.
        /// </summary>
        public const string ZeroTime = "ZeroTime";
        public const string DataComm = "DataComm";
        public const string Equilibrium = "Equilibrium";
        public const string Event = "Event";
        public const string Integrated = "Integrated";
        public const string Algebraic = "Algebraic";
        public const string AlgebraicLoop = "AlgebraicLoop";
    }
}
