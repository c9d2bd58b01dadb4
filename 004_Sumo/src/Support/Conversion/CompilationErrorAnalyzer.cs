/*
 * Turns C++ compiler logs into readable error records. CheckDirectory reads every Log_*.txt in a
 * directory and collects the lines that name a .cpp file and a line number. It then loads
 * variables.var to learn which model variable each generated array slot holds. Finally it reopens
 * each referenced .cpp file, takes the failing source line and rewrites its array accesses back
 * into variable names. TidyDirectory deletes those log files, logging and skipping any that cannot
 * be deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.Support.Conversion
{
    static class CompilationErrorToHuman
    {
        /// <summary>
        /// Captures a path ending in .cpp and the line number after it, as in "model.cpp:42:
        /// error". The greedy first group backtracks to the last ".cpp:" that is followed by digits
        /// and a colon.
        /// </summary>
        static readonly Regex _errorline = new Regex(@"(^.*\.cpp):([0-9]+):", RegexOptions.Compiled);
        /// <summary>
        /// Applied after renaming, it matches an upper-case type name with a numeric index. For
        /// example "REAL [3]" gives type REAL and index 3.
        /// </summary>
        static readonly Regex _varapp = new Regex(@"([A-Z]+)\s*\[(\d+)\]", RegexOptions.Compiled);
        /// <summary>
        /// Matches any identifier followed by [0], so a leftover zero index can be stripped once
        /// names are substituted; x[0] becomes x.
        /// </summary>
        static readonly Regex _arrapp = new Regex(@"([A-Za-z_0-9]+)\s*\[0\]", RegexOptions.Compiled);
        public static void TidyDirectory(string directory)
        {
            var dir = new DirectoryInfo(directory);
            foreach (FileInfo file in dir.GetFiles("Log_*.txt"))
            {
                try
                {
                    SumoFileHandler.Delete(file.FullName);
                }
                catch (Exception e)
                {
                    Sumo.Support.Logging.SumoLogger.LogException(e);
                }
            }
        }

        /// <summary>
        /// Returns one record per logged error whose source line was reached, plus a record for a
        /// missing variables.var. Errors are grouped per .cpp file and sorted by line, so each file
        /// is read once, from top to bottom.
        /// </summary>
        public static List<CompilationError> CheckDirectory(string directory)
        {
            var dic = new Dictionary<string, List<CompilationError>>();
            var variables = new Dictionary<string, Dictionary<int, string>>();
            var mapping = new Dictionary<string, string>();
            // Renames generated array expressions to the type names used in variables.var so they
            // can be looked up. For example reals[5] becomes REAL[5], and (*val).data becomes
            // STATE, the index space for state variables.
            mapping["(*realArrays)"] = "REALARRAY";
            mapping["reals"] = "REAL";
            mapping["strings"] = "STRING";
            mapping["ints"] = "INT";
            mapping["bools"] = "BOOL";
            mapping["(*val).data"] = "STATE";
            List<CompilationError> rv = new List<CompilationError>();
            string l;
            var dir = new DirectoryInfo(directory);
            foreach (FileInfo file in dir.GetFiles("Log_*.txt"))
            {
                using (var re = new StreamReader(file.FullName))
                {
                    while ((l = re.ReadLine()) != null)
                    {
                        
                        Match ma = _errorline.Match(l);
                        if (ma != null && ma.Success)
                        {
                            string filename = ma.Groups[1].Value;
                            int line = Convert.ToInt32(ma.Groups[2].Value);
                            if (!dic.ContainsKey(filename))
                            {
                                dic[filename] = new List<CompilationError>();
                            }
                            CompilationError ce = new CompilationError();
                            ce.FileName = filename;
                            ce.Line = line;
                            // Message keeps the whole log line.
                            ce.Message = l;
                            dic[filename].Add(ce);
                        }
                    }
                }   
            }

            // Sorting by line, through CompilationError.CompareTo, lets the read loop below move
            // through the file and the list together.
            foreach (var kvp in dic)
            {
                kvp.Value.Sort();
            }
            // State variables get their own consecutive index, counted over state rows in file
            // order and independent of their id column. The first StateVariable row becomes STATE
            // 0, the second STATE 1.
            var id_state = 0;
            string str = Path.Combine(directory, "variables.var");
            if (SumoFileHandler.Exists(str))
            {
                using (var re = new StreamReader(str))
                {
                    while ((l = re.ReadLine()) != null)
                    {
                        if (!string.IsNullOrWhiteSpace(l))
                        {
                            // The columns are tab-separated: index 1 is the variable name, 2 its
                            // numeric id, 3 its type name and 4 its kind. A StateVariable row is
                            // registered under both its type and STATE.
                            string[] parts = l.Split(new char[] { '\t' });
                            string type = parts[3];
                            int id = Convert.ToInt32(parts[2]);
                            string varname = parts[1];
                            if (!variables.ContainsKey(type))
                            {
                                variables[type] = new Dictionary<int, string>();
                            }
                            variables[type][id] = varname;

                            if (parts[4] == "StateVariable")
                            {
                                type = "STATE"; id = id_state;
                                if (!variables.ContainsKey(type))
                                {
                                    variables[type] = new Dictionary<int, string>();
                                }
                                variables[type][id] = varname;
                                id_state++;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without variables.var the source lines are still read but no array access can be
                // renamed. This record naming the missing file comes first in the result.
                var cce = new CompilationError();
                cce.FileName = str;
                cce.Equation = "Sumo could not locate the file";
                rv.Add(cce);
            }

            foreach (var kvp in dic)
            {
                // If several log lines report the same line number, each of them is filled from
                // that same source line.
                int errornr = 0; int num = 1; //lines start at 1: in a proper file the first line is 1, regardless of the fact that in a StreamReader it's index 0
                // The .cpp path is opened exactly as the log wrote it, so a relative path resolves
                // against the process's current directory.
                var re = new StreamReader(kvp.Key);
                while ((l = re.ReadLine()) != null)
                {
                    // errornr points at the next unfilled error in this file's sorted list, and a
                    // line is processed only when it is that error's line. num counts lines from 1
                    // to match the compiler's numbering.
                    if (kvp.Value[errornr].Line == num)
                    {
                        kvp.Value[errornr].CPPEquation = l;
                        // CPPEquation keeps the raw line from before the rewrite. For example
                        // "reals[2] = (*val).data[7];" becomes "REAL[2] = STATE[7];", and each
                        // match is then replaced by its name from variables.var.
                        foreach (var kvp2 in mapping)
                        {
                            l = l.Replace(kvp2.Key, kvp2.Value);
                        }
                        // Strips any remaining .data suffix before the indexed types are matched.
                        l = l.Replace(".data", "");

                        var matches = _varapp.Matches(l);
                        foreach (Match ma in matches)
                        {
                            var type = ma.Groups[1].Value;
                            var id = Convert.ToInt32(ma.Groups[2].Value);
                            if (variables.ContainsKey(type))
                            {
                                // Replaces every occurrence of that exact text and records the
                                // variable's type for this error. A type not loaded from
                                // variables.var is left as written.
                                l = l.Replace(ma.Value, variables[type][id]);
                                kvp.Value[errornr].VariableTypes[variables[type][id]] = type;
                            }
                        }

                        // Runs only when the type pattern matched. Any identifier followed by [0]
                        // is then reduced to the identifier and recorded as STATE-FAKEARRAY, so
                        // "rates[0]" becomes "rates".
                        if (matches.Count > 0)
                        {
                            matches = _arrapp.Matches(l);
                            foreach (Match ma in matches)
                            {
                                l = l.Replace(ma.Value, ma.Groups[1].Value);
                                kvp.Value[errornr].VariableTypes[ma.Groups[1].Value] = "STATE-FAKEARRAY";
                            }
                        }

                        kvp.Value[errornr].Equation = l;

                        // Records are added in file order, so the result is grouped by file and
                        // not sorted across files.
                        rv.Add(kvp.Value[errornr]);
                        errornr++;
                        // Copies come from the record just filled, which already holds the
                        // rewritten text, so the rewrite runs once per source line.
                        while (errornr < kvp.Value.Count && kvp.Value[errornr].Line == num)
                        {
                            var prev = kvp.Value[errornr - 1];
                            kvp.Value[errornr].CPPEquation = prev.CPPEquation;
                            kvp.Value[errornr].Equation = prev.Equation;
                            foreach (var vt in prev.VariableTypes)
                            {
                                kvp.Value[errornr].VariableTypes[vt.Key] = vt.Value;
                            }
                            rv.Add(kvp.Value[errornr]);
                            errornr++;
                        }
                        // Once every error of the file has been filled, the rest of the file is
                        // not read.
                        if (errornr >= kvp.Value.Count)
                            break; //stop reading this file
                    }
                    num++;
                }
                re.Close();
            }
            return rv;
        }
    }

    /// <summary>
    /// One compiler error: the log line as Message, the raw C++ source line, its rewritten form
    /// with variable names, and the type of each substituted name.
    /// </summary>
    class CompilationError : IComparable
    {
        public string Equation { get; set; }
        public string CPPEquation { get; set; }
        public string Message { get; set; }
        public string FileName { get; set; }
        public int Line { get; set; }
        public Dictionary<string, string> VariableTypes { get; private set; }
        public CompilationError()
        {
            VariableTypes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Orders by line only, and only errors of the same file are sorted against each other.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.Line.CompareTo((obj as CompilationError).Line);
        }
    }
}
