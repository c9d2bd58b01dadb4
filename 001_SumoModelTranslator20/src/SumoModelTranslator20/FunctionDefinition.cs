/*
 * Parses a function signature such as INT[] f(REAL a; b) into a name, return types and typed
 * arguments, and keeps the function body in a standardized form. The constructor normalizes the
 * expression through PreprocessExpression and Common.InfixToPrefix, then tokenizes the signature
 * and throws a GUI-friendly exception on malformed input. GetCPPExpression later strips comments
 * and prefixes namespaces onto calls to functions defined in the containing integrated model and
 * onto known constants. Namespace lookups are delegated up the Parent chain.
 */
using SumoModelTranslator20.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SumoModelTranslator20
{
    /// <summary>
    /// A minimal class to keep 
    /// 1. Function Expression
    /// 2. CPP function name CPPSYMBOL column
    /// 3. Function Symbol below expression
    /// 4. Namespace (function should also know which namespace it is in
    /// </summary>
    public class FunctionDefinition : INamespaceProvider
    {
        private string expression;

        private string cppSymbol;

        public string CPPSymbol
        {
            get => cppSymbol;
            // Text from the first parenthesis on is dropped, so foo(x) is stored as foo. A
            // parenthesis at position 0, or none at all, leaves the value whole before
            // Common.StringToCPP is applied.
            set
            {
                var length = value.IndexOf("(", StringComparison.Ordinal);
                cppSymbol = Common.StringToCPP(length > 0 ? value.Remove(length) : value);
            }
        }

        public string Symbol { get; private set; }

        //Parsed in constructor
        public string FunctionName { get; private set; }
        public ValueType ReturnValueType { get; private set; }
        public DataType ReturnDataType { get; private set; }

        //Function definition Arguments
        public IList<ArgInfo> Args = new List<ArgInfo>();

        private const string DtBool = "BOOL";
        private const string DtInt = "INT";
        private const string DtReal = "REAL";
        private const string DtString = "STRING";


        public FunctionDefinition(string symbol, string expr, INamespaceProvider parent)
        {
            Symbol = symbol.Trim();
            Parent = parent;

            // input standardization
            expression = Common.InfixToPrefix(PreprocessExpression(expr), '^', "pow", false);

            var hasParsingErrors = false;
            var symbolParts = Tokenize(Symbol);

            // 1. Tokenize
            if (symbolParts[0] == "")
                hasParsingErrors = true;
            else
            {
                //1.1
                var parts = symbolParts[0].Split(' ');
                // A space before the parenthesis marks a type prefix: INT[] f gives an INT array
                // return and the name f. A bare name defaults to a REAL scalar return.
                if (parts.Length > 1)
                {
                    ReturnValueType = ValueTypeFrom(parts[0]);
                    ReturnDataType  = DataTypeFrom(parts[0]);
                    FunctionName    = parts[1];
                }
                else
                {
                    ReturnValueType = ValueType.SCALAR;
                    ReturnDataType  = DataType.REAL;
                    FunctionName    = parts[0];
                }
 
                //1.2
                if (symbolParts[1] != "")
                {
                    //1.2 Arguments
                    var args = symbolParts[1].Split(';');
                    // Arguments are separated by semicolons, and each may carry a type separated
                    // by a space or tab. For example, REAL a; b gives a REAL scalar a and, by
                    // default, a REAL scalar b. An empty list, as in f(), adds no arguments.
                    foreach (var item in args)
                    {
                        var argument = item.Trim();
                        var keyValue = argument.Split(' ','\t');
                        var argInfo = new ArgInfo();
                        if (keyValue.Length > 1)
                        {
                            argInfo.Name      = keyValue[1];
                            argInfo.DataType  = DataTypeFrom(keyValue[0]);
                            argInfo.ValueType = ValueTypeFrom(keyValue[0]);
                        }
                        else
                        {
                            argInfo.Name      = keyValue[0];
                            argInfo.DataType  = DataType.REAL;
                            argInfo.ValueType = ValueType.SCALAR;
                        }

                        // An unknown type name stops parsing at that argument; arguments already
                        // added stay in Args, but the constructor then throws.
                        if (argInfo.DataType == DataType.INVALID)
                        {
                            hasParsingErrors = true;
                            break;
                        }

                        Args.Add(argInfo);
                    }
                }
            }

            if (hasParsingErrors)
            {
                throw new Utl.GUIFriendlyException("Invalid function definition. ", "@ERROR_SMT_NAMEERROR", Utl.ExceptionSource.ProcessCode)
                {
                    Data =
                    {
                        [Utl.ExDataKey.Row]     = "row of function: " + symbol,
                        [Utl.ExDataKey.Symbol]  = symbol,
                        [Utl.ExDataKey.Column]  = "Symbol"
                    }
                };
            }
        }


        /// <summary>
        /// Splits at the first '(' and the last ')', so f(a(b)) keeps the inner parentheses in the
        /// argument text. The '(' must not be the first character and a ')' must follow it;
        /// otherwise both parts are empty, which the constructor treats as a parsing error.
        /// </summary>
        private static string[] Tokenize(string symbol)
        {
            
            //remove all characters upto ( which must be done in constructor for On-Demand

            int lParenthesis = symbol.IndexOf('(');
            int RParenthesis = symbol.LastIndexOf(')');
            string[] tokens = null;

            if (lParenthesis > 0 && RParenthesis > lParenthesis)
            {
                tokens = new string[2] { symbol.Substring(0, lParenthesis), symbol.Substring(lParenthesis + 1, RParenthesis - lParenthesis - 1) };
            }
            else
            {
                tokens = new string[2] { "", "" };
            }

            return tokens;
        }
        /// <summary>
        /// Gets the data type from a type name, ignoring array brackets
        /// </summary>
        /// <param name="source">type name</param>
        /// <returns></returns>
        private static DataType DataTypeFrom(string source)
        {
            // TrimEnd strips any trailing bracket characters, so INT[] becomes INT. Matching is
            // case-sensitive; a name that becomes empty, such as [], falls back to REAL, while any
            // other unknown name is INVALID.
            var actual = source.TrimEnd('[', ']');

            switch (actual)
            {
                case DtBool:
                    return DataType.BOOL;
                case DtInt:
                    return DataType.INT;
                case DtReal:
                    return DataType.REAL;
                case DtString:
                    return DataType.STRING;
            }
            return string.IsNullOrEmpty(actual)?DataType.REAL:DataType.INVALID;
        }

        private static ValueType ValueTypeFrom(string source)
        {
            // Array-ness is decided independently of the base type: any occurrence of [] marks an
            // array.
            return source.Contains("[]") ? ValueType.ARRAY : ValueType.SCALAR;
        }

        /// <summary>
        /// Example: 2e3*x first becomes 2e+3*x. A single-line body not starting with return is then
        /// wrapped, so a;b turns into return a,b;. Multi-line bodies and bodies already starting
        /// with return keep their form apart from the exponent sign.
        /// </summary>
        private static string PreprocessExpression(string source)
        {
            // scientific numbers: insert missing exponent sign
            source = GMRow.ScientificNr2Pattern.Replace(source, InsertPlusSign);

            // Standardize: GRS: ", Functions: " ,"
            if (!source.StartsWith("return") && !source.Contains("\n"))
                source = "return " + source.Replace(";", ",") + ";";

            return source;
        }

        /// <summary>
        /// Provides a regex match that inserts a + sign in scientific number
        /// that does not have a plus or minus sign
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public static string InsertPlusSign(Match match)
        {
            // Lowercase e is searched first, and 1E5 becomes 1E+5. A match containing neither
            // letter is returned unchanged.
            string result;
            var index = match.Value.IndexOf("e");
            if (index < 0)
            {
                index = match.Value.IndexOf("E");
                if (index < 0)
                {
                    result = match.Value;
                }
                else
                {
                    result = match.Value.Insert(index + 1, "+");
                }
            }
            else
            {
                result = match.Value.Insert(index + 1, "+");
            }
            return result;
        }

        /// <summary>
        /// Works as a MatchEvaluator over MethodPattern matches such as calc(, which keep their
        /// parenthesis. Matches containing Sumo are left alone. A name equal to the FunctionName of
        /// any definition in the integrated model's SystemSettings gets that model's namespace
        /// prefixed and goes through Common.StringToCPP.
        /// </summary>
        public string ApplyNamespaceToMethod(Match match)
        {
            if (match.Value.Contains("Sumo"))
                return match.Value;

            if (GetContainerIntegratedModel().SystemSettings.FunctionDefinitions.Any(f => f.Value.GetSymbolForMatch().Equals(match.Value.TrimEnd('('))))
                return Common.StringToCPP(GetContainerIntegratedModel().GetNamespace() + match.Value);

            return match.Value;
        }

        /// <summary>
        /// Matches an identifier, possibly dotted, immediately followed by an opening parenthesis.
        /// </summary>
        public static Regex MethodPattern = new Regex("[a-zA-Z_][.a-zA-Z0-9_]*[(]", RegexOptions.Compiled);

        private string GetSymbolForMatch()
        {
            // Returns the parsed function name, without any leading return type.
            return FunctionName ?? "";
        }

        /// <summary>
        /// Only names that SumoConstants lists as parameters get the constants' namespace prefixed;
        /// all other identifiers are returned unchanged.
        /// </summary>
        public string ApplyNamespaceToConstants(Match match)
        {
            if (!GetContainerIntegratedModel().SystemSettings.SumoConstants.ContainsParameter(match.Value))
                return match.Value;

            return Common.StringToCPP(GetContainerIntegratedModel().SystemSettings.SumoConstants.GetNamespace() + match.Value);
        }

        /// <summary>
        /// Removes block comments lazily, including across line breaks, and line comments to the
        /// end of the line.
        /// </summary>
        public static Regex RegexComment = new Regex(@"(/\*([\r\n]|.)*?\*/)|(//.*)", RegexOptions.Compiled);

        /// <summary>
        /// Comments are removed first so that names inside them are not namespaced. Constant
        /// prefixing is skipped when the settings hold no SumoConstants.
        /// </summary>
        internal string GetCPPExpression()
        {
            var withoutComment = RegexComment.Replace(expression, ""); //compiled

            var x = MethodPattern.Replace(withoutComment, ApplyNamespaceToMethod); //compiled
            if (GetContainerIntegratedModel().SystemSettings.SumoConstants != null)
                x = ModelCodeBase.IdentifierPattern.Replace(x, ApplyNamespaceToConstants);
            return x;

        }

        public override int GetHashCode()
        {
            // Combines the parent's type name, the symbol and the stored expression by XOR; a null
            // parent uses an empty name.
            return (Parent?.GetType().Name ?? "").GetHashCode() ^ Symbol.GetHashCode() ^ expression.GetHashCode();
        }

        private Model GetContainerModel()
        {
            // Walks up the Parent links and returns the first Model met, or null once an
            // IntegratedModel is reached.
            var iter = Parent;
            while (!(iter is IntegratedModel))
            {
                if (iter is Model)
                    return iter as Model;
                iter = iter.Parent;
            }
            return null;
        }

        #region Implementation of INamespaceProvider

        public INamespaceProvider Parent { get; set; }

        /// <summary>
        /// These provider members forward to Parent, so a definition resolves its namespace and
        /// containers from where it is attached.
        /// </summary>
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
    }
}
