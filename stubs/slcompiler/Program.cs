// Stand-in for slcompiler.exe, the external model compiler that 004_Sumo runs from
// Translation/SLCompilerExeWrapper.cs. It reads the translated model XML (the variable
// definitions and the LoadBlock/setvalues start values that 001's SerializeToXml writes) and
// writes the plain model file that the stand-in core (stubs/sumocore) loads, one variable per
// line with its type, unit and start value. It prints the lines the wrapper reads:
// "Number of tasks: N", "Task: ..." and "[Error]: ...". Nothing is compiled: the model code
// itself is not run by the stand-in core.
//
// Command line (as the wrapper builds it):
//   slcompiler.exe "<in>" -o "<out>" -srcdir "<dir>" -bp "<dir>" -lines N -guessbuild
//                  -compileFlags <flags> -cp "<dir>"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SLCompiler
{
    internal class VariableDefinition
    {
        public string Name;
        public string Type;
        public string Unit;
        public string Dimensions;
        public string DimensionVariables;
        public string AliasOf;
        public object Start;
        public SortedDictionary<int, double> Elements = new SortedDictionary<int, double>();
    }

    internal static class Program
    {
        private static readonly Regex Assignment = new Regex(@"^\s*([A-Za-z_][A-Za-z0-9_]*)\s*(?:\(\s*(\d+)\s*\))?\s*=\s*(.+?)\s*;\s*$");

        private static int Main(string[] args)
        {
            string input = null, output = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-o": output = Arg(args, ++i); break;
                    case "-srcdir":
                    case "-bp":
                    case "-lines":
                    case "-compileFlags":
                    case "-cp": ++i; break;
                    default:
                        if (!args[i].StartsWith("-") && input == null)
                            input = args[i];
                        break;
                }
            }
            if (input == null || output == null)
            {
                Console.WriteLine("[Error]: usage: slcompiler <model.xml> -o <model file> [-srcdir <dir>] [-bp <dir>] [-lines N] [-guessbuild] [-compileFlags <flags>] [-cp <dir>]");
                return 2;
            }
            input = LocalPath(input);
            output = LocalPath(output);

            Console.WriteLine("Number of tasks: 3");
            List<VariableDefinition> variables;
            List<string> startCode;
            try
            {
                Console.WriteLine("Task: reading " + input);
                ReadModel(input, out variables, out startCode);
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
            {
                Console.WriteLine("[Error]: " + input + " is not a model XML: " + e.Message);
                return 1;
            }

            Console.WriteLine("Task: start values");
            string error = ApplyStartValues(variables, startCode);
            if (error == null)
                error = CheckTypes(variables);
            if (error != null)
            {
                Console.WriteLine("[Error]: " + error);
                return 1;
            }

            Console.WriteLine("Task: writing " + output);
            try
            {
                WriteModelFile(output, input, variables);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Console.WriteLine("[Error]: cannot write " + output + ": " + e.Message);
                if (File.Exists(output))
                    File.Delete(output);
                return 1;
            }
            Console.WriteLine("Model file written: " + variables.Count + " variables");
            return 0;
        }

        private static string Arg(string[] args, int i)
        {
            return i < args.Length ? args[i] : null;
        }

        private static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        private static void ReadModel(string file, out List<VariableDefinition> variables, out List<string> startCode)
        {
            variables = new List<VariableDefinition>();
            startCode = new List<string>();
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreComments = true };
            bool model = false;
            string block = null, section = null;
            VariableDefinition owner = null;
            var names = new HashSet<string>();
            using (var reader = XmlReader.Create(file, settings))
            {
                // ReadElementContentAsString already moves to the next node, so no Read follows it
                bool read = true;
                while (!read || reader.Read())
                {
                    read = true;
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (!model)
                        {
                            if (reader.Name != "model")
                                throw new InvalidDataException("the root element is <" + reader.Name + ">, not <model>");
                            model = true;
                            continue;
                        }
                        switch (reader.Name)
                        {
                            case "variable":
                            case "alias":
                                var v = new VariableDefinition
                                {
                                    Name = reader.GetAttribute("cname"),
                                    Type = reader.GetAttribute("datatype") ?? "REAL",
                                    Unit = reader.GetAttribute("unit") ?? "",
                                    Dimensions = reader.GetAttribute("dimensions") ?? "",
                                    DimensionVariables = reader.GetAttribute("arrayDimensionVariables") ?? ""
                                };
                                if (string.IsNullOrEmpty(v.Name))
                                    throw new InvalidDataException("a <" + reader.Name + "> has no cname");
                                if (reader.Name == "variable")
                                {
                                    if (!names.Add(v.Name))
                                        throw new InvalidDataException("variable " + v.Name + " is defined twice");
                                    owner = reader.IsEmptyElement ? null : v;
                                    variables.Add(v);
                                }
                                else if (owner != null && names.Add(v.Name))
                                {
                                    v.AliasOf = owner.Name;
                                    variables.Add(v);
                                }
                                break;
                            case "block":
                                block = reader.GetAttribute("name");
                                break;
                            case "blocksection":
                                section = reader.GetAttribute("id");
                                break;
                            case "code":
                                if (block == "LoadBlock" && section == "setvalues")
                                {
                                    startCode.AddRange(reader.ReadElementContentAsString().Split('\n'));
                                    read = false;
                                }
                                break;
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "variable")
                    {
                        owner = null;
                    }
                }
            }
            if (!model)
                throw new InvalidDataException("no <model> element");
        }

        private static string ApplyStartValues(List<VariableDefinition> variables, List<string> startCode)
        {
            var byName = new Dictionary<string, VariableDefinition>();
            foreach (var v in variables)
                byName[v.Name] = v;
            foreach (string line in startCode)
            {
                Match m = Assignment.Match(line);
                VariableDefinition v;
                if (!m.Success || !byName.TryGetValue(m.Groups[1].Value, out v))
                    continue;
                if (v.AliasOf != null)
                    v = byName[v.AliasOf];
                object value = new Evaluator(m.Groups[3].Value, byName).Evaluate();
                if (value == null)
                    continue; // not a constant expression: the start value stays the default
                if (m.Groups[2].Success)
                {
                    if (value is double)
                        v.Elements[int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)] = (double)value;
                }
                else
                {
                    v.Start = value;
                }
            }
            return null;
        }

        private static string CoreType(string datatype)
        {
            if (datatype.EndsWith("ARRAY", StringComparison.OrdinalIgnoreCase))
                return "REALARRAY";
            switch (datatype.ToUpperInvariant())
            {
                case "REAL": return "REAL";
                case "INT": return "INT";
                case "BOOL": return "BOOL";
                case "STRING": return "STRING";
            }
            return null;
        }

        private static string CheckTypes(List<VariableDefinition> variables)
        {
            foreach (var v in variables)
            {
                if (v.AliasOf == null && CoreType(v.Type) == null)
                    return "variable " + v.Name + " has the unknown data type " + v.Type;
            }
            return null;
        }

        private static string Number(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string StartText(VariableDefinition v, string type)
        {
            if (v.Start == null)
                return type == "STRING" ? "" : "0";
            if (v.Start is string)
                return type == "STRING" ? ((string)v.Start).Replace('\t', ' ').Replace('\n', ' ') : "0";
            double d = (double)v.Start;
            if (type == "STRING")
                return Number(d);
            if (type == "INT")
                return Number(Math.Round(d));
            if (type == "BOOL")
                return d != 0 ? "1" : "0";
            return Number(d);
        }

        private static int ArraySize(VariableDefinition v, Dictionary<string, VariableDefinition> byName)
        {
            int n;
            string first = v.Dimensions.Split(',')[0].Trim();
            if (int.TryParse(first, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                return n;
            VariableDefinition dim;
            if (!byName.TryGetValue(first, out dim))
                byName.TryGetValue(v.DimensionVariables.Split(',')[0].Trim(), out dim);
            if (dim != null && dim.Start is double)
                return (int)Math.Round((double)dim.Start);
            return 1;
        }

        private static void WriteModelFile(string file, string source, List<VariableDefinition> variables)
        {
            var byName = new Dictionary<string, VariableDefinition>();
            foreach (var v in variables)
                byName[v.Name] = v;
            string tmp = file + ".part";
            using (var w = new StreamWriter(tmp, false, new UTF8Encoding(false)))
            {
                w.NewLine = "\n";
                w.WriteLine("SUMOMODEL 1");
                w.WriteLine("# model file of the slcompiler stand-in, from " + source);
                w.WriteLine("# name<TAB>type<TAB>unit<TAB>start[<TAB>size<TAB>dimension variables]; alias<TAB>=<TAB>name");
                foreach (var v in variables)
                {
                    if (v.AliasOf != null)
                        continue;
                    string type = CoreType(v.Type);
                    string unit = v.Unit.Replace('\t', ' ');
                    if (type == "REALARRAY")
                    {
                        int size = ArraySize(v, byName);
                        double fill = v.Start is double ? (double)v.Start : 0;
                        var values = new StringBuilder();
                        for (int i = 0; i < size; i++)
                        {
                            double d;
                            if (!v.Elements.TryGetValue(i, out d))
                                d = fill;
                            if (i > 0)
                                values.Append(' ');
                            values.Append(Number(d));
                        }
                        w.WriteLine(v.Name + "\tREALARRAY\t" + unit + "\t" + values + "\t" + size + "\t" + v.DimensionVariables.Replace(" ", ""));
                    }
                    else
                    {
                        w.WriteLine(v.Name + "\t" + type + "\t" + unit + "\t" + StartText(v, type));
                    }
                }
                foreach (var v in variables)
                {
                    if (v.AliasOf != null)
                        w.WriteLine(v.Name + "\t=\t" + v.AliasOf);
                }
            }
            if (File.Exists(file))
                File.Delete(file);
            File.Move(tmp, file);
        }
    }

    /// <summary>
    /// Evaluates the constant right-hand sides of start value assignments: numbers, true/false,
    /// string literals, names of variables whose start value is already known, + - * / and
    /// parentheses. Anything else gives null.
    /// </summary>
    internal class Evaluator
    {
        private readonly string _s;
        private readonly Dictionary<string, VariableDefinition> _vars;
        private int _p;

        public Evaluator(string s, Dictionary<string, VariableDefinition> vars)
        {
            _s = s;
            _vars = vars;
        }

        public object Evaluate()
        {
            string t = _s.Trim();
            if (t.Length >= 2 && t[0] == '"' && t[t.Length - 1] == '"' && t.IndexOf('"', 1) == t.Length - 1)
                return t.Substring(1, t.Length - 2);
            try
            {
                double? d = Sum();
                Skip();
                return d.HasValue && _p == _s.Length ? (object)d.Value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private void Skip()
        {
            while (_p < _s.Length && char.IsWhiteSpace(_s[_p]))
                _p++;
        }

        private double? Sum()
        {
            double? a = Product();
            for (Skip(); a.HasValue && _p < _s.Length && (_s[_p] == '+' || _s[_p] == '-'); Skip())
            {
                char op = _s[_p++];
                double? b = Product();
                a = b.HasValue ? (op == '+' ? a + b : a - b) : null;
            }
            return a;
        }

        private double? Product()
        {
            double? a = Unary();
            for (Skip(); a.HasValue && _p < _s.Length && (_s[_p] == '*' || _s[_p] == '/'); Skip())
            {
                char op = _s[_p++];
                double? b = Unary();
                a = b.HasValue ? (op == '*' ? a * b : a / b) : null;
            }
            return a;
        }

        private double? Unary()
        {
            Skip();
            if (_p >= _s.Length)
                return null;
            char c = _s[_p];
            if (c == '-' || c == '+')
            {
                _p++;
                double? a = Unary();
                return c == '-' ? -a : a;
            }
            if (c == '(')
            {
                _p++;
                double? a = Sum();
                Skip();
                if (_p >= _s.Length || _s[_p] != ')')
                    return null;
                _p++;
                return a;
            }
            int start = _p;
            if (char.IsDigit(c) || c == '.')
            {
                while (_p < _s.Length && (char.IsDigit(_s[_p]) || _s[_p] == '.'))
                    _p++;
                if (_p < _s.Length && (_s[_p] == 'e' || _s[_p] == 'E'))
                {
                    _p++;
                    if (_p < _s.Length && (_s[_p] == '+' || _s[_p] == '-'))
                        _p++;
                    while (_p < _s.Length && char.IsDigit(_s[_p]))
                        _p++;
                }
                return double.Parse(_s.Substring(start, _p - start), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (char.IsLetter(c) || c == '_')
            {
                while (_p < _s.Length && (char.IsLetterOrDigit(_s[_p]) || _s[_p] == '_'))
                    _p++;
                string name = _s.Substring(start, _p - start);
                if (name == "true")
                    return 1;
                if (name == "false")
                    return 0;
                VariableDefinition v;
                if (_vars.TryGetValue(name, out v))
                {
                    if (v.AliasOf != null)
                        v = _vars[v.AliasOf];
                    if (v.Start is double)
                        return (double)v.Start;
                }
                return null;
            }
            return null;
        }
    }
}
