/*
 * Static helpers that turn rule and expression text into the forms the translator emits. The
 * largest part rewrites infix operators: InfixToPrefix finds an operator, asks
 * GetImmediateExpressionStartIndex and GetImmediateExpressionEndIndex for the bounds of its left
 * and right operands, and splices in a prefix call such as pow(L,R). ExtendSecondParameter uses
 * the same right-operand scan but passes only the right operand through a supplied function. The
 * other helpers sort rule lists into bound, attribute, array and exempt rules, check attribute
 * rules against a process unit's global and model-specific attributes, rename ports inside
 * expressions and map cell strings to enums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static System.String;
using Utl;
using SumoModelTranslator20.Interfaces;
using System.Text.RegularExpressions;
using static SumoModelTranslator20.DataType;
using static SumoModelTranslator20.ExcelParser;
using static SumoModelTranslator20.ModelCodeBase;
using static SumoModelTranslator20.StringExtensions;

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]

    public static class Common
    {
        public static string CommaToUnderscore(this string source)
        {
            return source.Replace(",", "_");
        }

        public static string SemicolonToComma(this string source)
        {
            return source.Replace(";", ",");
        }

        /// <summary>
        /// Commas become underscores before semicolons become commas; in the other order the commas
        /// just made from semicolons would also turn into underscores. Example: "f(a;b,c)" becomes
        /// "f(a,b_c)".
        /// </summary>
        public static string ToSmtFormat(this string source)
        {
            return source.CommaToUnderscore().SemicolonToComma();
        }

        /// <summary>
        /// Accepts unsigned digit strings with an optional fractional part and an exponent written
        /// with a lowercase e only, such as "12", "1.5" or "1e-3"; a leading sign or an uppercase E
        /// does not match.
        /// </summary>
        public static readonly Regex IsNumber = new Regex(@"^\d+\.?\d*((e[+-]?)?\d+)?$",RegexOptions.Compiled);

        /// <summary>
        /// A number literal without a dot or an e gets ".0" appended, so "2" becomes "2.0"; any
        /// other text is wrapped, so "x" becomes "( Sumo__SmallNumber + x)".
        /// </summary>
        public static readonly Func<string,string> SmallNumReplace = (p2) =>
                                                                    IsNumber.IsMatch(p2) 
                                                                    ?                           p2.Contains(".") || p2.Contains('e') ? p2 : p2 + ".0"
                                                                    :  
                                                                    "( Sumo__SmallNumber + " + p2 +")";


        /// <summary>
        /// Rewrites every ^ as pow(base,exponent) after ToSmtFormat, scanning from the right so
        /// that a^b^c nests as pow(a,pow(b,c)), and then runs InsertPlusSign on each
        /// ScientificNr2Pattern match.
        /// </summary>
        public static string ToPowerExpression(this string exp)
        {
            string convertedExp = InfixToPrefix(exp.ToSmtFormat(), '^', "pow", false);

            // Insert a + sign after the exponent marker of scientific numbers
            convertedExp = GMRow.ScientificNr2Pattern.Replace(convertedExp, InsertPlusSign);

            return convertedExp;
        }

        /// <summary>
        /// Inserts '+' right after the first lowercase e of the match, or after the first uppercase
        /// E when there is no lowercase one, so "1e5" becomes "1e+5".
        /// </summary>
        private static string InsertPlusSign(Match match)
        {
            string numberStr = match.Value;
            int idxEPos = match.Value.IndexOf("e");
            if (idxEPos < 0)
            {
                idxEPos = match.Value.IndexOf("E");
            }
            numberStr = match.Value.Insert(idxEPos + 1, "+");
            return numberStr;
        }


        /// <summary>
        /// Null or empty input gives "". Each dot and each space becomes an underscore, so
        /// "PU1.Model A" becomes "PU1_Model_A".
        /// </summary>
        public static string StringToCPP(string str)
        {
            if (IsNullOrEmpty(str)) return "";

            char[] ray = str.ToCharArray();
            for (int i = 0; i < ray.Length; i++)
            {
                if (ray[i] == '.' || ray[i] == ' ')
                    ray[i] = '_';
            }
            return new string(ray);
        }

        public static string GetCommaSeparatedList(IList<string> source)
        {
            return Join(",", source);
        }

        /// <summary>
        /// A rule that begins with '&gt;' after leading whitespace maps to max, and any other rule
        /// maps to min: "&gt; 0" gives "max" and "&lt; 5" gives "min".
        /// </summary>
        internal static string GetFunctionForOperator(string rule)
        {
            return rule.TrimStart().StartsWith(">") ? "max" : "min";
        }

        /// <summary>
        /// Only leading spaces are trimmed, then exactly one character, the operator, is dropped;
        /// "&gt; 0" returns " 0" with its space kept.
        /// </summary>
        internal static string GetBoundary(string rule)
        {
            rule = rule.TrimStart(' ');
            return rule.Substring(1);
        }

        /// <summary>
        /// Comparison rules are collected as they are, and each Bound(low, high) rule is expanded
        /// into a "&gt; low" and a "&lt; high" rule.
        /// </summary>
        internal static IList<string> GetBoundaryRules(IList<string> rules)
        {
            IList<string> boundaryRules = new List<string>();
            foreach (var item in rules)
            {
                if (item.Contains("<") || item.Contains(">"))
                {
                    boundaryRules.Add(item);
                }
                if (item.StartsWith("Bound("))
                {
                    // Example: "Bound(0, 10)" splits into "0" and " 10)"; the last character of
                    // the trimmed second part, the closing parenthesis, is removed, giving "> 0"
                    // and "<  10". A Bound rule with no comma makes boundrules[1] throw.
                    var boundrules = item.Replace("Bound(", Empty).Split(',').ToList();
                    boundaryRules.Add("> " + boundrules[0]);
                    var tmprule = boundrules[1].TrimEnd(' ');
                    boundaryRules.Add("< " + tmprule.Remove(tmprule.Length - 1, 1));
                }
            }
            return boundaryRules;
        }

        /// <summary>
        /// Returns GetFnParams of the first rule that mentions SumoSymbol, or "" for a null list or
        /// when no rule does.
        /// </summary>
        internal static string GetSumoSymbol(IList<string> rules)
        {
            if (rules == null) return "";
            foreach (string rule in rules)
            {
                if (rule.Contains("SumoSymbol"))
                    return rule.GetFnParams();
            }
            return "";
        }

        internal static IList<string> AttributeRules(IList<string> rules)
        {
            // Attribute rules are the bare words: any rule holding brackets, parentheses,
            // comparison signs or Bound( is dropped.
            List<string> attrRules = rules.Where(item => !item.Contains("[") && !item.Contains("(") && !item.Contains("<") && !item.Contains(">") && !item.Contains("Bound(")).ToList();
            // List.Remove drops only the first occurrence of each type keyword.
            attrRules.Remove("Integer");
            attrRules.Remove("String");
            attrRules.Remove("Boolean");
            return attrRules;
        }

        public static IList<string> GetArrayRules(IList<string> rules)
        {
            List<string> indexList = new List<string>();
            if (!rules.Any()) return indexList;

            // Joining with ';' lets one ArrayIndexIdentifier pass find the index matches of all
            // rules; an empty rule list returns early with an empty list.
            string joinedString = Join(";", rules);
            foreach (Match m in ArrayIndexIdentifier.Matches(joinedString))
            {
                indexList.Add(m.Value);
            }
            return indexList;
        }

        /// <summary>
        /// Keeps the attribute rules the given process unit can answer. Rules not starting with
        /// MODEL_ are looked up among the plant's global attributes; MODEL_ rules, written as
        /// model.attribute, are looked up among the attribute keys of that model. A "Non-" prefix
        /// is removed only for the lookup, and the rule is kept with it.
        /// </summary>
        internal static IList<string> IntersectAttributeRules(IList<string> attributeRules, ProcessUnit attrProvider)
        {
            IList<string> validRules = new List<string>();
            var puSpecitificAttrRules = GetPUSpecificAttributes(attributeRules);
            foreach (var attr in puSpecitificAttrRules)
            {
                string attrRole = attr;
                if (attrRole.StartsWith("Non-"))
                {
                    attrRole = attr.Replace("Non-", Empty);
                }
                if (IntegratedModelExtension.GlobalAttributesContains(PlantInstance, attrRole, attrProvider))
                {
                    validRules.Add(attr);
                }
            }

            var modelSpecitificAttrRules = GetModelSpecificAttributes(attributeRules);
            foreach (var modelAttr in modelSpecitificAttrRules)
            {
                string attrRole = GetAttriburte(modelAttr);
                if (attrRole.StartsWith("Non-"))
                {
                    // This replaces on the attribute part alone, so the key that is looked up
                    // holds no model part.
                    attrRole = attrRole.Replace("Non-", Empty);
                }
                // ModelIds and ModelNames are read as parallel lists: the name at the same index
                // as the id is the key into ModelSpecificAttributes. With no ModelIds every MODEL_
                // rule is dropped.
                if (attrProvider.ModelIds.Any())
                {
                    // If the model is not among ModelIds, IndexOf returns -1 and the rule is
                    // skipped.
                    int idx = attrProvider.ModelIds.IndexOf(GetModel(modelAttr));
                    if (idx < 0) continue;
                    string modelName = attrProvider.ModelNames[idx];
                    if (attrProvider.ModelSpecificAttributes[modelName].Keys.Contains(attrRole))
                    {
                        validRules.Add(modelAttr);
                    }
                }
            }

            return validRules;
        }

        /// <summary>
        /// Text after the last dot, or the whole string if there is none: "MODEL_A.Non-X" gives
        /// "Non-X".
        /// </summary>
        public static string GetAttriburte(string modelAttr)
        {
            return modelAttr.Substring(modelAttr.LastIndexOf(".") + 1);
        }

        /// <summary>
        /// Text before the first dot: "MODEL_A.Non-X" gives "MODEL_A"; a string without a dot makes
        /// Substring throw.
        /// </summary>
        public static string GetModel(string modelAttr)
        {
            return modelAttr.Substring(0, modelAttr.IndexOf("."));
        }

        /// <summary>
        /// Everything before the first MODEL_ is cut, so the remainder starts at index 0 and the
        /// Substring length is the index of its first dot. Example: "PU1.MODEL_A.x" becomes
        /// "MODEL_A.x" and then "MODEL_A". Input without MODEL_, or without a dot after it, makes
        /// the call throw.
        /// </summary>
        public static string GetModelFromString(string modelstr)
        {
            string result = modelstr.Remove(0, modelstr.IndexOf("MODEL_"));
            result = result.Substring(result.IndexOf("MODEL_"), result.IndexOf("."));
            return result;
        }

        private static IEnumerable<string> GetModelSpecificAttributes(IEnumerable<string> attributeRules)
        {
            return attributeRules.Where(item => item.StartsWith("MODEL_")).ToList();
        }

        private static IEnumerable<string> GetPUSpecificAttributes(IEnumerable<string> attributeRules)
        {
            return attributeRules.Where(item => !item.StartsWith("MODEL_")).ToList();
        }

        /// <summary>
        /// Only the first rule that mentions Exempt is read: its text between ( and ) is split at
        /// ';', and each non-blank part is trimmed and passed through ToSmtFormat. The loop ends
        /// after that rule even when the bracket text is empty.
        /// </summary>
        public static IList<string> GetExpansionExempts(IList<string> rules)
        {
            List<string> exempts = new List<string>();
            if (!rules.Any()) return exempts;
            int startIndex;
            int endIndex;
            for (int i = 0; i < rules.Count; i++)
            {
                if (!rules[i].Contains("Exempt")) continue;

                string doubleQuotedString = rules[i].GetSubStringLimitedBy('(', ')', out startIndex,out endIndex);
                if (IsNullOrEmpty(doubleQuotedString)) break;
                string[] symbols = doubleQuotedString.Split(';');
                foreach (var sym in symbols)
                {
                    if (IsNullOrWhiteSpace(sym)) continue;
                    exempts.Add(sym.Trim().ToSmtFormat());
                }
                break;
            }
            return exempts;
        }

        internal static string ConvertToQuotedString(string stringToSurround)
        {
            // A string that already holds a double quote anywhere is returned unchanged rather
            // than wrapped again.
            if (stringToSurround.Contains("\"")) return stringToSurround;

            return "\"" + stringToSurround + "\"";
        }

        /// <summary>
        /// A Model answers with its ParentProcessUnit; any other kind of namespace provider throws.
        /// </summary>
        internal static ProcessUnit GetAttributesProvider(INamespaceProvider iNamespaceProvider)
        {
            if (iNamespaceProvider is ProcessUnit) return iNamespaceProvider as ProcessUnit;
            if (iNamespaceProvider is Model) return (iNamespaceProvider as Model).ParentProcessUnit;
            throw new Exception("Sumo element is not contained in a Process Unit");
        }

        /// <summary>
        /// Returns the text before the first '(', as "Foo" for "Foo(x)", or "" when there is none.
        /// </summary>
        internal static string GetAttributeFromString(string item)
        {
            int indexOfBracket = item.IndexOf("(");
            if (indexOfBracket != -1)
                return item.Substring(0, indexOfBracket);
            return String.Empty;
        }

        /// <summary>
        /// Three patterns are tried in turn, and only the first that matches is applied: the name
        /// as a whole word, the name at the end of an identifier after '_', and the name at the
        /// start of one before '_'. The partial forms are needed because '_' is a word character,
        /// so \b does not split at it. With InternalName "in" and RenamedTo "C1", "x_in" becomes
        /// "x_C1" and "in_y" becomes "C1_y".
        /// </summary>
        internal static string PortReplacement(string expression, Port internalConnection)
        {
            Regex exactMatch = new Regex("\\b(" + internalConnection.InternalName + ")\\b");
            if (exactMatch.IsMatch(expression))
            {
                return exactMatch.Replace(expression, internalConnection.RenamedTo);
            }
            Regex endswith = new Regex(@"_" + internalConnection.InternalName + @"\b");
            if (endswith.IsMatch(expression))
            {
                return endswith.Replace(expression, @"_" + internalConnection.RenamedTo);
            }

            Regex startswith = new Regex(@"\b" + internalConnection.InternalName + @"_");
            if (startswith.IsMatch(expression))
            {
                return startswith.Replace(expression, internalConnection.RenamedTo + @"_");
            }
            return expression;
        }

        internal static string GetInsertId(string header)
        {
            // Every "Insert(" is removed and the text is cut at the first ')' unless that is its
            // first character, so "Insert(abc)" gives "abc".
            string insertId = header.Replace("Insert(", String.Empty);
            if (insertId.IndexOf(")", StringComparison.Ordinal) > 0)
            {
                insertId = insertId.Remove(insertId.IndexOf(")"));
            }
            return insertId;
        }

        internal static Port GetPort(IList<Port> iList, string connectionName)
        {
            // Exact, case-sensitive match on InternalName; null when no port has it.
            return iList.FirstOrDefault(ic => ic.InternalName.Equals(connectionName));
        }

        private static bool OpenBracket(char c)
        {
            return c == '(' || c == '[';
        }
        private static bool IsOpeningParenthesis(char c)
        {
            return c == '(';
        }
        private static bool IsClosingParenthesis(char c)
        {
            return c == ')';
        }

        private static bool CloseBracket(char c)
        {
            return c == ')' || c == ']';
        }

        /// <summary>
        /// Characters that may belong to an operand during the operand scans: letters, digits, '_',
        /// '.' and square brackets, so "PU.x[2]" counts as one operand.
        /// </summary>
        public static bool OkChar(char c)
        {
            if (c >= 'a' && c <= 'z') return true;
            if (c >= 'A' && c <= 'Z') return true;
            if (c >= '0' && c <= '9') return true;
            if (c == '_' || c == '.') return true;
            if (c == '[' || c == ']') return true;
            return false;
        }
        /// <summary>
        /// A negative start is clipped by shortening the length, so SubStr(s, -1, 3) reads
        /// s.Substring(0, 2), and a length of zero or less gives "". InfixToPrefix relies on this
        /// when the left operand starts at index 0.
        /// </summary>
        public static string SubStr(string s, int pos, int length)
        {
            if (pos < 0)
            {
                length += pos;
                pos = 0;
            }
            if (length <= 0) return "";
            return s.Substring(pos, length);
        }

        /// <summary>
        /// True for a sign right after an exponent marker, as "e-" in "1e-5", so that the sign
        /// stays inside the number.
        /// </summary>
        public static bool IsOkNumExp(char prev, char now)
        {
            if (prev == 'e' || prev == 'E')
            {
                if (now == '-' || now == '+') return true;
            }
            return false;
        }

        /// <summary>
        /// Scans for infixop, from the right unless fromleft is set, and replaces each "L op R"
        /// with "prefixop(L,R)". After a rewrite the index is set to the comma just written and
        /// then stepped, so a right-to-left scan goes on inside L and to its left, which nests to
        /// the right. Trace for "a^b^c": the right ^ gives "a^pow(b,c)", then the left ^ sees L "a"
        /// and R "pow(b,c)" and yields "pow(a,pow(b,c))".
        /// </summary>
        public static string InfixToPrefix(this string str, char infixop, string prefixop, bool fromleft = false)
        {
            string s = str;

            int step = 1;
            int i = 0;
            if (fromleft == false)
            {
                step = -1;
                i = s.Length - 1;
            }
            while (i >= 0 && i < s.Length)
            {
                if (s[i] == infixop)
                {
                    //(L string infix expresion R)
                    int iL = GetImmediateExpressionStartIndex(s, i);
                    // iL is the index just before L, or -1 when L starts the string, and iR is the
                    // index just after R.
                    int iR = GetImmediateExpressionEndIndex(s, i);
                    string L = s.Substring(iL + 1, i - iL - 1);
                    string R = s.Substring(i + 1, iR - i - 1);
                    string h = prefixop + "(" + L + ",";
                    // ii is the index of the comma in the new string, since h starts at iL + 1.
                    int ii = iL + h.Length;
                    h = h + R + ")";
                    s = SubStr(s, 0, iL + 1) + h + s.Substring(iR);
                    i = ii;
                }
                i += step;
            }
            return s;
        }

        /// <summary>
        /// Walks left from the operator over operand characters and returns the index just before
        /// the operand. A ')' right before the operator starts a bracketed walk that ends at its
        /// matching '(' and then also takes the function name to its left, so "sin(x)^2" yields
        /// "sin(x)".
        /// </summary>
        private static int GetImmediateExpressionStartIndex(string s, int operatorindex)
        {
            int i = operatorindex - 1;
            bool isok;
            int depth = 0;
            do
            {
                if (i < 0) break;
                isok = OkChar(s[i]);
                // A sign after e or E is kept when the run of operand characters before the e
                // starts with a digit: in "2*1e-5^2" the left operand becomes "1e-5".
                if (i >= 2 && IsOkNumExp(s[i - 1], s[i]))
                {
                    int j = i - 2;
                    for (; j >= 0 && OkChar(s[j]); j--) ;
                    if (s[j + 1] >= '0' && s[j + 1] <= '9')
                    {
                        //OkNumber
                        i = j;
                        return i;
                    }
                }
                if (i == operatorindex - 1 || depth > 0)
                {
                    if (IsOpeningParenthesis(s[i]))
                    {
                        depth--;
                        if (depth == 0)
                        {
                            i--;
                            while (i >= 0 && OkChar(s[i])) i--;
                            return i;
                        }
                    }
                    if (IsClosingParenthesis(s[i]))
                    {
                        depth++;
                    }
                    // Inside brackets every character counts as part of the operand, operators and
                    // commas included.
                    isok = true;
                }
                if (isok)
                {
                    i--;
                }
            } while (isok);
            return i;
        }

        /// <summary>
        /// Walks right from the operator and returns the index just after the right operand. One
        /// leading sign is taken into the operand, so "x^-2" yields "-2"; a '(' opens a walk that
        /// ends just after its matching ')', so "x^f(y)*z" yields "f(y)"; square-bracket text is
        /// skipped whole; and after a leading digit an exponent sign is kept, so "x^2e-3+1" yields
        /// "2e-3". An operator at the very end of the string makes the first character read throw.
        /// </summary>
        private static int GetImmediateExpressionEndIndex(string s, int operatorindex)
        {
            int i = operatorindex + 1;
            if (s[i] == '+' || s[i] == '-')
            {
                i++;
            }
            bool isNum = s[i] >= '0' && s[i] <= '9';
            bool isok;
            int depth = 0;
            do
            {
                if (i >= s.Length) break;
                if (s[i] == '[')
                {
                    i++;
                    for (; i < s.Length && s[i] != ']'; i++) ;
                    // A '[' with no later ']' is reported as a GUIFriendlyException that carries
                    // the whole expression under ExDataKey.Code.
                    if (i >= s.Length)
                    {
                        var gfe = new GUIFriendlyException(@"Missing ] ", @"@ERROR_SMT_MISSINGCLOSINGSQAREBRACKET", ExceptionSource.ProcessCode);
                        gfe.Data[ExDataKey.Code] = s;
                        throw gfe;
                    }
                }
                isok = OkChar(s[i]) || OpenBracket(s[i]) || (isNum && IsOkNumExp(s[i - 1], s[i]));
                if (isok || i == operatorindex + 1 || depth > 0)
                {
                    if (IsOpeningParenthesis(s[i]))
                    {
                        depth++;
                    }
                    if (IsClosingParenthesis(s[i]))
                    {
                        depth--;
                        if (depth == 0)
                        {
                            i++;
                            return i;
                        }
                    }
                    isok = true;
                }
                if (isok)
                {
                    i++;
                }
            } while (isok);
            return i;
        }

        /// <summary>
        /// Works like InfixToPrefix but keeps the operator and replaces only its right operand R
        /// with method(R). With '/' and SmallNumReplace, "a/2" becomes "a/2.0" and "a/b" becomes
        /// "a/( Sumo__SmallNumber + b)". The index stays on the operator after a rewrite and then
        /// steps past it.
        /// </summary>
        public static string ExtendSecondParameter(string str, char infixop, Func<string,string> method, bool fromleft)
        {
            string s = str;
            
            int step = 1;
            int i = 0;
            if (fromleft == false)
            {
                step = -1;
                i = s.Length - 1;
            }
            while (i >= 0 && i < s.Length)
            {
                if (s[i] == infixop)
                {
                    int iR = GetImmediateExpressionEndIndex(s, i);
                    string R = s.Substring(i + 1, iR - i - 1);
                    string result = method.Invoke(R);
                    s = SubStr(s, 0, i + 1) + result  + s.Substring(iR);
                }
                i += step;
            }
            return s;
        }

        internal static bool IsInsertionExpression(string strValue)
        {
            return strValue.StartsWith("Insert(") && strValue.EndsWith(")");
        }

        /// <summary>
        /// REAL and any type not listed start as Sumo__BigReal, INT as Sumo__BigInteger, STRING as
        /// a quoted placeholder string and BOOL as 0.
        /// </summary>
        internal static string GetInitalValue(TypedIdentifier typedIdentifier)
        {
            string value = "Sumo__BigReal";
            switch (typedIdentifier.DataType)
            {
                case REAL:
                    value = "Sumo__BigReal";
                    break;
                case INT:
                    value = "Sumo__BigInteger";
                    break;
                case STRING:
                    value = "\"Sumo__InitialString\"";
                    break;
                case BOOL:
                    value = "0";
                    break;
            }
            return value;
        }

        /// <summary>
        /// Both suffixes are tried in turn, so "p..equPAR" and "p__equPAR" both give "p".
        /// </summary>
        internal static string GetPortForequPAR(string symbolString)
        {
            symbolString = RemoveFromEnd(symbolString, "..equPAR");
            return RemoveFromEnd(symbolString, "__equPAR");
        }

        /// <summary>
        /// The suffix is removed once only: "xyy" with suffix "y" gives "xy".
        /// </summary>
        internal static string RemoveFromEnd(string removeFrom, string suffix)
        {
            return removeFrom.EndsWith(suffix)
                ? removeFrom.Substring(0, removeFrom.Length - suffix.Length)
                : removeFrom;
        }

        /// <summary>
        /// Returns the text after the last ".." or "__" pair, found by scanning from the end:
        /// "PU1__Model__x" gives "x" and "a___b" gives "b". When no pair exists the whole string is
        /// returned.
        /// </summary>
        internal static string GetSymbol(string result)
        {
            char[] marr = result.ToCharArray();
            int i = marr.Length - 1;
            for (; i >= 0; i--)
            {
                int n = i - 1;
                if (n < 0) break;
                if (IsSeparator(marr[i], marr[n])) break;
            }
            return i <= 0 ? result : new string(marr, i + 1, (marr.Length - i) - 1);
        }

        private static bool IsSeparator(char ch1, char ch2)
        {
            return (ch1 == '.' && ch2 == '.') || (ch1 == '_' && ch2 == '_');
        }

        /// <summary>
        /// Reduces an equilibrium namespace to the section after the container unit. Trace for
        /// "Plant..PU1..Reactor..equPAR" with containerPU "PU1": the suffix is cut, StringToCPP
        /// gives "Plant__PU1__Reactor__", the trailing underscores go, the text from the last "PU1"
        /// is "PU1__Reactor", and the part after its last "__" is "Reactor". If containerPU is
        /// absent or found at index 0, nothing is cut after the underscore trim.
        /// </summary>
        internal static string GetEquilibriumSection(string namespaceString, string containerPU)
        {
            if (namespaceString.EndsWith("equPAR"))
            {

                // Only the whole "equPAR" suffix is removed, so an identifier that ends in any of
                // those letters keeps them.
                namespaceString = RemoveFromEnd(namespaceString, "equPAR");
            }

            string equString = StringToCPP(namespaceString);
            equString = RemoveFromEnd(equString, "equPAR");
            equString = equString.TrimEnd("_".ToArray());
            int indexOfContainerUnit = equString.LastIndexOf(containerPU);

            if (indexOfContainerUnit > 0)
            {
            equString = equString.Substring(indexOfContainerUnit);
                int indexOfSeparator = equString.LastIndexOf("__");
            if (indexOfSeparator > 0)
            {
                // TrimStart with the characters of "__" removes every leading underscore, not just
                // two.
                equString = equString.Substring(indexOfSeparator).TrimStart("__".ToCharArray());
                }
            }
            return equString;
        }

        /// <summary>
        /// Joins the CPPVariableName values with ", "; the final TrimEnd removes all trailing comma
        /// and space characters, and an empty list gives "".
        /// </summary>
        internal static string ToString(IList<TypedIdentifier> list)
        {
            string str = String.Empty;
            foreach (TypedIdentifier typedIdentifier in list)
            {
                str += typedIdentifier.CPPVariableName + ", ";
            }
            if (str.EndsWith(", "))
            {
                str = str.TrimEnd(", ".ToArray());
            }
            return str;
        }

        /// <summary>
        /// Same joining as ToString, for plain identifiers.
        /// </summary>
        internal static string ToStringW(IList<Identifier> list)
        {
            string str = String.Empty;
            foreach (Identifier typedIdentifier in list)
            {
                str += typedIdentifier.CPPVariableName + ", ";
            }
            if (str.EndsWith(", "))
            {
                str = str.TrimEnd(", ".ToArray());
            }
            return str;
        }

        /// <summary>
        /// A rule with Non- holds when the attribute value is not TRUE, one without it when the
        /// value is TRUE, compared case-insensitively: for "Non-Heated" with value "false" the
        /// result is true. Any value other than true counts as false.
        /// </summary>
        internal static bool MatchRuleWithAttributeValue(ProcessUnit pUnit, string rule)
        {
            bool ruleValue = !rule.Contains("Non-");
            string attrName = rule.Replace("Non-", "");
            string attrValue = IntegratedModelExtension.GetGlobalAttributeValue(PlantInstance, attrName, pUnit);
            bool isTrue = attrValue.ToUpper() == "TRUE";
            return isTrue == ruleValue;
        }

        /// <summary>
        /// Only "L" and "G" are known; anything else, lowercase included, gives Phase.Invalid.
        /// </summary>
        internal static Phase GetPhaseFromString(string sValue)
        {
            switch (sValue)
            {
                case "L":
                    return Phase.L;
                case "G":
                    return Phase.G;
                default:
                    return Phase.Invalid;
            }
        }

        internal static List<string> GetRulesFromCell(string rulesStr)
        {
            return rulesStr.ToRules();
        }

        /// <summary>
        /// Known names map directly; null or empty means Default, and any other text throws a
        /// GUIFriendlyException that records the property name and the rejected value.
        /// </summary>
        internal static Handling GetHandlingFromString(string sValue)
        {
            switch (sValue)
            {
                case "Default":
                    return Handling.Default;
                case "Integrated":
                    return Handling.Integrated;
                case "Set":
                    return Handling.Set;
                case "Balancing":
                    return Handling.Balancing;
                case "Algebraic":
                    return Handling.Algebraic; 
            }

            if (String.IsNullOrEmpty(sValue))
                return Handling.Default;

            throw new GUIFriendlyException(@"Invalid handling", @"@ERROR_SMT_INVALIDHANDLING", ExceptionSource.ProcessCode)
            {
                Data =
                {
                    [ExDataKey.PropertyName] = @"Handling",
                    [ExDataKey.PropertyValue] = sValue
                }
            };  
        }

        /// <summary>
        /// Unknown letters fall back to ParticleSize.x, the same as "X".
        /// </summary>
        internal static ParticleSize GetParticleSizeFromString(string sValue)
        {
            switch (sValue)
            {
                case "X":
                    return ParticleSize.x;
                case "S":
                    return ParticleSize.s;
                case "C":
                    return ParticleSize.c;
                default:
                    return ParticleSize.x;
            }
        }

        /// <summary>
        /// The empty string is Undef; otherwise "Type(" and trailing ')' are stripped, so
        /// "Type(Kinetic)" gives Kinetic and any unlisted name gives Undef.
        /// </summary>
        internal static ParameterType GetParameterType(string type)
        {
            if (type.Equals(string.Empty)) return ParameterType.Undef;
            type = type.Replace("Type(", string.Empty);
            type = type.TrimEnd(')');
            switch (type)
            {
                case "Equilibrium":
                    return ParameterType.Equilibrium;
                case "Stoichiometric":
                    return ParameterType.Stoichiometric;
                case "Kinetic":
                    return ParameterType.Kinetic;
                default:
                    return ParameterType.Undef;
            }
        }
    }
}
