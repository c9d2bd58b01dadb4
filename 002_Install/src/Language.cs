/*
 * Builds a static string table from the tab-separated `lang` resource. The first line names the
 * language columns, with column 0 holding keys; each later line maps a key to its text per
 * language, with literal "\n" turned into a newline. The starting language is the column whose
 * `CULTUREINFO` text matches the OS two-letter ISO code, else column 1. Lookups try the current
 * language, then column 1, then return the key itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Install
{
	internal static class Language
	{
		#region Fields

		#region Private Fields

		private static Dictionary<string, Dictionary<string, string>> _dict;

		#endregion

		#endregion

		#region Constructors

		static Language() {
			_dict = new Dictionary<string, Dictionary<string, string>>();
			try {
				using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Resources.lang))) {
					using (StreamReader reader = new StreamReader(ms)) {
						char[] split = "\t".ToCharArray();
						string line = reader.ReadLine();
						Langs = line.Split(split);
						for (int i = 1; i < Langs.Length; i++) {
							_dict[Langs[i]] = new Dictionary<string, string>();
						}

						CurrentIndex = 1;

						while ((line = reader.ReadLine()) != null) {
							if (string.IsNullOrEmpty(line)) {
								continue;
							}

							string[] items = line.Split(split);
							// A short row leaves later languages without that key, so `Entry`
							// falls back for them.
							for (int i = 1; i < Langs.Length && i < items.Length; i++) {
								_dict[Langs[i]][items[0]] = items[i].Replace("\\n", "\n");
							}
						}

						string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

						for (int i = 1; i < Langs.Length; i++) {
							// Every language column needs a `CULTUREINFO` entry, or the indexer
							// throws and the constructor rethrows.
							if (_dict[Langs[i]]["CULTUREINFO"] == lang) {
								CurrentIndex = i;
								break;
							}
						}

						Flags = new Image[Langs.Length];
						EULA = new string[Langs.Length];

						// Indices beyond the column count are ignored by `SetupLanguage`, and
						// every language gets the same EULA text.
						SetupLanguage(1, Properties.Resources.en, Properties.Resources.EULA);
						SetupLanguage(2, Properties.Resources.ko, Properties.Resources.EULA);
						SetupLanguage(3, Properties.Resources.zhcn, Properties.Resources.EULA);
						SetupLanguage(4, Properties.Resources.ja, Properties.Resources.EULA);
						SetupLanguage(5, Properties.Resources.tr, Properties.Resources.EULA);
						SetupLanguage(6, Properties.Resources.fr, Properties.Resources.EULA);
					}
				}
			} catch (Exception e) {
				Utility.Unused(e);
				
				throw;
			}
		}

		#endregion
		#region Properties

		public static string CurrentLanguage {
			get {
				return Langs[CurrentIndex];
			}
		}

		/// <summary>
		/// Must stay between 1 and `Langs.Length - 1` for lookups to work.
		/// </summary>
		public static int CurrentIndex { get; set; }

		public static string[] Langs { get; private set; }

		public static Image[] Flags { get; private set; }

		public static string[] EULA { get; private set; }

		#endregion

		private static void SetupLanguage(int index, Image flag, string eula) {
			if (index >= Langs.Length) {
				return;
			}
			Flags[index] = flag;
			EULA[index] = eula;
		}

		public static string Entry(string target) {
			return EntryWithFallback(target);
		}

		private static string EntryWithFallback(string target) {
			return _dict[CurrentLanguage].ContainsKey(target) ? _dict[CurrentLanguage][target] :
						(_dict[Langs[1]].ContainsKey(target) ? _dict[Langs[1]][target] : target);
		}
	}
}
