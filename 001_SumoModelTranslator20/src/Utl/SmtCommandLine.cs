/*
 * Reads the process's command-line arguments into an SmtCmd in two steps. ArgsToDict keys each
 * positional argument by its index as a string, and each option by its own text with a value or an
 * empty string. Parse then maps index 1 to the instance file and any higher index to the output
 * file, and sets a field for each known option. Unknown options are ignored. A usage error is
 * returned with an empty SmtCmd when nothing follows the program path or no instance file was
 * found.
 */
namespace Utl
{
	using System;
	using System.Collections.Generic;

	public static class SmtCommandLine
	{
		public const char OptionMarker = '-';

		public const string NoSort = "-nosort";
		public const string Debug = "-debug";
		public const string TraceLevel = "-trace";
		public const string AddPath = "-addpath";
		public const string Alias = "-alias";
		public const string EmitBlockCount = "-blockcount";
		public const string EmitCoreLogging = "-corelogging";
		public const string Balancing = "-balancing";

		public static (SmtCmd, IError) Parse()
		{
			Dictionary<string, string> argDict = ArgsToDict();

			// Entry "0" is the program path, so fewer than two entries means nothing was passed
			// after it.
			if (argDict.Count < 2)
			{
				return (new SmtCmd(), new SmtError() { Code = SmtError.CmdUsage });
			}

			var smtCmd = new SmtCmd();
			foreach (var key in argDict.Keys)
			{
				var value = argDict[key];
				// Index 0 is the program path and matches neither branch.
				if (int.TryParse(key, out var index))
				{
					if (index == 1)
						smtCmd.InstanceFile = value;
					else if (index > 1)
						smtCmd.OutputFile = value;
				}
				else switch (key)
				{
					case SmtCommandLine.NoSort:
						smtCmd.Nosort = true;
						break;
					case SmtCommandLine.Debug:
						smtCmd.Debug = true;
						break;
					case SmtCommandLine.TraceLevel:
						int.TryParse(value, out var level);
						// A missing or non-numeric value, or 0, gives level 1: "-trace 2" gives 2,
						// while "-trace" alone gives 1.
						smtCmd.TraceLevel = level == 0 ? 1 : level;
						break;
					case SmtCommandLine.AddPath:
						smtCmd.AddPath = value;
						break;
					case SmtCommandLine.Alias:
						smtCmd.Alias = true;
						break;
					case SmtCommandLine.EmitBlockCount:
						smtCmd.EmitBlockCount = true;
						break;
					case SmtCommandLine.EmitCoreLogging:
						smtCmd.EmitCoreLogging = true;
						break;
					case SmtCommandLine.Balancing:
						smtCmd.Balancing = true;
						break;
				}
			}

			if (string.IsNullOrEmpty(smtCmd.InstanceFile))
			{
				return (new SmtCmd(), new SmtError() { Code = SmtError.CmdUsage });
			}

			return (smtCmd, null);
		}

		private static Dictionary<string, string> ArgsToDict()
		{
			var args = Environment.GetCommandLineArgs();
			var argDict = new Dictionary<string, string>();
			for (var input = 0; input < args.Length; input++)
			{
				var arg = args[input];
				if (string.IsNullOrEmpty(arg)) continue;
				if (arg[0] != SmtCommandLine.OptionMarker)
				{
					// The key is the argument's position in the whole list. In "smt.exe -debug
					// plant.xlsx" the file has index 2 and becomes the output file, so no instance
					// file is set and usage is reported.
					argDict[input.ToString()] = arg;
					continue;
				}
				// An option that takes a value (-trace, -addpath) takes the next argument as its
				// value unless that argument starts with '-'. Other flags take no value.
				var nextArg = input < args.Length - 1 ? args[input + 1] : "";
				if ((arg == SmtCommandLine.TraceLevel || arg == SmtCommandLine.AddPath)
					&& !string.IsNullOrEmpty(nextArg) && nextArg[0] != SmtCommandLine.OptionMarker)
				{
					argDict[arg] = nextArg;
					++input;
				}
				else
				{
					// A repeated option overwrites its earlier entry.
					argDict[arg] = "";
				}
			}
			return argDict;
		}
	}
}
