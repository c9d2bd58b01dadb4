/*
 * Holds the shared markers, property names, role codes and compiled regular expressions that the
 * lexer uses to recognise namespaces, array indexes, derivatives, rule keywords and expression
 * tokens. The expander and state-variable code write properties whose names start with "$" onto
 * code lines. The role codes in SumoVariableRoles are the values stored under VariableRole. The
 * regexes are static, compiled once and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProcessCodeLexer.Constants
{
    public class Expansion
    {
        /// <summary>
        /// RegexNamespace recognises namespaces written with ".." between parts. After
        /// SimplePreprocessor replacement, SymbolExpander splits symbols on this "__" form instead.
        /// </summary>
        public const string CppNamespaceSeparator = "__";
        public const string NamespaceSeparator = "..";
        public const char NamespaceSeparatorChar = '.';
        public const string TokenNotFoundMarker = "¤"; // used in error logging
        public const string SV = "SV";
        public const string ParameterSheet = "Parameters";
        public const string ComponentsSheet = "Components";
        public const string ArrayNotation = "[]";
        public const string SumoSymbol = "$sumoSymbol";
        public const string ExpansionSymbol = "$expSymbol";
        public const string ExpansionTableName = "$expTable";
        public const string OriginalSymbol = "$original";
        public const string OriginalName = "$originalName";
        public const string DeferExpansion = "$defer";
        public const string LateBoundModelName = "$model"; // The name of the model file that was dynamically loaded
        public const string Array = "$[]"; // Indicates that there will be code that operates over an array
        public const string ArrayIndexer = "$indexes";
        public const string ArrayExpandable = "$exp[]"; // Boolean to indicate that a parameter will be expanded into
        public const string VariableRole = "$role";
        public const string LineNumber = "$line";
        public const string NamespaceProperty = "$ns";
        public const string SheetNameProperty = "$sheet";
        /// <summary>
        /// These are the characters '[' and ']'. They are passed to TrimEnd to strip a trailing
        /// array marker, so "Pv[]" becomes "Pv".
        /// </summary>
        public static char[] ArrayNotationChars = ArrayNotation.ToCharArray();
        /// <summary>
        /// This refers to NamespacePattern, which is declared further down. That works because a
        /// const is a compile-time value, not a static field that waits for initialisation.
        /// </summary>
        public static Regex RegexNamespace = new Regex(NamespacePattern, RegexOptions.Compiled);
        /// <summary>
        /// Matches an index bracket that directly follows a word character or "]", e.g. "[i+1]" in
        /// "Pv[i+1]". The content may hold words, spaces, dots and + - * /.
        /// </summary>
        public static Regex RegexArrayIndexPart = new Regex(@"(?<=[\w\]])\[[\w\s\.\+|\-|\*|/]*\]*", RegexOptions.Compiled);
        /// <summary>
        /// Matches a range such as "(1 to n)". Groups 1 to 5 are the opening paren, the lower
        /// bound, the " to " text, the upper bound and the closing paren. Each bound is a word that
        /// may be followed by a sign and another word, e.g. "n-1".
        /// </summary>
        public static Regex RegexArrayBoundaries = new Regex(@"(\()(\w+[\+|\-]*\w*)(\s*to\s*)(\w+[\+|\-]*\w*)(\))", RegexOptions.Compiled);
        /// <summary>
        /// Matches "Expression" or "Default", then a word, then a parenthesised tail that runs to
        /// the last ")" in the text. These are captured as three groups.
        /// </summary>
        public static Regex RegexArrayExpressionIndexer = new Regex(@"((?:Expression|Default)\s*)(\w+)(\(.*\))", RegexOptions.Compiled);
        /// <summary>
        /// Group 2 is the text between the leading "d" and "_dt", so "dV_dt" gives "V". The match
        /// is not anchored, so it starts at the first "d" in the string.
        /// </summary>
        public static Regex RegexDerivativeParts = new Regex(@"(d)(.+)(_dt)", RegexOptions.Compiled);  // Extracts the state variable symbol from a derivative symbol

        /// <summary>
        /// One or more identifiers, each starting with a letter and followed by "..". For example,
        /// "R1..E1..Pv" matches "R1..E1..". Matching is unanchored and takes the first such run.
        /// </summary>
        public const string NamespacePattern = @"([a-zA-Z][\w]*\.\.)+";
        /// <summary>
        /// A dot, a name that may contain spaces, a dot, then either a word or a bracket holding an
        /// optional word and sign. Any number of index brackets may follow.
        /// </summary>
        public const string RawModelPattern = @"\.(\w+[\w\s]*)\.(\w+|\[\w*[\+|\-]*\])(\[[\w\s\.\+|\-|\*|/]*\])*";
        public const char Separator = NamespaceSeparatorChar;
    }

    public class Rule
    {
        /// <summary>
        /// Separates a rule keyword from its argument.
        /// </summary>
        public const char ArgSeparator = ':';

        // Rule expressions begin
        public const string Negate = "Non-";
        public const string ToSumoSymbol = "ToSumoSymbol";
        public const string FromSumoSymbols = "FromSumoSymbols";
        public const string Exempt = "Exempt";
        public const string Only = "Only";

        public const string Sum = "sum";
        public const string Mul = "mul";
        public const string One = "one";

        public const string Damping = "Damping";
        public const string Event = "Event";
        public const string Call = "Call";
        public const string EventCall = "call_" + Event + "_";
        public const string EventNow = "__Now";

        public const string Section = "Section";

        public const string PlusOne = "PlusOne";
        public const string SumTo = "SumTo";

        /// <summary>
        /// Identifiers that start with a letter or underscore. Dots are allowed inside them, so
        /// "R1..E1.Pv" is one token.
        /// </summary>
        public static Regex RegexExpressionTokens = new Regex(@"[_a-zA-Z][\w.]*", RegexOptions.Compiled);
        /// <summary>
        /// The same identifiers, but only when "(" follows at once. The lookahead leaves the paren
        /// out of the match, so "Min(a;b)" yields "Min".
        /// </summary>
        public static Regex RegexExpressionFunctions = new Regex(@"[_a-zA-Z][\w.]*(?=\()", RegexOptions.Compiled);
        public static Regex RegexStringLiteral = new Regex("\"[^\"]*\"", RegexOptions.Compiled);
        public static Regex MinMax = new Regex("(Min|Max)(\\s*\\()", RegexOptions.Compiled);
        public static Regex RegexArrayTokens = new Regex(@"([_a-zA-Z][\w.]*)(\[[\w\s\.\+|\-|\*|/]*\]*)", RegexOptions.Compiled);
        /// <summary>
        /// Numbers in exponent form, e.g. "1.5e-3" or "2E10". A plain integer or decimal without an
        /// exponent does not match.
        /// </summary>
        public static Regex RegexSciNum = new Regex(@"[\d]+(\.[\d]+)?[E|e][+|-]?([\d]+)+", RegexOptions.Compiled);
        public static Regex RegexSum = new Regex(@"sum\(.+\)", RegexOptions.Compiled);
        /// <summary>
        /// Matches a sum() whose whole argument is one numeric literal, e.g. "sum(2.5)" or
        /// "sum(-1e3)". The groups are sign, mantissa and exponent. RegexSum and RegexMul above are
        /// greedy and run to the last ")" in the string.
        /// </summary>
        public static Regex RegexSumN = new Regex(@"sum\(([+|-]?\.?)(\d+\.?\d*)([e|E]?[+|-]*?\d+)?\)", RegexOptions.Compiled);
        public static Regex RegexMul = new Regex(@"mul\(.+\)", RegexOptions.Compiled);
        // expressions end

        public const string Handling = "Handling";
        public const string HandlingSet = "Set";
        public const string HandlingIntegrated = "Integrated";
        public const string HandlingAccumulated = "Accumulated";
        public const string HandlingAlgebraic = "Algebraic";
        public const string HandlingScope = "Scope(arg)";
        public const string InstanceScope = "Scope(Instance)";
        public const string Dimension = "Dimension";

        public const string Integer = "Integer";
        public const string Boolean = "Boolean";
        public const string String = "String";
        /// <summary>
        /// Handling names recognised for SumN rules. Lookups use the default case-sensitive
        /// comparer.
        /// </summary>
        public static HashSet<string> SumNhandlings = new HashSet<string>() { "Free", "Head", "Tail", "Equal" };
    }

    public class SumoVariableRoles
    {
        /// <summary>
        /// These are short role codes stored under Expansion.VariableRole.
        /// StateVariableCalculator.Execute later turns some "dt" lines into "adt" and turns
        /// non-accumulated state lines into "sv".
        /// </summary>
        public const string Parameter = "par";
        public const string Derivative = "dt";
        public const string StateVariable = "sv";
        public const string AccumulatedDerivative = "adt";
        public const string AccumulatedStateVariable = "asv";
        public const string Algebraic = "alg";
        public const string Dimension = "dim";
        public const string SystemState = "sys";
        public const string Constant = "const";
    }
}
