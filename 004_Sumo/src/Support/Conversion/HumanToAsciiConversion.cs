/*
 * Turns human-readable names into identifiers made only of ASCII letters, digits and underscores,
 * and builds "Sumo__..." variable names for process units, connectors and pipes. Translate uses
 * the system code passed to Init: a bracketed key found in its species parameters becomes "conc_"
 * plus that parameter's ASCII name, and its SumoConv pairs are substituted before leftover
 * characters are replaced. Init must therefore run before any non-empty string is translated.
 * Every SumoName overload ends in Translate, so the "..", "<<" and "." in the assembled names are
 * normalized there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Sumo.Logic.Plants;
using Sumo.Support.Logging;
using System.Diagnostics.CodeAnalysis;
using Sumo.Logic.SystemCodes;

namespace Sumo.Support.Conversion
{
	static class HumanToAsciiConversion
	{
		public static ISystemCode _systemcode = null;
		public static void Init(ISystemCode systemcode)
		{
			_systemcode = systemcode;
		}
		private static Regex _toascii = new Regex(@"[^_a-zA-Z0-9]", RegexOptions.Compiled);
		private static Regex _equilibrium = new Regex(@"\[(.+)\]", RegexOptions.Compiled);
		/// <summary>
		/// Matches "__", then a run in which underscores never appear twice in a row, then
		/// "__&lt;&lt;". Replacing it with "__" drops that whole segment, so "a__b_c__&lt;&lt;d"
		/// becomes "a__d".
		/// </summary>
		private static Regex _backnamespace = new Regex(@"__(_?[^_])*__\<\<", RegexOptions.Compiled);
		public static string DecimalSeparator
		{
			get;
			set;
		}
		public static string NormalizeUserString(string str)
		{
			return new ProcessCodeReader.DefaultPreProcessor().Replace(str);
		}

		/// <summary>
		/// Only the text before the first '[' is translated, and the bracket suffix is kept
		/// verbatim, so "a.b[3]" becomes "a_b[3]" when no SumoConv pair applies.
		/// </summary>
		public static string TranslateWithPotentialArray(string human, string unknownchar = "_")
		{
			int j = human.IndexOf("[");
			if (j < 0)
			{
				return Translate(human, unknownchar);
			}
			return Translate(human.Substring(0, j),"_") + human.Substring(j);
		}
		public static string Translate(string human, string unknownchar = "_")
		{
			if (string.IsNullOrEmpty(human))
				return "";
			string d = human;
			d = d.Replace("[]", "");

			// implemented as generic thing because it's very hacky and we dont need to add a whole lot of metadata about
			// generated procunits
			Match match = _equilibrium.Match(d);
			// The greedy group spans from the first '[' to the last ']'. An unknown key leaves the
			// brackets in place, and they later become unknownchar.
			if (match != null && match.Success)
			{
				string key=match.Groups[1].Value;
				SpeciesConvParameter val;
				if (_systemcode.SpeciesConv.Parameters.TryGetValue(key,out val))
				{
					d = d.Replace(match.Value,"conc_" + val.ASCII);
				}
			}

			// Runs before the namespace regex, so ".." links are already "__" when that pattern
			// looks for "__<<".
			d = d.Replace('.', '_');
			//Remove Namespace linkage __<<
			d = _backnamespace.Replace(d, "__");

			foreach (KeyValuePair<string, string> kp in _systemcode.SumoConv)
			{
				d = d.Replace(kp.Key, kp.Value);
			}
			d = _toascii.Replace(d, unknownchar);
			return d;
		}
		/// <summary>
		/// A parameter prefixed by a connector's OriginalName plus ".." gets that prefix swapped
		/// for "&lt;&lt;" plus its PipedName plus "..". Example: connector "in" piped as "p1" turns
		/// param "in..x" into p "x" and link "&lt;&lt;p1..". Any remaining ".." splits off at its
		/// last occurrence, and that prefix is appended to the link.
		/// </summary>
		public static string SumoName(ProcUnit owner, string param, bool paramns)
		{
			string p = param;
			string namespacelink = "";
			foreach (Connector conn in owner.Connectors)
			{
				if (p.StartsWith(conn.OriginalName + ".."))
				{
					p = p.Replace(conn.OriginalName + "..", "");
					namespacelink = "<<" + conn.PipedName + "..";
				}
			}

			if (p.Contains(".."))
			{
				int i = p.LastIndexOf("..");
				namespacelink = namespacelink + p.Substring(0, i) + "..";
				p = p.Substring(i + 2);
			}

			if (paramns)
				return Translate(string.Format("Sumo__{0}__{1}__{2}param__{3}", owner.Parent.PlantInstanceName, owner.GetFullName(), namespacelink, p), "_");
			else
				return Translate(string.Format("Sumo__{0}__{1}__{2}{3}", owner.Parent.PlantInstanceName, owner.GetFullName(), namespacelink, p), "_");
		}
		public static string SumoName(Connector c, string param, bool paramns = false)
		{

			if (paramns)
				return Translate(SumoName(c) + "__param__" + param, "_");
			else
				return Translate(SumoName(c) + "__" + param, "_");
		}
		public static string SumoName(Pipe owner, string param)
		{
			return Translate(string.Format("Sumo__Plant__{0}__<<{1}__{2}", owner.Input.Owner.GetFullName(), owner.CalculatedSumoName, param), "_");
		}
		public static string SumoName(ProcUnit unit)
		{
			return Translate("Sumo__Plant__" + unit.GetFullName(), "_");
		}
		public static string SumoName(Connector conn)
		{
			return Translate(string.Format("Sumo__Plant__{0}__<<{1}",conn.Owner.GetFullName(), conn.PipedName),"_");
		}
	}
}
