/*
 * Represents one error as a numeric code plus optional format arguments. Further errors are linked
 * through Next into a singly linked chain. Error walks the chain from this node and writes one
 * line per node whose code has a message. Append attaches another SmtError at the tail. The
 * code-to-message table is built on first use and shared by all instances.
 */
namespace Utl
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	/// <summary>Error messages produced by SMT</summary>
	public class SmtError : IError, IErrorAppender
	{
		private const string MsgInipath = "Missing ini path.";
		private const string MsgFileFormat = "Incorrect file format of {0}.";
		private const string MsgHeaderGap = "Gap in table header in row: {0}.";
		private const string MsgHeaderDup = "Duplicates in table header in row: {0}.";
		private const string MsgTableName = "Missing table name in row: {0}.";
		private const string MsgCppExpression = "Missing Expression column in row: {0}.";
		private const string MsgIfblock = "Missing 'if block' table type in row: {0}.";
		private const string MsgFileNotFound = "File missing: {0}.";
		private const string MsgFileError = "File error: {0}.";
		private const string MsgPathError = "The process code path cannot be determined from: {0}.";
		/// <summary>
		/// Returned as a whole for CmdUsage. The text contains no braces, so it needs no format
		/// arguments.
		/// </summary>
		private const string MsgCmdUsage = @"
Usage:
SMT<n>.exe <instance_file> [<output_file>] [-nosort] [-noexpand]
[-debug] [-trace n] [-addpath <path_without_ending_backslash>]

- If <instance_file> is given with absolute path it should be in the
  'Plant instances' folder and the search root will be set the 'Process code' folder
- In case of relative path the search root will be set to the folder of the
  <instance_file> (for testing plant files extracted in a single folder)
- <output_file> is the output XML file name with full path. If missing, the file name
  of the first argument is used and the XML will be created in the search root folder.
  In case of relative path the working directory is used to create the output file.
- Options with or without parameters:
	* -nosort, skip sorting
	* -debug, include debug information
	* -blockcount, emits a counter for every code location block
	* -corelogging, emits core logging functions for every code location block
	* -trace n, specify verbosity level of console messages (1, 2 are accepted)
	* -addpath path, specify additional search path(s) separated with ';'
	* -alias, need variable aliasing
	* -blockcount, include code block counter variable in XML
	* -corelogging, include core logging in XML
	* -balancing, include mass balancing state variables from model

Examples:
1.) SMT.exe ""C:\Process code\Plant instances\plant.xlsx"" -nosort -addpath ""C:\Other process code;C:\Yet another process code""

2.) SMT.exe test\plant.xlsx C:\Output\some_file.xml";

		public const int Inipath = 1;
		public const int FileFormat = 2;
		public const int HeaderGap = 3;
		public const int HeaderDup = 4;
		public const int TableName = 5;
		public const int CppExpression = 6;
		public const int Ifblock = 7;
		public const int FileNotFound = 8;
		public const int FileError = 9;
		public const int PathError = 10;
		public const int CmdUsage = 11;

		/// <summary>
		/// Null until InitMessages first runs; Error calls it before every lookup.
		/// </summary>
		private static Dictionary<int, string> Messages;

		/// <summary>
		/// Matches one of the constants above. The default 0 has no message, so such a node adds no
		/// line.
		/// </summary>
		public int Code;
		public object[] MessageArgs;
		public SmtError Next;

		public string Error()
		{
			InitMessages();

			StringBuilder buffer = SumoStringBuilderCache.Acquire();
			for (SmtError e = this; e != null; e = e.Next)
			{
				// Codes without a message are skipped silently rather than reported.
				if (Messages.Keys.Contains(e.Code))
				{
					// With MessageArgs null the template is written as is, for example "File
					// missing: {0}.". With arguments {"plant.xlsx"} it becomes "File missing:
					// plant.xlsx.".
					buffer.AppendLine((e.MessageArgs == null) ? Messages[e.Code] : string.Format(Messages[e.Code], e.MessageArgs));
				}
			}

			return SumoStringBuilderCache.GetStringAndRelease(buffer);
		}

		public bool Append(IError err)
		{
			// A null or non-SmtError argument returns false and leaves the chain unchanged.
			SmtError smtErr = err as SmtError;
			if (smtErr == null)
			{
				return false;
			}

			SmtError traversedErr = this;
			// Walks to the last node, so appending costs time proportional to the chain length.
			while (traversedErr.Next != null)
			{
				traversedErr = traversedErr.Next;
			}

			traversedErr.Next = smtErr;

			return true;
		}

		private static void InitMessages()
		{
			if (Messages != null)
			{
				return;
			}

			Messages = new Dictionary<int, string>()
				{
					{ Inipath, MsgInipath },
					{ FileFormat, MsgFileFormat },
					{ HeaderGap, MsgHeaderGap },
					{ HeaderDup, MsgHeaderDup },
					{ TableName, MsgTableName },
					{ CppExpression, MsgCppExpression },
					{ Ifblock, MsgIfblock },
					{ FileNotFound, MsgFileNotFound },
					{ FileError, MsgFileError },
					{ PathError, MsgPathError },
					{ CmdUsage, MsgCmdUsage },
				};
		}
	}
}
