using System;

namespace ProcessCodeReader.Constants
{
	/// <summary>
	/// The column names used by the parser.
	/// </summary>
	public class ColumnName
	{
		/// <summary>
		/// Language reference
		/// </summary>
		public static readonly string English = "English";
		/// <summary>
		/// The Symbol column header
		/// </summary>
		public const string Symbol = "Symbol";
		/// <summary>
		/// The C++ Inputs column header
		/// </summary>
		public const string CppInputs = "Inputs";
		/// <summary>
		/// The C++ Outputs column header
		/// </summary>
		public const string CppOutputs = "Outputs";
		/// <summary>
		/// The If Block Operator column header
		/// </summary>
		public const string IfBlockOperator = "Operator";
		/// <summary>
		/// The If Block Condition column header
		/// </summary>
		public const string IfBlockCondition = "Condition";
		/// <summary>
		/// The Unit Component column header
		/// </summary>
		public const string UnitComponent = "Unit component";
		/// <summary>
		/// The Unit Name column header
		/// </summary>
		public const string UnitName = "Unit name";
		/// <summary>
		/// The Variable Type column header
		/// </summary>
		public static readonly string VariableType = "Variable type";
		/// <summary>
		/// The Label column header
		/// </summary>
		public const string Label = "Label";
		/// <summary>
		/// The Expression column header
		/// </summary>
		public const string Expression = "Expression";
		/// <summary>
		/// The Name column header
		/// </summary>
		public const string Name = "Name";
		/// <summary>
		/// The Class column header
		/// </summary>
		public const string Class = "Class";
		/// <summary>
		/// The Default column header
		/// </summary>
		public const string Default = "Default";
		/// <summary>
		/// The Value column header
		/// </summary>
		public const string Value = "Value";
		/// <summary>
		/// The Unit column header
		/// </summary>
		public const string Unit = "Unit";
		/// <summary>
		/// The Rule column header
		/// </summary>
		public const string Rule = "Rule";
		/// <summary>
		/// The Models column header
		/// </summary>
		public const string Models = "Models";
		/// <summary>
		/// The From column header
		/// </summary>
		public const string From = "From";
		/// <summary>
		/// The To column header
		/// </summary>
		public const string To = "To";
		/// <summary>
		/// The Human column header
		/// </summary>
		public const string Human = "Human";
		/// <summary>
		/// The ASCII column header
		/// </summary>
		public const string ASCII = "ASCII";
		/// <summary>
		/// The Phase column header
		/// </summary>
		public const string Phase = "Phase";
		/// <summary>
		/// The Particle Size column header
		/// </summary>
		public const string ParticleSize = "Particle size";
		/// <summary>
		/// The Handling column header
		/// </summary>
		public const string Handling = "Handling";
		/// <summary>
		/// The Row Index column header
		/// </summary>
		public const string RowIndexer = "j";
		/// <summary>
		/// The Decimals column header
		/// </summary>
		public const string Decimals = "Decimals";
		/// <summary>
		/// The Principle/comment column header
		/// </summary>
		public const string Principle = "Principle/comment";
		/// <summary>
		/// The Comments column header
		/// </summary>
		public const string Comment = "Comments";
		/// <summary>
		/// The Direction column header
		/// </summary>
		public const string Direction = "Direction";
		/// <summary>
		/// The Low limit column header
		/// </summary>
		public const string LowLimit = "Low limit";
		/// <summary>
		/// The High limit column header
		/// </summary>
		public const string HighLimit = "High limit";
		/// <summary>
		/// The Initial column header
		/// </summary>
		public const string InitialValue = "Value";
		/// <summary>
		/// The Target column header
		/// </summary>
		public const string Target = "Target";
		/// <summary>
		/// The Minimum column header
		/// </summary>
		public const string Minimum = "Minimum";
		/// <summary>
		/// The Maximum column header
		/// </summary>
		public const string Maximum = "Maximum";
		/// <summary>
		/// The Valid column header
		/// </summary>
		public const string Valid = "Valid";
		/// <summary>
		/// The Invalid column header
		/// </summary>
		public const string Invalid = "Invalid";
	}

	/// <summary>
	/// Constants for code sheet reading.
	/// </summary>
	public class Reader
	{
		/// <summary>
		/// The name of the code sheet
		/// </summary>
		public const string CodeSheet = "Code";
		/// <summary>
		/// The name of the table sheet
		/// </summary>
		public const string Parameters = "Parameters";
		/// <summary>
		/// The name of the language sheet (if present)
		/// </summary>
		public const string LanguageSheet = "Language";
		/// <summary>
		/// The default table group when none is assigned
		/// </summary>
		public const string DefaultTableGroup = "1";
		/// <summary>
		/// A character that is replaced with any illegal character in XML strings
		/// </summary>
		public const string XmlNameReplacement = "_";
		/// <summary>
		/// Indexes are separated by commaas in code files
		/// </summary>
		public const char IndexSeparator = ',';
		/// <summary>
		/// The XML allowed character for Index separation
		/// </summary>
		public const char IndexSeparatorReplacement = '_';
		/// <summary>
		/// The actuel body for C++ input or output
		/// </summary>
		public const string Balancing = "Balancing";
		/// <summary>
		/// The tag prefix
		/// </summary>
		public const string Tag = "$";
		/// <summary>
		/// Char version of the tag.
		/// </summary>
		public const char TagChar = '$';
		/// <summary>
		/// The row number
		/// </summary>
		public const string RowNumber = "$row";
		/// <summary>
		/// Regex pattern for capture argument in parenthesis
		/// </summary>
		public const string Arg = @"(?<=\().*(?=\))";
		/// <summary>
		/// Regex for removing characters in XML strings
		/// </summary>
		public const string XmlName = @"[^\w]";
	}

	/// <summary>
	/// Tables types found under the Type column and how they are processed when sorting code.
	/// </summary>
	public class TableType
	{
		/// <summary>
		/// These values are matched against the Type column, so a changed string stops matching
		/// sheets that use the old text.
		/// </summary>
		public const string Empty = "Empty";
		public const string Instance = "Instance";
		public const string Attribute = "Attribute";
		public const string AttributeGroup = "AttributeGroup";
		public const string Model = "Model";
		public const string Handling = "Handling";
		public const string Port = "Port";
		public const string Array = "Array";
		/// <summary>
		/// Unlike the other values, this one is lower case ("if block"), so a match against the
		/// Type column is only found when the case agrees.
		/// </summary>
		public const string IfBlock = "if block";
		public const string PartialIfBlock = "Partial if block";
		public const string CppCode = "C++ Code";
		public const string EquMatrix = "Equilibrium matrix";
		public const string LabeledArray = "Labeled array";
		public const string InternalConnection = "Internal connection";
		public const string ExternalConnection = "External connection";
		public const string NRBlock = "Newton-Raphson";
		public const string Unsorted = "Unsorted";
		/// <summary>
		/// The constant name and its value differ, so code that compares against
		/// "SolverConfiguration" uses this member.
		/// </summary>
		public const string AlgebraicLoop="SolverConfiguration";
		public const string Appearance="Appearance";
		public const string Tool = "Tool";

	}
}
