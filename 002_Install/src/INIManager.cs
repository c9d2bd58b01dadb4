/*
 * Holds a single process-wide dictionary of key/value settings read from and written to "key =
 * value" text, keeping any text after '#' as a per-key comment. Typed getters return 0 or false
 * for missing keys, while `Value` inserts missing keys as empty strings so a later `SaveINI`
 * writes them out. `SaveINI` pads keys and values into aligned columns.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Install
{
	class INIManager : Dictionary<string, string>
	{
		private INIManager() {
			Comments = new Dictionary<string, string>();
		}

		public Dictionary<string, string> Comments { get; private set; }

		public string LastLoadedFile { get; set; }

		/// <summary>
		/// A missing key is added as "" rather than only returned, so it appears in the next save.
		/// </summary>
		public string Value(string key) {
			if (ContainsKey(key)) {
				return this[key];
			}

			this[key] = "";
			return "";
		}

		public bool GetBoolean(string key) {
			return ContainsKey(key) && DConv.ToBool(this[key]);
		}

		/// <summary>
		/// A missing key gives 0, not NaN.
		/// </summary>
		public float GetFloat(string key) {
			if (ContainsKey(key)) {
				double res = DConv.ToDouble(this[key]);
				return !double.IsNaN(res)?(float) res:float.NaN;
			}
			return 0;
		}

		public double GetDouble(string key) {
			return ContainsKey(key) ? DConv.ToDouble(this[key]) : 0;
		}

		/// <summary>
		/// Text that `Convert` rejects, including out-of-range numbers, yields 0 just like a
		/// missing key.
		/// </summary>
		public int GetInteger(string key) {
			int x;
			if (ContainsKey(key)) {
				try {
					x = Convert.ToInt32(this[key]);
				} catch (Exception) {
					x = 0;
				}
			} else {
				return 0;
			}
			return x;
		}

		public long GetLong(string key) {
			long x;
			if (ContainsKey(key)) {
				try {
					x = Convert.ToInt64(this[key]);
				} catch (Exception) {
					x = 0;
				}
			} else {
				return 0;
			}
			return x;
		}

		private static INIManager _ini = new INIManager();

		public static INIManager Instance {
			get {
				return _ini;
			}
		}

		/// <summary>
		/// The file name is recorded even if the file is missing. Lines with no '=' or with more
		/// than one are skipped, so a value containing '=' is dropped. "a = 5 # note" stores a="5"
		/// with comment "note". Loaded keys overwrite existing ones; nothing is cleared first.
		/// </summary>
		public bool LoadINI(string filename) {
			LastLoadedFile = filename;
			if (!File.Exists(filename)) {
				return false;
			}

			StreamReader stream = null;
			try {
				stream = new StreamReader(filename);
				string line;
				while ((line = stream.ReadLine()) != null) {
					string[] parse = line.Split("=".ToCharArray());
					if (parse.Length != 2) {
						continue;
					}

					parse[0] = parse[0].Trim();
					parse[1] = parse[1].Trim();

					int tmp = parse[1].IndexOf('#');
					if (tmp >= 0) {
						this[parse[0]] = parse[1].Substring(0, tmp).Trim();
						Comments[parse[0]] = parse[1].Substring(tmp + 1).Trim();
					} else {
						this[parse[0]] = parse[1];
					}
				}

				stream.Close();
				return true;
			} catch (Exception exc) {
				Utility.Unused(exc);

				if (stream != null) {
					stream.Close();
				}
				return false;
			}
		}

		public void SaveINI(string filename) {
			// The file name must contain a '/' or '\'; everything before the last one is created
			// as a directory.
			Directory.CreateDirectory(filename.Substring(0, filename.Replace("\\", "/").LastIndexOf('/')));
			StreamWriter stream = new StreamWriter(filename);

			// With keys "a" and "abc", "a" gets two spaces so both '=' line up; values are padded
			// only on commented lines, to align the '#'.
			int valmaxwd = 0;
			int keymaxwd = 0;
			foreach (string key in Keys) {
				if (key.Length > keymaxwd) keymaxwd = key.Length;
				if (this[key].Length > valmaxwd) valmaxwd = this[key].Length;
			}

			foreach (string key in Keys) {
				if (Comments.ContainsKey(key)) {
					stream.Write(key);
					for (int i = 0; i < keymaxwd - key.Length; i++) {
						stream.Write(" ");
					}

					stream.Write(" = " + this[key]);

					for (int i = 0; i < valmaxwd - this[key].Length; i++) {
						stream.Write(" ");
					}
					stream.WriteLine(" # " + Comments[key]);
				} else {
					stream.Write(key);
					for (int i = 0; i < keymaxwd - key.Length; i++) {
						stream.Write(" ");
					}

					stream.WriteLine(" = " + this[key]);
				}
			}
			stream.Close();
		}

		public void AddCommentedValue(string key, string value, string comment) {
			this[key] = value;
			Comments[key] = comment;
		}
	}
}
