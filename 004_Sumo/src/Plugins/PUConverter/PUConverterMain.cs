/*
 * Maps old process-unit, model and parameter symbols onto current ones. A compatibility workbook
 * is read through the process-code reader and has three tagged sections. Unit and model aliases go
 * straight into the shared unit and model palettes. Parameter rows become SymbolCompatibilty rules
 * kept in _symbols. SetParameter and SetCustomParameter match each incoming parameter name against
 * those rules, rescale the value and write it under the new symbol, and raise a warning where a
 * rule carries a message. GUILoaded does the first load, so _symbols is empty until it has run;
 * the debug menu item loads further workbooks on top.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Initialization;
using System.Windows.Forms;
using Sumo.GUI.Main;
using Sumo.Logic.Models;
using Sumo.Support.Conversion;
using ProcessCodeReader;
using Sumo.Support.DataManipulation;

namespace Sumo.Plugins.PUConverter
{
    class PUConverterMain : ISumoPlugin
    {
        #region ISumoPlugin Members

        private ToolStripMenuItem mi_main = new ToolStripMenuItem("Initialize PUConverter");

        /// <summary>
        /// Rules in file order. Every rule whose FromSymbol matches is applied, not only the first,
        /// so a later rule with the same target overwrites an earlier one.
        /// </summary>
        private List<SymbolCompatibilty> _symbols = new List<SymbolCompatibilty>();
        /// <summary>
        /// Keyed by the new unit or model symbol, and filled only for aliases that were actually
        /// registered.
        /// </summary>
        private Dictionary<string, string> _messages = new Dictionary<string, string>();

        public PUConverterMain()
        {
        }

        public void SetDefaultINI(INIManager inimanager)
        {
            // The default is a relative path; LoadExcel falls back to resolving it against the
            // install folder.
            inimanager.AddCommentedValue("PCConverter_CompatbilityFile", "Process Code/System Files/compatibility.xlsx",
                "The Excel file containing the Process Code name changes");
        }

        public void GUILoaded(MainForm mainform)
        {
            mainform.mi_debug.DropDownItems.Add(mi_main);
            mi_main.Click += new EventHandler(mi_main_Click);

            // Startup load of the workbook named in the INI. A missing file leaves the palettes
            // untouched and no rules loaded.
            LoadExcel(INIManager.Instance["PCConverter_CompatbilityFile"]);
        }

        /// <summary>
        /// Applies every matching rule to a dictionary keyed by Parameter objects. Each target is
        /// stored as a clone of the model's own parameter, replacing any entry already there, and
        /// then gets the converted value and the comment. Returns true if any warning was raised or
        /// any value written.
        /// </summary>
        public bool SetCustomParameter(Dictionary<Parameter, Parameter> parameters, Logic.Models.Model model,
            string param, string value,
            Logic.Projects.BasicProjectErrorManager errors, string blamename, string comment)
        {
            bool wasmodified = false;
            foreach (SymbolCompatibilty sc in _symbols)
            {
                if (sc.FromSymbol == param)
                {
                    bool found = model.Parameters.ParameterBySymbol.ContainsKey(sc.ToSymbol);

                    // Warns when the rule has a message and either drops the symbol (empty
                    // ToSymbol) or its target exists. A rule whose target is absent from this
                    // model neither warns nor writes. The old name, the blamed item and the raw
                    // value are passed as translation arguments.
                    if ((string.IsNullOrEmpty(sc.ToSymbol) || found) && !string.IsNullOrEmpty(sc.Message))
                    {
                        errors.AddError(Logic.Projects.BasicErrorTypes.Warning, Sumo.Support.Conversion.LanguageSupport.Instance().TranslateEntryWithDefault(sc.Message, sc.Message, new string[] { param, blamename, value }), "-", 5);
                        wasmodified = true;
                    }

                    if (found)
                    {
                        parameters[model.Parameters.ParameterBySymbol[sc.ToSymbol]] = model.Parameters.ParameterBySymbol[sc.ToSymbol].Clone();
                        // Parsed as a double, rescaled by GetNewValue and formatted back. For
                        // example, factors {0, 1000} turn "2" into the text of 2000.
                        parameters[model.Parameters.ParameterBySymbol[sc.ToSymbol]].Value = SumoConverter.ToString(sc.GetNewValue(SumoConverter.ToDouble(value)));
                        parameters[model.Parameters.ParameterBySymbol[sc.ToSymbol]].Comment = comment;
                        wasmodified = true;
                    }
                }
            }
            return wasmodified;
        }

        /// <summary>
        /// Resolves a symbol to a rule. A symbol already present gets an identity rule: its empty
        /// rule and value give no factors, so GetNewValue returns its input. Otherwise it returns
        /// the first rule from this symbol whose target exists, or null when neither applies.
        /// </summary>
        public SymbolCompatibilty GetSymbol(string symbol, Dictionary<string, Parameter> parameters)
        {
            if (parameters.ContainsKey(symbol))
                return new SymbolCompatibilty(symbol, symbol, "", "");

            foreach (SymbolCompatibilty sc in _symbols)
            {
                if (sc.FromSymbol == symbol && parameters.ContainsKey(sc.ToSymbol))
                    return sc;
            }
            return null;
        }


        /// <summary>
        /// Same matching as SetCustomParameter, but it writes into existing parameters keyed by
        /// symbol, so a target that is not present is skipped. A null comment leaves the old
        /// comment in place.
        /// </summary>
        public bool SetParameter(Dictionary<string, Parameter> parameters, string param, string value,
            Logic.Projects.BasicProjectErrorManager errors, string blamename, string comment, string unit)
        {
            bool wasmodified = false;
            foreach (SymbolCompatibilty sc in _symbols)
            {
                if (sc.FromSymbol == param)
                {
                    bool found = parameters.ContainsKey(sc.ToSymbol);

                    if ((string.IsNullOrEmpty(sc.ToSymbol) || found) && !string.IsNullOrEmpty(sc.Message))
                    {
                        errors.AddError(Logic.Projects.BasicErrorTypes.Warning, Sumo.Support.Conversion.LanguageSupport.Instance().TranslateEntryWithDefault(sc.Message, sc.Message, new string[] { param, blamename, value }), "-", 5);
                        wasmodified = true;
                    }

                    if (found)
                    {
                        // A trailing "[]" on the old name marks a space-separated array, and each
                        // element is converted on its own. For example, "1 2" with factors {0, 2}
                        // becomes "2 4".
                        if (sc.FromSymbol.EndsWith("[]"))
                        {
                            string[] V = value.Split(' ');
                            List<string> nV = new List<string>(V.Length);
                            foreach (string vv in V)
                            {
                                nV.Add(SumoConverter.ToString(sc.GetNewValue(SumoConverter.ToDouble(vv))));
                            }

                            parameters[sc.ToSymbol].Value = string.Join(" ", nV);
                            if(comment != null)
                            parameters[sc.ToSymbol].Comment = comment;
                            // The caller's unit becomes CurrentUnit only if UnitConverter can
                            // convert between it and the parameter's Unit; otherwise CurrentUnit
                            // keeps its previous value.
                            if (UnitConverter.MasterInstance.CanConvert(parameters[sc.ToSymbol].Unit, unit))
                                parameters[sc.ToSymbol].CurrentUnit = unit;
                        }
                        else
                        {
                            parameters[sc.ToSymbol].Value = SumoConverter.ToString(sc.GetNewValue(SumoConverter.ToDouble(value)));
                            if (comment != null)
                                parameters[sc.ToSymbol].Comment = comment;
                            if (UnitConverter.MasterInstance.CanConvert(parameters[sc.ToSymbol].Unit, unit))
                                parameters[sc.ToSymbol].CurrentUnit = unit;
                        }
                        wasmodified = true;
                    }
                }
            }
            return wasmodified;
        }

        /// <summary>
        /// Returns the message recorded for a renamed unit or model symbol, or an empty string when
        /// there is none.
        /// </summary>
        public string GetMessage(string entry)
        {
            if (_messages.ContainsKey(entry))
                return _messages[entry];
            return "";
        }

        /// <summary>
        /// Applies each section independently: unit and model aliases are registered in the global
        /// palettes at once, and symbol rows are appended to _symbols. Loading a second file
        /// therefore adds to the rules already held rather than replacing them.
        /// </summary>
        void LoadExcel(string filename)
        {
            // Tries the path as given, then relative to the install path. If neither exists, the
            // load is skipped without any message.
            if (!File.Exists(filename))
            {
                filename = Path.Combine(GlobalSumo.Settings.ProgramSettings.InstallPath, filename);
                if (!File.Exists(filename))
                {
                    return;
                }
            }

            SourceCode sc = GlobalSumo.Settings.ProcessCode.GetSourceCode(filename);

            List<SumoCode> units = sc.GetTaggedCode("Process units");
            foreach (SumoCode u in units)
            {
                string newname = u.GetProperty("New unit name");
                string newsymbol = u.GetProperty("Symbol");

                string message = u.GetProperty("Message");

                // A unit alias is added only when the target unit exists and the new symbol is not
                // yet taken, so this path does not overwrite an existing palette entry.
                if (!string.IsNullOrEmpty(newname) && !string.IsNullOrEmpty(newsymbol) && UnitPalette.Instance().Units.ContainsKey(newname)
                    && !UnitPalette.Instance().Units.ContainsKey(newsymbol))
                {
                    UnitPalette.Instance().Units[newsymbol] = UnitPalette.Instance().Units[newname];
                    if (!string.IsNullOrEmpty(message))
                        _messages[newsymbol] = message;
                }
            }

            List<SumoCode> models = sc.GetTaggedCode("Models");
            foreach (SumoCode m in models)
            {
                string newname = m.GetProperty("New model name");
                string newsymbol = m.GetProperty("Symbol");

                string message = m.GetProperty("Message");

                if (!string.IsNullOrEmpty(newname) && !string.IsNullOrEmpty(newsymbol))
                {
                    // A model alias is registered only if the named model is found in the palette.
                    Logic.Models.Model model = Logic.Models.ModelPalette.Instance().GetModel(newname);

                    if (model != null)
                    {
                        Logic.Models.ModelPalette.Instance().AddModel(newsymbol, model);
                        if (!string.IsNullOrEmpty(message))
                            _messages[newsymbol] = message;
                    }
                }
            }

            List<SumoCode> symbols = sc.GetTaggedCode("Symbols");
            foreach (SumoCode s in symbols)
            {
                // Every row becomes a rule, including rows with an empty New symbol; those rules
                // can only warn.
                _symbols.Add(new SymbolCompatibilty(s));
            }
        }

        /// <summary>
        /// Reads alias pairs from a tab-separated file. Column one is the new name and column two
        /// the existing unit or model. Unlike LoadExcel, it overwrites an existing unit entry. Any
        /// exception, such as a line without a tab, quietly ends the reading, and pairs read before
        /// it stay applied.
        /// </summary>
        void LoadTSV(string filename)
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(filename);
                string entry;
                while ((entry = sr.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(entry))
                    {
                        entry = entry.Trim();
                        string[] data = entry.Split('\t');
                        if (UnitPalette.Instance().Units.ContainsKey(data[1]))
                        {
                            UnitPalette.Instance().Units[data[0]] = UnitPalette.Instance().Units[data[1]];

                        }
                        Logic.Models.Model model = Logic.Models.ModelPalette.Instance().GetModel(data[1]);
                        if (model != null)
                        {
                            Logic.Models.ModelPalette.Instance().AddModel(data[0], model);
                        }
                    }

                }
            }
            catch (Exception)
            {

            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
        }

        /// <summary>
        /// Lets the user pick another workbook. Its rules are appended to those loaded at startup.
        /// </summary>
        private void mi_main_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel files|*xls?";
            if (ofd.ShowDialog() != DialogResult.OK)
                return;

            LoadExcel(ofd.FileName);
        }



        #endregion

        public void Save(string directory)
        {
        }
        public void Load(string directory)
        {

        }


        public void Init(BasicProject project)
        {
        }
    }

    /// <summary>
    /// One rename rule. FromSymbol is the old name and ToSymbol the replacement, empty when the
    /// parameter is dropped. A NotifyUser rule carries a Message; any other rule may carry a Factor
    /// for rescaling the value.
    /// </summary>
    class SymbolCompatibilty
    {
        public string FromSymbol
        {
            get;
            set;
        }
        public string ToSymbol
        {
            get;
            set;
        }
        public string Message
        {
            get;
            set;
        }
        public string Rule
        {
            get;
            set;
        }
        /// <summary>
        /// Polynomial coefficients in ascending powers of the old value; an empty list means the
        /// value passes through unchanged.
        /// </summary>
        public List<double> Factor
        {
            get;
            set;
        }

        /// <summary>
        /// Rule matching uses Contains, so any rule text containing NotifyUser makes Value the
        /// message and skips scaling. Otherwise a non-empty Value becomes an offset (Add) or a
        /// multiplier. Message stays null for other rules, so SetParameter and SetCustomParameter
        /// raise no warning for them.
        /// </summary>
        public SymbolCompatibilty(SumoCode sc)
        {
            FromSymbol = sc.GetProperty("Symbol");
            ToSymbol = DConv.ToSafeString(sc.GetProperty("New symbol"));
            Rule = DConv.ToSafeString(sc.GetProperty("Rule"));
            string msgval = DConv.ToSafeString(sc.GetProperty("Value"));

            Factor = new List<double>();
            if (Rule.Contains("NotifyUser"))
            {
                Message = msgval;
            }
            else
            {
                if (!string.IsNullOrEmpty(msgval))
                {
                    double value = SumoConverter.ToDouble(msgval);
                    if (Rule.Contains("Add"))
                    {
                        Factor.Add(value);
                        Factor.Add(1);
                    }
                    else
                    {
                        // Non-Add rules store {0, value}, so the new value is value × old. An Add
                        // rule stores {value, 1}, so the result is value + old.
                        Factor.Add(0);
                        Factor.Add(value);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the Factor polynomial: each pass adds Factor[i] times old^i, and m carries the
        /// running power. For factors {5, 1} and an old value of 10, i=0 adds 5 and i=1 adds 10,
        /// giving 15. Factors {0, 2} would give 20.
        /// </summary>
        public double GetNewValue(double oldValue)
        {
            if (Factor.Count == 0)
                return oldValue;

            double sum = 0;
            double p = oldValue;
            double m = 1;
            for (int i = 0; i < Factor.Count; i++)
            {
                sum += m * Factor[i];
                m = m * p;
            }
            return sum;
        }

        /// <summary>
        /// Same rule logic from plain strings. rule must not be null, since Contains is called on
        /// it. GetSymbol passes an empty rule and value, which yields no factors and no message.
        /// </summary>
        public SymbolCompatibilty(string fromSymbol, string toSymbol, string rule, string value)
        {
            FromSymbol = fromSymbol;
            ToSymbol = toSymbol;
            Rule = rule;
            Factor = new List<double>();
            if (Rule.Contains("NotifyUser"))
            {
                Message = value;
            }
            else
            {
                if (!string.IsNullOrEmpty(value))
                {
                    double val = SumoConverter.ToDouble(value);
                    if (Rule.Contains("Add"))
                    {
                        Factor.Add(val);
                        Factor.Add(1);
                    }
                    else
                    {
                        Factor.Add(0);
                        Factor.Add(val);
                    }
                }
            }
        }
    }
}
