using System;
using System.IO;
using Sumo.Support.Logging;
using Dictionary = System.Collections.Generic.Dictionary<string, string>;

namespace Sumo.Support.Initialization
{
    /// <summary>
    /// Dictionary of INI keys to values plus a parallel dictionary of trailing comments; keys are
    /// case-sensitive.
    /// </summary>
    class INIManager : Dictionary
    {
        private static INIManager _ini = new INIManager();

        public Dictionary Comments { get; private set; }
        public string LastLoadedFile { get; set; }

        public INIManager() : base()
        {
            this.Comments = new Dictionary();
        }

        /// <summary>
        /// Get string from key; a missing key is added with an empty value
        /// </summary>
        public string Value(string key)
        {
            if (this.ContainsKey(key))
            {
                return this[key];
            }

            this[key] = "";
            return "";
        }

        /// <summary>
        /// Converts the value of the key to a boolean value.
        /// </summary>
        /// <returns>the converted value, false if the key is missing</returns>
        public bool GetBoolean(string key)
        {
            if (this.ContainsKey(key))
            {
                return Sumo.Support.Conversion.SumoConverter.ToBool(this[key]);
            }

            return false;            
        }

        /// <summary>
        /// Converts the value of the key to a float value.
        /// </summary>
        /// <returns>the converted value, NaN if not convertible, 0 if the key is missing</returns>
        public float GetFloat(string key)
        {
            if (this.ContainsKey(key))
            {
                double d = Sumo.Support.Conversion.SumoConverter.ToDouble(this[key]);
                if (!double.IsNaN(d))
                {
                    return (float)d;
                }
                else
                {
                    return float.NaN;
                }
            }

            return 0;
        }

        /// <summary>
        /// Converts the value of the key to a double value.
        /// </summary>
        /// <returns>the converted value, 0 if the key is missing</returns>
        public double GetDouble(string key)
        {
            if (this.ContainsKey(key))
            {
                return Sumo.Support.Conversion.SumoConverter.ToDouble(this[key]);
            }

            return 0;
        }

        /// <summary>
        /// Converts the value of the key to an integer value.
        /// </summary>
        /// <returns>the converted value, 0 if the key is missing or not convertible</returns>
        public int GetInteger(string key)
        {
            int i;
            if (this.ContainsKey(key))
            {
                try
                {
                    // Values outside the int range or not numeric give 0, the same as a missing
                    // key.
                    i = Convert.ToInt32(this[key]);
                }
                catch (Exception)
                {
                    i = 0;
                }
            }
            else
            {
                return 0;
            }
            return i;
        }

        public long GetLong(string key)
        {
            long i;
            if (this.ContainsKey(key))
            {
                try
                {
                    i = Convert.ToInt64(this[key]);
                }
                catch (Exception)
                {
                    i = 0;
                }
            }
            else
            {
                return 0;
            }
            return i;
        }

        public static INIManager Instance => _ini;

        /// <summary>
        /// Read INI file
        /// </summary>
        public void LoadINI(string filename)
        {
            // Recorded even if the file does not exist, so LastLoadedFile names the path tried,
            // not one that was read.
            this.LastLoadedFile = filename;
            if (!SumoFileHandler.Exists(filename))
            {
                return;
            }

            StreamReader freader = null;

            try
            {
                freader = new StreamReader(filename);

                string row;
                while ((row = freader.ReadLine()) != null)
                {
                    // Lines with no '=' or more than one, such as a value containing '=', are
                    // ignored entirely.
                    string[] words = row.Split('=');
                    if (words.Length == 2)
                    {
                        words[0] = words[0].Trim();
                        words[1] = words[1].Trim();
                        // Everything after the first '#' in the value is a comment, so values
                        // cannot contain '#'.
                        int commIndex = words[1].IndexOf('#');
                        if (commIndex >= 0)
                        {
                            this[words[0]] = words[1].Substring(0, commIndex).Trim();
                            this.Comments[words[0]] = words[1].Substring(commIndex + 1).Trim();
                        }
                        else
                        {
                            // An uncommented line does not remove a comment stored earlier for the
                            // same key, so a reload keeps old comments.
                            this[words[0]] = words[1];
                        }
                    }
                }

                freader.Close();
            }
            catch (Exception e)
            {
                if (freader != null) { freader.Close(); }
                // A read error is only logged; entries read before the error stay in the
                // dictionary.
                SumoLogger.LogException(e);
            }
        }

        /// <summary>
        /// Save INI file
        /// </summary>
        public void SaveINI(string filename)
        {
            // The directory part is created when the name has one; a bare file name is written
            // to the current directory.
            int dirEnd = filename.Replace("\\", "/").LastIndexOf('/');
            if (dirEnd > 0) { Directory.CreateDirectory(filename.Substring(0, dirEnd)); }

            // The file is overwritten, and it is not closed if a write throws.
            StreamWriter fwriter = new StreamWriter(filename);
            // Keys and values are padded to the longest seen, e.g. keys "a" and "abc" give "a   =
            // 1" and "abc = 2".
            int maxlen = 0;
            int maxKeyLength = 0;
            foreach (string key in this.Keys)
            {
                if (key.Length > maxKeyLength) { maxKeyLength = key.Length; }
                // A null value would throw here; Value and LoadINI only ever store strings.
                if (this[key].Length > maxlen) { maxlen = this[key].Length; }
            }

            foreach (string key in this.Keys)
            {
                if (this.Comments.ContainsKey(key))
                {
                    fwriter.Write(key);
                    for (int i = 0; i < maxKeyLength - key.Length; i++) { fwriter.Write(" "); }
                    fwriter.Write(" = " + this[key]);
                    for (int i = 0; i < maxlen - this[key].Length; i++) { fwriter.Write(" "); }
                    fwriter.WriteLine(" # " + this.Comments[key]);
                }
                else
                {
                    fwriter.Write(key);
                    for (int i = 0; i < maxKeyLength - key.Length; i++) { fwriter.Write(" "); }
                    fwriter.WriteLine(" = " + this[key]);
                }
            }

            fwriter.Close();
        }

        public void AddCommentedValue(string key, string value, string comment)
        {
            this[key] = value;
            this.Comments[key] = comment;
        }
    }
}
