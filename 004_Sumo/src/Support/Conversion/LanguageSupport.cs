/*
 * Keeps a string table per language, keyed by "@"-prefixed symbols, and translates a message by
 * replacing each known "@symbol" token and filling "\1", "\2"... placeholders from arguments.
 * Tables come from "Language" codes in .xlsm files under each process code's Languages folder
 * (Init) or from a tab-separated stream (LoadLanguages_TSV). The LanguageSupport singleton also
 * records UI objects with a setter delegate and message. ChangeLanguage reruns every setter so
 * registered controls are retitled, then raises LanguageChanged. AnalyzeCode scans .cs sources for
 * "@" tokens and reports symbols that are missing, used only as a prefix, or never used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using Sumo.Support.Logging;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Logic.Projects;

namespace Sumo.Support.Conversion
{
	/// <summary>
	/// Provides language translation services.
	/// 
	/// INSERT Language
	/// [missing strings,"all"]
	/// converts to 
	/// [String,English,Japanese,German,etc]
	/// SUMO_ExceptionMessage,"Sumo Error","Summoの誤り","Sumofehler"
	/// </summary>
	class LanguageSupport : LanguageSupportBase
	{

		private static LanguageSupport _instance = new LanguageSupport();
		/// <summary>
		/// For each object, maps setter delegate to message, so one object can carry several
		/// setters, and each keeps only the latest message given to it.
		/// </summary>
		Dictionary<object, Dictionary<Action<object, string>, string>> _controls = new Dictionary<object, Dictionary<Action<object, string>, string>>();

		private string _backupLang="English";

		private LanguageSupport()
		{

		}

		private void ElementDisposed(object sender, System.EventArgs e)
		{
			_controls.Remove(sender);
		}
		public static LanguageSupport Instance()
		{
			return _instance;
		}
		/// <summary>
		/// Switches between the current language and the one before that
		/// ie if we were Japanese, switch to English
		/// </summary>
		public void SwapLanguages()
		{
			// Example: with Japanese current and English as backup, this switches to English and
			// stores Japanese as the backup, so a second call goes back to Japanese.
			string tmp=_language;
			ChangeLanguage(_backupLang);
			_backupLang = tmp;
		}
		public override void ChangeLanguage(string lang)
		{
			_language = lang;
			// Any switch to a non-English language resets the backup to English, so after Japanese
			// then German, swapping goes to English.
			if (lang != "English")
				_backupLang = "English";
			// _language is already updated, so each setter's Translate call uses the new language
			// before LanguageChanged fires.
			foreach (KeyValuePair<object, Dictionary<Action<object, string>, string>> x in _controls)
			{
				foreach (KeyValuePair<Action<object, string>, string> val in x.Value)
				{
					val.Key(x.Key, val.Value);
				}
			}

			base.ChangeLanguage(lang);
		}
		public void AddControl(object obj, Action<object, string> act, string msg)
		{
			if (!_controls.ContainsKey(obj))
			{
				_controls[obj] = new Dictionary<Action<object, string>, string>();
				// Disposed is hooked only when the object is first registered. Objects that are
				// not IComponent stay in the map until RemoveControl.
				if (obj is IComponent)
				{
					((IComponent)obj).Disposed += ElementDisposed;
				}
			}
			_controls[obj][act] = msg;
			// Applies the text at once in the current language, so the control is correct before
			// any language change.
			act(obj, Translate(msg));
		}
		public void RemoveControl(object obj)
		{
			_controls.Remove(obj);
		}
		/// <summary>
		/// Recurses into subfolders. A token that matches a key exactly is counted. Otherwise it is
		/// reported as an Error if no key starts with it, or as Info if it is only a prefix of
		/// keys. Prefix uses do not raise any key's count.
		/// </summary>
		private void AnalyzeCode(DirectoryInfo dir, ref Dictionary<string, int> usages)
		{

			foreach (FileInfo fi in dir.GetFiles("*.cs"))
			{
				StreamReader sr = new StreamReader(fi.FullName);
				string fileText = sr.ReadToEnd();
				sr.Close();
				foreach (Match m in _DictReg.Matches(fileText))
				{
					if (usages.ContainsKey(m.Value))
						usages[m.Value]++;
					else
					{
						bool anyfound = true;
						foreach (string k in usages.Keys)
						{
							if (k.StartsWith(m.Value))
							{
								anyfound = false;
								break;
							}
						}
						if (anyfound)
							TextBroadcaster.Broadcast(this, new Support.DataManipulation.SumoMessage(Support.DataManipulation.SumoMessageCategory.Other, m.Value + " not found", fi.FullName, BasicErrorTypes.Error));
						else
							TextBroadcaster.Broadcast(this, new Support.DataManipulation.SumoMessage(Support.DataManipulation.SumoMessageCategory.Other, m.Value + " is  only used as a prefix", fi.FullName, BasicErrorTypes.Info));
					}
				}
			}
			foreach (DirectoryInfo subdir in dir.GetDirectories())
			{
				AnalyzeCode(subdir, ref usages);
			}
		}
		public void AnalyzeCode(string folder)
		{
			// Seeds every English key with zero, so the English table must exist before this runs.
			Dictionary<string, int> usages = new Dictionary<string, int>();
			foreach (string key in _dict["English"].Keys)
			{
				usages[key] = 0;
			}
			DirectoryInfo dir = new DirectoryInfo(folder);
			AnalyzeCode(dir, ref usages);
			foreach (KeyValuePair<string, int> usage in usages)
			{
				// Keys reached only through prefix tokens also count as unused here.
				if (usage.Value == 0)
					TextBroadcaster.Broadcast(this, new Support.DataManipulation.SumoMessage(Support.DataManipulation.SumoMessageCategory.Other, usage.Key + " is not used", "", BasicErrorTypes.Warning));
			}

		}

		/// <summary>
		/// Setters for AddControl. The PC variants treat the whole value as one symbol and fall
		/// back to the raw text, while the others translate every embedded token.
		/// </summary>
		public static readonly Action<object, string> ControlText = (x, val) => ((Control)x).Text = Instance().Translate(val);
		public static readonly Action<object, string> ControlTextPC = (x, val) => ((Control)x).Text = Instance().TranslateEntryWithDefault(val, val);
		public static readonly Action<object, string> MenuItemText = (x, val) => ((ToolStripMenuItem)x).Text = Instance().Translate(val);
		public static readonly Action<object, string> MenuItemTextPC = (x, val) => ((ToolStripMenuItem)x).Text = Instance().TranslateEntryWithDefault(val, val);
		public static readonly Action<object, string> DataGridViewColumnHeaderText = (x, val) => ((DataGridViewColumn)x).HeaderText = Instance().Translate(val);
		public static readonly Action<object, string> ToolStripStatusLabelText = (x, val) => ((ToolStripStatusLabel)x).Text = Instance().Translate(val);


	}


	class LanguageSupportBase
	{
		public Dictionary<string, Dictionary<string, string>> Dict
		{
			get
			{
				return _dict;
			}
		}

		/// <summary>
		/// Removes quotation marks from a string if it is a Csv formatted string
		/// </summary>
		/// <param name="str">the csv formatted string</param>
		/// <returns>the unquoted string</returns>
		protected string Unquote(string str)
		{
			// Example: "\"a\"\"b\\tc\"" becomes a"b followed by four spaces and c.
			if (string.IsNullOrEmpty(str))
				return "";
			str = str.Trim();
			if (string.IsNullOrEmpty(str))
				return "";
			if (str[0] == '"' && str[str.Length - 1] == '"')
				str = str.Substring(1, str.Length - 2);

			str = str.Replace("\"\"", "\"");
			str = str.Replace("\\n", "\n");
			str = str.Replace("\\t", "    ");

			return str;
		}

		/// <summary>
		/// The header row names the language columns after the first. Each later row maps "@" plus
		/// its first cell to one text per language, with missing trailing cells treated as empty.
		/// An empty cell gets a bracketed fallback (see the branch below). Any exception is logged
		/// and returns false, keeping the rows already stored.
		/// </summary>
		protected bool LoadLanguages_TSV(StreamReader sr)
		{

			try
			{
				string str = sr.ReadLine();
				string[] parts = str.Split('\t');
				string[] a = null;

				//Add languages, skipping the first, since it is "Symbol"
				for (int i = 1; i < parts.Length; i++)
				{
					// A language seen again in a later stream reuses its table, so later rows
					// overwrite matching symbols.
					if (!_dict.ContainsKey(parts[i]))
					{
						_dict[parts[i]] = new Dictionary<string, string>();
						_langCap[parts[i].ToLowerInvariant()] = parts[i];
					}
				}
				while ((str = sr.ReadLine()) != null)
				{
					str = str.Trim();
					if (string.IsNullOrEmpty(str))
						continue;
					a = str.Split('\t');
					for (int j = 1; j < parts.Length; j++)
					{
						string val = j < a.Length ? a[j] : "";
						val = Unquote(val);
						if (string.IsNullOrEmpty(val))
						{
							//Arbitrary value if nothing else is given
							//Multipart
							try
							{
								// Later columns fall back to the first language's raw cell in
								// brackets. The first column uses the symbol from its last '_'
								// onward, so "SUMO_Error" gives "[_Error]".
								if (j > 1 && a.Length > 1)
								{
									_dict[parts[j]]["@" + a[0]] = "[" + a[1] + "]";
								}
								else
								{
									int index = a[0].LastIndexOf('_');
									if (index >= 0)
										_dict[parts[j]]["@" + a[0]] = "[" + a[0].Substring(index) + "]";
									else
										_dict[parts[j]]["@" + a[0]] = "[" + a[0] + "]";
								}
							}
							catch (Exception ex)
							{
								SumoLogger.LogException(ex);
							}
							continue;
						}
						_dict[parts[j]]["@" + a[0]] = val;
					}
				}


			}
			catch (Exception ex)
			{
				SumoLogger.LogError(LogCategory.SETUP, ex.Message + "\n" + ex.StackTrace);
				return false;
			}
			return true;

		}

		protected Dictionary<string, Dictionary<string, string>> _dict = new Dictionary<string, Dictionary<string, string>>();
		protected string _language = "";
		protected string _filepath = "";
		protected Dictionary<string, string> _langCap = new Dictionary<string, string>();
		public Event LanguageChanged = new Event(true);
		public LanguageSupportBase()
		{
		}


		/// <summary>
		/// Rows take their symbol from "Symbol", or else from "English", and rows with neither are
		/// skipped. Each other property not starting with "$" is a language. A blank text uses the
		/// English entry stored for that symbol so far, or else the symbol itself.
		/// </summary>
		public void Init(List<string> processcodes)
		{
			foreach (string processcode in processcodes)
			{

				string exepath = Path.Combine(processcode,"Languages");
				if (SumoFileHandler.DirectoryExists(exepath))
				{
					DirectoryInfo di = new DirectoryInfo(exepath);
					FileInfo[] langfiles = di.GetFiles("*.xlsm");
					Stopwatch sw = new Stopwatch();

					SumoFileHandler.CreateLocalDirectory(Path.Combine(GlobalSumo.Settings.ProgramSettings.CacheDirectory), false);
					// The set removes duplicate paths, so each file is parsed once per folder.
					HashSet<string> uniquefiles = new HashSet<string>(
						from f in langfiles 
										where
																		!SumoFileHandler.IgnoreFile(f)
										select f.FullName);
					sw.Start();
					var codereader = GlobalSumo.Settings.ProcessCode;
					var files = from file in uniquefiles
								select codereader.GetSourceCode(file);
					foreach (var file in files)
					{
						var codes = file.GetCode("Language");
						foreach (var cd in codes)
						{
							string symbol = "@" + DConv.ToSafeString(cd.GetProperty("Symbol"));
							if (symbol == "@")
								symbol = "@" + DConv.ToSafeString(cd.GetProperty("English"));
							if (symbol == "@")
								continue;
							foreach (string name in cd.PropertyNames)
							{
								if (name.StartsWith("$") || name == "Symbol")
									continue;
								if (!_dict.ContainsKey(name))
									_dict[name] = new Dictionary<string, string>();
								string str = cd.GetProperty(name);
								str = DConv.ToSafeString(str).Replace("\\n", "\n").Replace("\\t", "    ");
								if (string.IsNullOrWhiteSpace(str))
								{
									if (_dict.ContainsKey("English") && _dict["English"].ContainsKey(symbol))
									{
										_dict[name][symbol] = _dict["English"][symbol];
									}
									else
										_dict[name][symbol] = symbol;
								}
								else
									_dict[name][symbol] = str;
							}
						}
					}
					sw.Stop();
					long t1 = sw.ElapsedMilliseconds;

				}
			}

		}

		public virtual void ChangeLanguage(string lang)
		{
			_language = lang;
			LanguageChanged.Invoke(this, new EventArgs());
		}

		public IEnumerable<string> GetLanguages()
		{
			try
			{
				return _dict.Keys;
			}
			catch (Exception)
			{
				return new List<string>();
			}
		}
		/// <summary>
		/// Looks up the whole message as one symbol, adding "@" if absent. Arguments are replaced
		/// from the last down, so "\10" is handled before "\1" could consume its prefix.
		/// </summary>
		public string TranslateEntryWithDefault(string msg, string defaultValue, params string[] args)
		{
			string result = defaultValue;

			if (!msg.StartsWith("@"))
			{
				msg = "@" + msg;
			}
			// The default is kept if the current language has no table, for example before any
			// language is chosen.
			if (_dict.ContainsKey(_language) && _dict[_language].ContainsKey(msg))
			{
				result = _dict[_language][msg];
			}
			if (args != null)
			{
				for (int i = args.Length - 1; i >= 0; i--)
				{
					result = result.Replace("\\" + (i + 1).ToString(), args[i]);
				}
			}
			result = result.Replace(@"\\", @"\");
			return result;
		}


		protected static Regex _DictReg = new Regex(@"\@[A-Za-z_0-9]+", RegexOptions.Compiled);
		/// <summary>
		/// With no language chosen, tokens stay untranslated and arguments are appended after
		/// spaces. Otherwise a table for the current language must exist.
		/// </summary>
		public string Translate(string msg, params string[] args)
		{
			if (_language == "")
			{
				string str1 = msg;
				foreach (string str in args)
				{
					str1 += " " + str;
				}
				return str1;
			}
			string result = msg;
			int pos=0;
			Match m;
			do
			{
				m = _DictReg.Match(result,pos);
				if (m.Success)
				{
					// After a replacement the search restarts at the same position, so tokens
					// inside the inserted text are translated too. Unknown tokens are stepped
					// over: "@A and @B" with only @A known gives "textA and @B".
					if (_dict[_language].ContainsKey(m.Value))
						result = result.Substring(0, m.Index) + _dict[_language][m.Value] + result.Substring(m.Index + m.Length);
					else
					{
						pos = m.Index + m.Length;
					}
				}
			} while (m.Success);
			if (args != null)
			{
				for (int i = args.Length - 1; i >= 0; i--)
				{
					result = result.Replace("\\" + (i + 1),args[i]);
				}
			}
			result = result.Replace(@"\\", @"\");
			return result;
		}
		/// <summary>
		/// Rebuilds the translation of a template whose placeholders were expanded into result. The
		/// literal text after each placeholder is searched for in result to cut out that
		/// placeholder's expansion, and each piece is translated and substituted into the
		/// translated template. The search starts at the first placeholder's index in original, so
		/// the text before it must be equally long in both strings. Any exception is logged and
		/// yields "".
		/// </summary>
		public string TranslateExpanded(string original, string result)
		{
			try
			{
				if (string.IsNullOrEmpty(original))
					return TranslateEntryWithDefault(result, result);
				string ret = TranslateEntryWithDefault(original, original);
				List<KeyValuePair<string, string>> subresults = new List<KeyValuePair<string, string>>();
				List<Match> matches = new List<Match>();
				foreach (Match match in DataManipulation.Constants.SMT.LanguageReplacer.Matches(original))
				{
					matches.Add(match);
				}
				if (matches.Count == 0)
					return ret;
				int startpos = matches[0].Index;
				for (int i = 0; i < matches.Count; i++)
				{
					string searchfor = (i < matches.Count - 1 ? original.Substring(matches[i].Index + matches[i].Length, matches[i + 1].Index - matches[i].Index - matches[i].Length) : original.Substring(matches[i].Index + matches[i].Length));
					int endpos = (!string.IsNullOrEmpty(searchfor) ? result.IndexOf(searchfor, startpos) : result.Length);
					subresults.Add(new KeyValuePair<string, string>(matches[i].Value, result.Substring(startpos, endpos - startpos)));
					startpos = endpos + searchfor.Length;
				}
				foreach (var sub in subresults)
				{
					ret = ret.Replace(sub.Key, TranslateEntryWithDefault(sub.Value, sub.Value));
				}
				return ret;
			}
			catch (Exception ex)
			{
				SumoLogger.LogError(LogCategory.GUI_OPERATION, "error with translation: '{0}' '{1}'", original, result);
				SumoLogger.LogException(ex);
				return "";
			}
		}
		public string CurrentLanguage
		{
			get
			{
				return _language;
			}
		}

	}
}
