/*
 * Holds the literal text the translator shares: sheet and column captions that spreadsheet reading
 * matches against, folder and file names, code-location and solver keywords, operator and bracket
 * fragments for emitted code, XML node and attribute names, and regular expressions for
 * identifiers, array indexers, numbers and comments. Nearly every member is a compile-time const,
 * so the value is copied into each caller when it is built, and changing one here means rebuilding
 * its users. The few static collections at the end are built once, on first use of the class, and
 * are mutable fields that every caller shares.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Spreadsheet;
using Ionic.Zip;
#endregion
namespace SumoModelTranslator20
{
    /// <summary>
    /// Not visible to COM. The class has only const and static members, so it is used as a named
    /// holder of values rather than as an object with state.
    /// </summary>
    [ComVisible(false)]
    public sealed class StringConstants
    {
        #region Public

        #region Constants

        #region Folders & Files
        public const string _SystemFilesFolder = "System files";
        public const string _ModelBaseFolder = "Model base";
        public const string _PlantClassesFolder = "Plant classes";
        public const string _ProcessUnitFolder = "Process units";
        /// <summary>
        /// The workbook uses the .xlsx extension, while model files use the .xlsm held in
        /// _ModelFileExtension.
        /// </summary>
        public const string _SystemCodeFile = "systemcode.xlsx";


        #endregion

        #region Code Locations

        /// <summary>
        /// Same text as _CodeLocationCellFormat; the two are separate constants with equal values.
        /// </summary>
        public const string _Codelocation="Codelocation";
        public const string _LoadBlock = "LoadBlock";
        /// <summary>
        /// Heads the CodeLocations list further down, at index 0.
        /// </summary>
        public const string _Unspecified = "Unspecified";

        #endregion

        #region Defaults

        /// <summary>
        /// These are expression-bodied static properties, not consts. They cannot appear where C#
        /// needs a constant expression, such as attribute arguments or const initialisers. Chinese
        /// is the Taiwan culture name zh-TW, not zh-CN.
        /// </summary>
        public static string Hungarian => "hu-HU";
        public static string French => "fr-FR";
        public static string English => "en-US";
        public static string Chinese => "zh-TW";
        public static string Japanese => "ja-JP";

        #endregion

        #region SolverSettings

        /// <summary>
        /// These section names are lowercase, unlike the capitalised code-location keywords below,
        /// so case-sensitive comparisons must keep this exact spelling.
        /// </summary>
        public const string _SectionSetvalues = "setvalues";
        public const string _SectionDimensions = "dimensions";
        /// <summary>
        /// Every keyword from here to _SaveAccumulated is also an entry of CodeLocations, except
        /// _ParameterAlias, which is not in that list.
        /// </summary>
        public const string _ZeroTime = "ZeroTime";
        public const string _DataComm = "DataComm";
        public const string _AlgebraicLoop = "AlgebraicLoop";
        public const string _Equilibrium = "Equilibrium";
        public const string _Dynamic = "Dynamic";
        public const string _Integrated = "Integrated";
        public const string _DataIn = "DataIn";
        public const string _SteadyState = "SteadyState";
        public const string _Algebraic = "Algebraic";
        public const string _RuleBase = "RuleBase";
        public const string _Final = "Final";
        public const string _Event = "Event";
        public const string _Energy = "Energy";
        public const string _ParameterAlias = "ParameterAlias";
        public const string _Accumulated = "Accumulated";
        public const string _SaveAccumulated = "SaveAccumulated";
        /// <summary>
        /// These two lack the leading underscore that the other constants in this region have.
        /// </summary>
        public const string AlgebraicModel = "AlgebraicModel";
        public const string IntegratedModel = "IntegratedModel";
        #endregion

        #region AlgebraicLoopConstants

        /// <summary>
        /// Bounds are kept as strings so they can be written into text unchanged. A caller that
        /// needs the number must parse it; "1e+30" parses to 1×10^30 under the invariant culture.
        /// </summary>
        public const string _MinAlgLoopVarDefaultValue = "0";
        public const string _MaxAlgLoopVarDefaultValue = "1e+30";

        #endregion

        #region Language

        public const string _FunctionBlock = "#Functions";

        #region Constant keywords here should use Sumo__ as prefix

        /// <summary>
        /// Reserved names use the double-underscore Sumo__ prefix, the same as _Sumo_SmallNumber
        /// and the other built-in names in the Formulas region.
        /// </summary>
        public const string _LoopBreakerDefaultValue = "Sumo__LoopBreakerDefault";
        public const string _MinStateVar = "Sumo__MinStateVar";
        public const string _MaxStateVar = "Sumo__MaxStateVar";

        #endregion

        #endregion

        #region Implicit Specifications

        public const string _ImplicitSpecificationMSheet = "Implicit specification";


        #endregion

        #region Plant Flow diagram

        public const string _PFDSheet = "Process flow diagram";

        public const string _Plant = "Plant";
        public const string _ProcessUnitCellFormat = "Process Unit";
        public const string _UnitComponentsCellFormat = "Unit components";

        #endregion

        #region Simple code

        public const string _SumoconvSheet = "Sumoconv";
        public const string _SpeciesSheet = "Species";
        public const string _ConcSheet = "conc";
        public const string _ActSheet = "act";
        public const string _HumanCellFormat = "human";
        public const string _ASCIICellFormat = "ASCII";
        public const string _SpeciesCellFormat = "Species";
        public const string _PFCString = "PFC";
        public const string _ParentString = "Parent";
        public const string _SumoNamespace = "Sumo";
        /// <summary>
        /// Ends in a double underscore, whereas _SumoNamespace is the bare word Sumo.
        /// </summary>
        public const string _Namespace = "NAMESPACE__";

        #endregion

        #region MODELS

        #region File & File Extensions

        public const string _ExcelFileExtension = ".xlsx";
        public const string _ModelFileExtension = ".xlsm";
        public const string _XMLExtension = ".xml";
        public const string _Column = ".xml";
        public const string _Row = "Row";
        #endregion

        #region Formulas

        #region Chemical Formulas

        /// <summary>
        /// The exclamation mark is a separate comment marker from the "//" held in _CommentLine.
        /// </summary>
        public const string _CommentSign = "!";
        public const string _NewLine = "\n";
        public const string _Tab = "\t";
        /// <summary>
        /// Operator fragments carry a space on each side, so "a" + _Assign + "b" gives "a = b".
        /// Matching text that has no spaces needs the char constants further down, such as
        /// _AssignChar.
        /// </summary>
        public const string _Assign = " = ";
        public const string _Multiply = " * ";
        public const string _Add = " + ";
        public const string _Division = " / ";
        public const string _Minus = " - ";
        /// <summary>
        /// Matches a slash followed by a dotted identifier and any number of empty "[]" pairs. In
        /// "x/L.SV[]" it matches "/L.SV[]"; in "a/b[i]" it matches only "/b", because "[i]" is not
        /// an empty pair.
        /// </summary>
        public const string _DivisionWithIdentifierPattern = "/[a-zA-Z_][.a-zA-Z0-9_]*([[][]])*";
        /// <summary>
        /// Matches mantissa, e or E, an optional sign and exponent digits: "1.5e-3" and "2E10" both
        /// match in full.
        /// </summary>
        public const string _ScientificNumberPattern = "[0-9]+(\\.[0-9]+)?[E|e][+|-]?([0-9]+)+";
        /// <summary>
        /// Has no sign slot, so "2E10" matches but "1.5e-3" does not, since a digit must come
        /// straight after the e.
        /// </summary>
        public const string _ScientificNr2Pattern = "[0-9]+(\\.[0-9]+)?[E|e]([0-9]+)+";
        /// <summary>
        /// The .* is greedy, so in "a[i] + b[j]" the single match runs from "a[" to the last "]",
        /// giving the whole "a[i] + b[j]" rather than two separate matches.
        /// </summary>
        public const string _SimpleArrayPattern = "\\w\\[.*\\]";

        /// <summary>
        /// Brackets that hold an identifier starting with a letter: "[i]" and "[L.x]" match, while
        /// "[1]" and "[i+1]" do not.
        /// </summary>
        public const string _ArrayRulePattern = "\\[[a-zA-Z][.\\w]*\\]";
        /// <summary>
        /// Lookbehind and lookahead leave the brackets out of the match, so in "SV[comp]" the match
        /// value is just "comp". The name may start with an underscore.
        /// </summary>
        public const string _ArrayIndexIdentifier = "(?<=\\[)[a-zA-Z_]+[\\w\\.]*(?=\\])";

        /// <summary>
        /// An r plus digits standing alone: it matches "r12" in "r12*2", but nothing in "var12" or
        /// "r12a", because no word character may touch either side.
        /// </summary>
        public const string _RatePattern = "(?<![\\w])r\\d+(?![\\w])";
        /// <summary>
        /// Built by joining _Non into the pattern; concatenating consts is itself a constant
        /// expression, so this stays const.
        /// </summary>
        public const string _AttributeRulePattern = "([" + _Non + "])?[a-zA-Z]+";

        /// <summary>
        /// Purely numeric indexers such as "[2]", "[ 3 ]" or "[1+2]" match; "[i]" does not, because
        /// letters are outside the class.
        /// </summary>
        public const string _ArrayNumberIndexerPattern = "\\[[\\s\\d|+|-]+\\]";

        /// <summary>
        /// Indexers that start with a name, with optional +n/-n offsets: "[i]", "[i+1]" and
        /// "[comp.x-2]" match. For "[i+1]" the trace is '[', then "i", then the offset "+1", then
        /// ']'. "[1]" fails, because a letter or underscore must come first.
        /// </summary>
        public const string _ArrayStringIndexerPattern = "[[][|-]{0,1}[a-zA-Z_]+[.a-zA-Z0-9_]*([+|-][0-9]+)*[]]";

        public const string _OpenBracket = "(";
        /// <summary>
        /// Format strings for string.Format: string.Format(_BracketFormat, "a+b") gives "(a+b)",
        /// and _Bracket2Format gives "[a+b]".
        /// </summary>
        public const string _BracketFormat = "({0})";
        public const string _OpenBracket2 = "[";
        public const string _Bracket2Format = "[{0}]";
        public const string _OpenBracket3 = "{";
        public const string _CloseBracket = ")";
        public const string _CloseBracket2 = "]";
        public const string _CloseBracket3 = "}";
        public const string _Less = "<";
        public const string _LessOrEqual = "<=";

        public const string _NumberMinusOne = "-1";
        public const string _NumberZeroPointFive = "0.5";
        public const string _NumberZero = "0";
        public const string _NumberOne = "1";
        public const string _NumberTwo = "2";
        public const string _NumberThree = "3";
        public const string _NumberFour = "4";
        public const string _NumberFive = "5";
        public const string _NumberSix = "6";
        public const string _NumberSeven = "7";
        public const string _NumberEight = "8";
        public const string _NumberNine = "9";

        public const string DefaultSection = "1";

        public const string _Yes = "Yes";

        /// <summary>
        /// Opens a parenthesis but does not close it. The caller appends the divisor and ")" to
        /// get, for example, "( Sumo__SmallNumber + x)".
        /// </summary>
        public const string _DivisionProtection = "( Sumo__SmallNumber + ";
        public const string _Sumo_SmallNumber = "Sumo__SmallNumber";
        public const string _Sumo_BigReal = "Sumo__BigReal";
        public const string _Sumo_BigInteger = "Sumo__BigInteger";
        /// <summary>
        /// Includes its own double quotes, so it is already a quoted string literal.
        /// </summary>
        public const string _Sumo_InitialString = "\"Sumo__InitialString\"";
        /// <summary>
        /// Same text as _False and _NumberZero.
        /// </summary>
        public const string _Sumo_InitialBool = "0";

        /// <summary>
        /// Call prefixes such as this one, _InsertCode, _InsertSum, _Execute and _Schedule end in
        /// "(", so a prefix or IndexOf search finds only call syntax, not a longer name such as
        /// "Created".
        /// </summary>
        public const string _Create = "Create(";

        /// <summary>
        /// Same text as PreviousSuffix.
        /// </summary>
        public const string _Prev = "_prev";
        #endregion

        #region Spread sheet

        public const string _MainModelStateParamInitSheet = "Components";
        public const string _ModelCodeSheet = "Code";
        public const string _FunctionsSheet = "Functions";
        public const string _UnitSheet = "Unit";
        public const string _ModelMeasuredVariablesSheet = "Calculated variables";
        public const string _EquilibriumMatrixSheet = "pH";
        public const string _CharBalCellFormat = "Charge balance and ionic strength";
        public const string _AlgebraicModelSheet = "Algebraic model";
        public const string _KineticMatrixSheet = "Model";
        public const string _StructureSheet = "Structure";
        //Gujer Kinetic Matrix sheets
        public const string _GujerKineticMatrixCellFormat = "Gujer kinetic matrix";
        public const string _GujerInfo = "Gujer";

        public const string _SystemSettingsSheet = "System settings";

        public const string _SystemConstantsSheet = "Constants";

        public const string _SUMOfunctionsCellFormat = "SUMO functions";

        public const string _CommonfunctionsCellFormat = "Common functions";

        public const string _CPPfunctionsCellFormat = "Built in C++ functions";

        public const string _ClassNameCellFormat = "Class name";
        public const string _InstanceNameCellFormat = "Instance name";
        public const string _PhCellFormat = "pH";
        public const string _GasPhaseCellFormat = "Gas phase";

        public const string _ModelsCAPCellFormat = "MODELS";

        public const string _PositionCellFormat = "Position";

        public const string _ModelParametersCellFormat = "MODELPARAMETERS";

        public const string _ConnectionsCellFormat = "Connections";

        public const string _AttributesCellFormat = "Attributes";
        public const string _Non = "Non-";
        public const string _ReactiveAttribute = "Reactive";
        public const string _Hidden = "Hidden";

        public const string _ConnectionCellFormat = "Connection";

        public const string _InternalConnectionsCellFormat = "Internal connections";

        public const string _ExternalConnectionsCellFormat = "External connections";
        public const string _TypeCellFormat = "Type";
        public const string _FromCellFormat = "From";
        public const string _ToCellFormat = "To";

        public const string _Q = "Q";
        public const string _F = "F";
        public const string _d = "d";
        public const string __dt = "_dt";

        public const string _MinAlgLoopVarCellFormat = "MinAlgLoopVar";
        public const string _MaxAlgLoopVarCellFormat = "MaxAlgLoopVar";
        public const string _StateVariablesCellFormat = "State variables";

        public const string _SymbolCellFormat = "Symbol";

        public const string _ContentCellFormat = "Content";
        public const string _NameCellFormat = "Name";

        public const string _ValueCellFormat = "Value";
        public const string _UnitCellFormat = "Unit";
        public const string _UnitNameCellFormat = "Unit name";

        public const string _RuleCellFormat = "Rule";

        public const string _ConditionCellFormat = "Condition";

        public const string _CodeCellFormat = "Code";
        public const string _RepeatCellFormat = "Repeat";


        public const string _Exempt = "Exempt";
        public const string _SumoSymbol = "SumoSymbol";

        public const string _LowLimitCellFormat = "Low limit";
        public const string _HighLimitCellFormat = "High limit";

        public const string _CommentCellFormat = "Principle/comment";

        public const string _ChargebalCellFormat = "ChargeBalance";

        /// <summary>
        /// The caption contains parentheses, so it needs Regex.Escape before it is used inside a
        /// pattern.
        /// </summary>
        public const string _RateExpressionCellFormat = "Rate expression (rj)";

        public const string _RowIndexCellFormat = "j";

        public const string _ReactionCellFormat = "Reaction";

        public const string _InfluentCellFormat = "Influent";
        public const string _PhaseCellFormat = "Phase";
        public const string _ParticleSizeCellFormat = "Particle size";
        public const string _HandlingCellFormat = "Handling";
        public const string _DampingCellFormat = "Damping";

        public const string _ChemicalFormulaCellFormat = "Chemical formula";

        /// <summary>
        /// Differs from _ChargebalCellFormat only in letter case; ordinal comparisons treat the two
        /// as different strings.
        /// </summary>
        public const string _ChargeCellFormat = "chargebalance";

        public const string _CodeLocationCellFormat = "Codelocation";
        public const string _InitialConcentrationCellFormat = "Initial concentration";
        public const string _InitialValueCellFormat = "Initial value";
        public const string _ExpressionCellFormat = "Expression";
        public const string _CalculationCellFormat = "Calculation";
        public const string _TargetCellFormat = "Target";
        public const string _MinimumCellFormat = "Minimum";
        public const string _MaximumCellFormat = "Maximum";
        public const string _DecimalsCellFormat = "Decimals";
        public const string _OperatorCellFormat = "Operator";

        /// <summary>
        /// A hash followed by digits: "#12" matches in "x #12", while "#Functions" (_FunctionBlock)
        /// does not, because a digit must follow the hash.
        /// </summary>
        public const string _CodeLocationPattern = "#[0-9]+";
        public const string _Hashmark = "#";
        public const string _ModelParameterSheet = "Parameters";
        public const string _KineticParams = "Kinetic parameters";
        public const string _StoichiometricParams = "Stoichiometric parameters";
        public const string _EquilibriumParams = "Equilibrium parameters";
        /// <summary>
        /// _DefaultValueCellFormat and _DefaultCellFormat hold the same text, so they cannot be
        /// told apart by value.
        /// </summary>
        public const string _DefaultValueCellFormat = "Default";
        public const string _DefaultCellFormat = "Default";
        /// <summary>
        /// Stoichiometry names take the form this prefix, a row number, an underscore and a name,
        /// which is what _GujierMatrixIndexPattern matches.
        /// </summary>
        public const string _StoichiometryPrefix = "v";
        #endregion

        #region Identifier

        /// <summary>
        /// The quoted-string alternative comes first, so a whole literal such as "\"abc\"" is one
        /// match and names inside it are not found separately. The identifier branch must not
        /// follow a digit: in "2e5 + x.y", "e5" is skipped and "x.y" matches. In "\"abc\" + k1" the
        /// matches are "\"abc\"" and "k1".
        /// </summary>
        public const string _IdentifierPattern = "(\\\"[^\"]*\\\")|(?<!\\d)[a-zA-Z][\\w\\.]*";
        /// <summary>
        /// Group 1 is the name; the match also takes one following character that is neither "("
        /// nor a name character, or the end of the text. Names right before "(" cannot match: in
        /// "a+f(b)" the matches are "a+" (group "a") and "b)" (group "b"), and "f" is skipped.
        /// </summary>
        public const string _IdentifierPatternNotFn = "([_a-zA-Z][a-zA-Z\\._0-9]*)([^(a-zA-Z\\._0-9]|$)";
        public const string _IdentifierPatternNoString = "([a-zA-Z_]+[.a-zA-Z0-9_]*)(?=(?:[^\"]*\"[^\"]*\")*[^\"]$)";
        /// <summary>
        /// Not anchored, so it finds "MODEL_12" inside "MODEL_12.x". "NO_MODEL" does not match,
        /// because no digits follow "MODEL_".
        /// </summary>
        public const string _ModelParameterPattern = "MODEL_[0-9]+";
        /// <summary>
        /// A v, digits, an underscore, then a dotted name: "v12_L.XB" matches in full.
        /// </summary>
        public const string _GujierMatrixIndexPattern = "v[0-9]+_[a-zA-Z_][.a-zA-Z0-9_]*";
        /// <summary>
        /// A name followed by an empty pair: "SV[]" matches, while "SV[i]" does not.
        /// </summary>
        public const string _IndexedIdentifier = "[a-zA-Z_][.a-zA-Z0-9_]*[[]]";
        /// <summary>
        /// No dots are allowed in the name, so in "L.x[i+1]" the match is "x[i+1]". "x[2]" also
        /// matches, since \w covers digits.
        /// </summary>
        public const string _IdentifierWithIndexer = "[a-zA-Z_]\\w*\\[\\w+([+|-][0-9]+)*\\]";
        public const string _ArrayIdentifier = "[a-zA-Z_]\\w*\\[\\]";
        /// <summary>
        /// The trailing bracket is optional, so both "comp" and "comp[" are full matches.
        /// </summary>
        public const string _IdentifierWithBracket = "[a-zA-Z_][.a-zA-Z0-9_]*[[]?";

        public const string _StringLiteralPattern = "\"[^\"]*\"";

        /// <summary>
        /// Anchored unsigned number: "12", "1.5", "3e5" and "2.e-3" match. "1E5" fails because only
        /// a lowercase e is accepted, and "1.2.3" fails at the second dot.
        /// </summary>
        public const string _NumberPattern = "^\\d+\\.?\\d*((e[+-]?)?\\d+)?$";
        
        /// <summary>
        /// Same as _NumberPattern but with an optional leading minus, so "-0.5" matches.
        /// </summary>
        public const string _RealNumberPattern = "^-?\\d+\\.?\\d*((e[+-]?)?\\d+)?$";
/// <summary>
/// The match includes the opening parenthesis, so "Math.pow(" is matched whole.
/// </summary>
public const string _MethodPattern = "[a-zA-Z_][.a-zA-Z0-9_]*[(]";
        public const string _CommentPattern = "(/\\*([\\r\\n]|.)*?\\*/)|(//.*)";
        /// <summary>
        /// Uses .NET balancing groups: each "(" pushes Depth and each ")" pops it, and
        /// (?(Depth)(?!)) rejects unbalanced text. For "InsertSum(f(a), (b+c)) + 1", the group
        /// "arguments" is "(f(a), (b+c))".
        /// </summary>
        public const string _InsertSumPattern = "InsertSum(?<arguments>\\((?>[^()]+|\\((?<Depth>)|\\)(?<-Depth>))*(?(Depth)(?!))\\))";
        #endregion

        #region Whitespace

        /// <summary>
        /// A run of any whitespace counts as one match, so replacing matches with a single space
        /// turns "a \t\n b" into "a b".
        /// </summary>
        public const string _WhitespacePattern = "[\\s]+";

        #endregion

        #region SafeFileName

        /// <summary>
        /// Matches each single character that is not a letter, digit, backslash, slash or hash.
        /// Replacing matches with "_" turns "Unit 1.x" into "Unit_1_x", while path separators stay.
        /// </summary>
        public const string _SafeFileName = "[^a-zA-Z0-9\\\\/#]";

        #endregion

        #region Code Headers

        public const string _SimpleCode = "Simple Code";
        public const string _UnsortableBlock = "Unsorted Block";

        public const string _Array = "Array";

        public const string _CppCode = "C++ Code";
        public const string _NewtonRaphson = "Newton-Raphson";
        public const string _Inputs = "Inputs";

        public const string _Outputs = "Outputs";

        public const string _IfBlock = "if block";
        public const string _SwitchCaseBlock = "Switch block";
        public const string _Condition = "Condition";
        public const string _null = "null";

        #endregion

        #region Table types

        public const string _LabeledArrayTableType = "Labeled array";
        public const string _EquilibriumMatrixTableType = "Equilibrium matrix";
        #endregion

        #region Models

        #region Variable Expansion Patterns

        /// <summary>
        /// The match includes one following character from the class, such as a space, "/", "*",
        /// "+" or "_". It is not anchored, so it also matches the tail of "PSV " or "xSV ". "SVx",
        /// and "SV" at the end of the text, do not match.
        /// </summary>
        public const string _SVExpansionPattern = "SV[\\s|/|*|+|-|_]";
        public const string _PSVExpansionPattern = "PSV[\\s|/|*|+|-|_]";
        public const string _PARExpansionPattern = "PAR[\\s|/|*|+|-|_]";
        public const string _CVARExpansionPattern = "CVAR[\\s|/|*|+|-|_]";
        /// <summary>
        /// A d, a dotted name, then dt: "dSNHdt" and "dL.SNHdt" match.
        /// </summary>
        public const string _DerivativeIdentifierPattern = "d[a-zA-Z_][.a-zA-Z0-9_]*dt";

        #endregion

        #region CVAR Group Infos
        public const string _kinCvarGroupInfo = "Kinetic calculated variables (Gujer)";
        public const string _stoCvarGroupInfo = "Stoichiometric calculated variables";
        public const string _equCvarGroupInfo = "Equilibrium calculated variables";
        //solver configuration cells
        public const string _Cvar = "CVAR";
        public const string _kinCvar = "kinCVAR";
        public const string _stoCvar = "stoCVAR";
        public const string _equCvar = "equCVAR";
        #endregion

        #region Parameters


        public const string _Par = "PAR";
        public const string _kinPar = "kinPAR";
        public const string _stoPar = "stoPAR";
        public const string _equPar = "equPAR";
        /// <summary>
        /// These three form InheritParams; _InheritkinPAR appears only in UnitSheetHeaders1.
        /// </summary>
        public const string _InheritkinPAR = "InheritkinPAR";
        public const string _InheritequPAR = "InheritequPAR";
        public const string _InheritstoPAR = "InheritstoPAR";

        #endregion

        #region State Variables

        public const string _AllSV = "SV";
        public const string _PSV = "PSV";
        public const string _xSV = "xSV";
        public const string _sSV = "sSV";
        public const string _cSV = "cSV";
        public const string _pHmodel = "pHmodel";
        public const string _pH = "pH";
        public const string _SALK = "SALK";
        public const string _SALK_calc = "SALK_calc";
        public const string _alkalinityerror = "alkalinityerror";
        public const string _OdeSolverAlg = "SolverAlg";

        #endregion

        #endregion

        #region System Settings

        public const string _SectionIdCellFormat = "Section ID";

        public const string _SolverTypeCellFormat = "Solver Type";

        public const string _SolverNameCellFormat = "Solver Name";

        #endregion

        #endregion

        #endregion

        #region MODELS Patterns

        /// <summary>
        /// Examples that match are "L.SV", "L.xSV" and "L.cSV". _GazSVPattern has the same shape
        /// with a G.
        /// </summary>
        public const string _LiquidSVPattern = "L.[x|s|c]?SV";

        public const string _GazSVPattern = "G.[x|s|c]?SV";

        /// <summary>
        /// Both the phase prefix and the particle letter are optional: "L.xSV", "G.SV", "sSV" and
        /// plain "SV" all match.
        /// </summary>
        public const string _LiquidOrGasSVPattern = "([L|G][.])?[x|s|c]?SV";

        /// <summary>
        /// Not anchored, so "InheritkinPAR" contains a match, "kinPAR". Plain "PAR" matches as
        /// well.
        /// </summary>
        public const string _ksePARPattern = "(kin|sto|equ)?PAR";

        public const string _kseCVARPattern = "(kin|sto|equ)?CVAR";

        public const string _CommentLine = "//";

        /// <summary>
        /// Marker lines start with "//", so the line branch of _CommentPattern matches them, and
        /// stripping comments with that pattern removes these markers too.
        /// </summary>
        public const string _IfBlockStart = "// if block start";
        public const string _IfBlockEnd = "// if block end";
        public const string _CppBlockStart = "// cpp block start";
        public const string _CppBlockEnd = "// cpp block end";
        public const string _AlgebraicLoopStart = "// algebraic loop start";
        public const string _AlgebraicLoopEnd = "// algebraic loop end";
        public const string _CommentSection = "/*";
        public const string _QuotationMark = "\"";

        public const string _chargebalanceerror = "chargebalanceerror";
        public const string _ionicstrengtherror = "ionicstrengtherror";
        public const string _mu_calc = "IS_calc";
        public const string _mu_inp = "IS";

        public const string _IdentifierSV_0 = "SV_0";

        public const string _Rate = "rate";
        public const string _RatePrefix = "rate_";

        public const string _Underscore = "_";
        public const string _DoubleUnderscore = "__";
        public const string _Comma = ",";
        public const string _Semicolon = ";";
        public const string _Colon = ":";
        public const string _Dot = ".";
        /// <summary>
        /// Joined at compile time from _Dot, giving "..".
        /// </summary>
        public const string _DoubleDot = _Dot + _Dot;
        public const string _Zero = "zero";

        /// <summary>
        /// _True and _False are the digits "1" and "0", not the words held in _TRUE, _true and
        /// _FALSE. There is no lowercase false constant in this class.
        /// </summary>
        public const string _TRUE = "TRUE";
        public const string _true = "true";
        
        public const string _FALSE = "FALSE";
        public const string _True = "1";
        public const string _False = "0";
        public const string _ArrayBrackets = "[]";
        public const string _Whitespace = " ";
        public const string _EmptyString = "";
        /// <summary>
        /// Same text as _MODEL_.
        /// </summary>
        public const string _ModelColumnReplacement = "MODEL_";
        public const string _PUColumnReplacement = "PU_";
        public const string _ModelColumnReplacementSV = "_SV";
        public const string _ModelColumnReplacementPAR = "_PAR";
        public const string _InsertCode = "Insert(";
        /// <summary>
        /// The literal prefix of what _InsertSumPattern matches.
        /// </summary>
        public const string _InsertSum = "InsertSum(";
        public const string _Execute = "Execute(";
        public const string _Schedule = "Schedule(";
        public const string _InitCondIntStateVars = "initial conditions for integrated state variables";
        public const string _ModelParameters = "all models and units in xlsx parameters";
        public const string _AllModels = "all models and units.xlsx";
        public const string _ModelFile = "model definition";
        public const string _EquilibriumMatrix = "equilibrium chemistry";
        public const string _ProcessRates = "Process Rates";
        public const string _ComponentRates = "Component Rates";
        public const string _Stoichiometry = "Stoichiometry";
        #endregion

        #region Sumo slang validation

        public const string _SumoSlangDefFile = "Softwarespecifications";
        public const string _SumoslangSheet = "Sumoslang";
        public const string _MathFunctionsCellFormat = "ww math functions";
        public const string _Symbol2CellFormat = "symbol";
        public const string _DefinitionCellFormat = "definition";
        public const string _DataTypeCellFormat = "Data Type";
        public const string _Sum = "sum";
        public const string _Dimension = "Dimension";

        #endregion

        #region Sumo slang Datatype String

        public const string _Integer = "Integer";
        public const string _Boolean = "Boolean";
        public const string _String = "String";

        // Unprefixed names used by ExcelParser and SimpleAssignment for the constants above.
        public const string Integer = _Integer, Dimension = _Dimension, Boolean = _Boolean, String = _String;
        /// <summary>
        /// Each alias is a const set from another const, so it always holds exactly its source's
        /// value and changes with it.
        /// </summary>
        public const string RuleBase = _RuleBase, Final = _Final, Event = _Event, Hidden = _Hidden;
        public const string Symbol = _SymbolCellFormat, Name = _NameCellFormat, Unit = _UnitCellFormat, Rule = _RuleCellFormat;
        public const string Decimals = _DecimalsCellFormat, Expression = _ExpressionCellFormat, Value = _ValueCellFormat;
        public const string Minimum = _MinimumCellFormat, Maximum = _MaximumCellFormat;

        #endregion

        #region Separator

        public const string _ToSeparator = "to";
        /// <summary>
        /// Opens a C-style loop header that ends right after the type, so the index name, the
        /// bounds and ")" follow; for example "for (int i = 0; ...".
        /// </summary>
        public const string _ForString = "for (int ";

        #endregion
        #region RegEx pattern

        /// <summary>
        /// Matches a literal dot: Regex.Split("L.SV", _DotPattern) gives "L" and "SV".
        /// </summary>
        public const string _DotPattern = "[.]";

        public const char _WhitespaceChar = ' ';
        public const char _AddChar = '+';
        public const char _MinusChar = '-';
        /// <summary>
        /// An en dash (U+2013), a different character from _MinusChar; a comparison against '-'
        /// does not match it.
        /// </summary>
        public const char _LongMinusChar = '–';
        public const char _DivisionChar = '/';
        public const char _OpenBracketChar = '(';
        public const char _OpenBracket2Char = '[';
        public const char _CloseBracketChar = ')';
        public const char _CloseBracket2Char = ']';

        public const char _DotChar = '.';
        public const char _UndersocreChar = '_';
        public const char _CommaChar = ',';
        public const char _SemicolonChar = ';';
        public const char _AssignChar = '=';
        #endregion
        #region Dimensions 

        public const string _Liquid = "Liquid";
        public const string _LiquidL = "L";
        public const string _LiquidLDot = "L.";
        public const string _Gas = "Gas";
        public const string _GasG = "G";
        public const string _GasGDot = "G.";
        public const string _Solid = "Solid";
        public const string _SolidS = "S";
        public const string _SolidSDot = "S.";
        /// <summary>
        /// Variable-length lookbehind, which .NET supports, keeps the call name out of the match:
        /// in "Flow(G.out)" the match is "G.".
        /// </summary>
        public const string _ConnectionTypePattern = "(?<=\\w+\\()[L|G|S]\\.(?=\\w+\\))";

        public const string _Inp = "inp";
        public const string _Out = "out";

        /// <summary>
        /// Built by const concatenation. In "Q(L.inp)" the match is "inp"; in "Q(L.x)" there is
        /// none.
        /// </summary>
        public const string _PortDirectionPattern = "(?<=\\w+\\([L|G|S]\\.)((" + _Inp + ")|(" + _Out + "))(?=\\))";

        

        public const string _ParticleSize_X = "X";
        /// <summary>
        /// Same value as _SolidS, so the two cannot be told apart by value.
        /// </summary>
        public const string _ParticleSize_S = "S";
        public const string _ParticleSize_C = "C";

        #endregion

        #region Common Abbreviations
        public const string _H_Integrated = "Integrated";
        public const string _H_Set = "Set";
        public const string _H_Measured = "Measured";
        public const string _H_Balancing = "Balancing";
        public const string _H_Equilibrium = "Equilibrium";
        public const string _H_Mapped = "Mapped";
        public const string _H_Default = "Default";
        public const string _H_Algebraic = "Algebraic";
        public const string _CalculatedGas = "Calculated gas";
        #endregion

        #region Sumo Abbreviations
        public const string ModelNode = "model";
        public const string SystemsettingsNode = "systemsettings";
        public const string SystemparameterNode = "systemparameter";
        public const string ParameterNode = "parameter";
        public const string CNameAttr = "cname";
        public const string NamespaceAttr = "namespace";
        public const string NameAttr = "name";
        public const string InputAttr = "input";
        public const string InputNode = "input";
        public const string SymbolAttr = "symbol";
        public const string InputInitialAttr = "initial";
        public const string InputMinimumAttr = "minimum";
        public const string InputMaximumAttr = "maximum";
        public const string OutputAttr = "output";
        public const string OutputNode = "output";
        public const string DataTypeAttr = "datatype";
        public const string Dimensions = "dimensions";
        public const string ArrayDimensionVariables = "arrayDimensionVariables";
        public const string ValueTypeAttr = "valuetype";
        public const string ValueAttr = "value";
        public const string VariabledefinitionsNode = "variabledefinitions";
        public const string VariableNode = "variable";
        public const string TypeAttr = "type";
        public const string RoleAttr = "role";
        public const string DependsOnAttr = "dependsOn";
        public const string SumoSymbolNode = "sumosymbol";
        public const string FormatstringNode = "formatstring";
        public const string UnitNode = "unit";
        public const string CodeblocksNode = "codeblocks";
        public const string BlockNode = "block";
        public const string BlocksectionNode = "blocksection";
        public const string IdAttr = "id";
        public const string CodeNode = "code";
        public const string SolverNode = "solver";
        public const string DefaultValue = "default";
        public const string Activate = "activate";
        public const string StepperAttr = "stepper";
        public const string ReturnNode = "return";
        public const string ForamtInfo = "some format information";
        public const string UnitInfo = "some unit information";
        #endregion
        #region If Block
        public const string _if = "if";
        public const string _else = "else";
        /// <summary>
        /// Contains a space, so splitting on whitespace breaks it into _else and _if.
        /// </summary>
        public const string _elseif = "else if";
        public const string _EqualsNumeric = "==";
        #endregion
        #region Switch Block
        public const string _Switch = "switch";
        public const string _Case = "case";
        public const string _Default = "default";
        public const string _Break = "break";
        public const string _pow = "pow";
        /// <summary>
        /// In C++, '^' is bitwise XOR, not a power operator, so a spreadsheet "a^2" has to become a
        /// pow call such as "pow(a, 2)" to keep its meaning.
        /// </summary>
        public const char _excelPowChar = '^';
        public const string _E = "E";
        public const string _e = "e";

        #endregion

        #region Function Block
        public const string _Return = "return";
        #endregion
        #region Units and identifiers
        public const string ErrorSuffix = "_error";
        /// <summary>
        /// Same text as _Prev.
        /// </summary>
        public const string PreviousSuffix = "_prev";
        #endregion

        #region Parse File
        public const string FakeAssignment = "FakeAssignment";

        #endregion

        #region MSheet

        public const string EventCallRule = "Call";
        public const string EventNow = "Now";

        #endregion
        #region  SysW


        public const string _NodeType = "Node Type";
        public const string _FullName = "Full Name";
        public const string _UnitArr = "Unit #/ Array #";
        public const string _Model = "Model";

        #region SimulationSpecification 1 xls sumconv mapping

        public const string _InfSourceUnit = "Influent Source Unit #";

        public const string _EffSourceUnit = "Effluent Unit Process #";

        public const string _MappingTable = "Mapping table";

        public const string _PRO2DName = "PRO2D Name";
        public const string _SumoName = "Sumo Name";

        #endregion

        #endregion

        #region  Model Signals
        public const string MODEL_DOT = "MODEL.";

        public const string _MODEL_ = "MODEL_";

        public const string _NOMODEL_ = "NO_MODEL";

        public const string _Model_1 = "MODEL_1";

        public const string _TO = "TO";

        #endregion

        #region Exceptions
        /// <summary>
        /// A format string; the missing name goes into {0} through string.Format.
        /// </summary>
        public const string LanguageDefinitionNotFound = "The language definition in excel didn't found in Properties.Constants: {0}";

        #endregion

        #region Language


        public const string KeyColumnInMultiLanguages = "Key";

        /// <summary>
        /// These fragments start with a backslash. On Windows, Path.Combine treats such a second
        /// argument as rooted and returns it alone, dropping the first path, so join them by string
        /// concatenation instead.
        /// </summary>
        public const string DebugPath = "\\bin\\Debug";
        public const string ResourcesExtension = ".resx";
        public const string PropertiesPath = "\\Properties\\Resources";
        public const string LanguageFilePath = "c:\\temp\\lang.xlsx";
        public const string LanguageSheet = "Translate";
        public const string ErrorXLSsheetempty = "XLS sheet is empty!";

        #endregion
        #region Data Scource Reader

        /// <summary>
        /// A shared mutable list in declaration order, with _Unspecified at index 0 and 17 entries
        /// in all. Contains is case-sensitive, and _ParameterAlias and _Codelocation are not
        /// members.
        /// </summary>
        public static IList<string> CodeLocations = new List<string>
        {
             _Unspecified,
            _LoadBlock,
            _ZeroTime,
            _DataComm,
            _AlgebraicLoop,
            _Equilibrium,
            _Integrated,
           _SteadyState,
            _Algebraic,
           _Event,
            _RuleBase,
            _Final,
            _Energy,
            _Dynamic,
            _Accumulated,
            _SaveAccumulated,
            _DataIn
        };


        /// <summary>
        /// An array in a static, non-readonly field, so both the field and its elements can be
        /// changed by any caller.
        /// </summary>
        public static string[] InheritParams = new[]
            {_InheritkinPAR, _InheritequPAR , _InheritstoPAR};

        /// <summary>
        /// Five single-letter index names; each matches _ArrayIndexIdentifier when written inside
        /// brackets, as in "[k]".
        /// </summary>
        public static List<string> _Indexers = new List<string>()
        {
            "i", "j", "k", "l", "m"
        };

        /// <summary>
        /// Uses the default case-sensitive ordinal comparer, so Contains("integrated") is false.
        /// The nine entries include _CalculatedGas, which is not an _H_ constant.
        /// </summary>
        public static HashSet<string> Handlings
            = new HashSet<string>()
            {_H_Integrated,
          _H_Set,
          _H_Measured,
          _H_Balancing,
          _H_Equilibrium,
          _H_Mapped,
          _H_Default,
          _H_Algebraic,
          _CalculatedGas};

        /// <summary>
        /// A static field, not a const, so it can be reassigned. It holds a format string with {0}
        /// for the rejected text.
        /// </summary>
        public static string _UnspecifiedCodLocationMessage = "The string {0} is not a valid code location!";

        /// <summary>
        /// Seven captions in this order; UnitSheetHeaders2 holds five, without _ReactiveAttribute
        /// and _InheritkinPAR.
        /// </summary>
        public static IEnumerable<string> UnitSheetHeaders1
            = new List<string>() { _ConnectionsCellFormat, _PositionCellFormat, _ReactiveAttribute, _ModelsCAPCellFormat, _InheritkinPAR, _InheritstoPAR, _InheritequPAR};

        public static IEnumerable<string> UnitSheetHeaders2
            = new List<string>() { _ConnectionsCellFormat, _PositionCellFormat, _ModelsCAPCellFormat, _InheritstoPAR, _InheritequPAR };

        #endregion
    }
    #endregion
    #region Private
    #endregion
    #endregion

}
