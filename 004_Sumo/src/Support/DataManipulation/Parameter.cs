using System;
using System.Collections.Generic;
using Sumo.Support.DataManipulation.BinaryLogic;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.Support.DataManipulation
{
    internal class Parameter
    {
        #region Public data

        /// <summary>
        /// Used primarily for conversion functions (like when converting 'Parameter'
        /// Row into text and / or binary)
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Symbol of the parameter (used with arrays to get parameters dimensionating
        /// array)
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Verbose name of parameter (like "Valve constant").
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Name, Unit and Rule turn null into an empty string, so callers can use string
                // methods on them without a null check.
                _name = value ?? "";
            }
        }

        /// <summary>
        /// Default value of parameter (for properties like conversions, limits etc.)
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Low limit of parameter (for ranges) (or "minimum" of arrays, if limited)
        /// </summary>
        public double LowLimit { get; set; }

        /// <summary>
        /// High (or "maximum" of arrays) limit of parameter (for ranges)
        /// </summary>
        public double HighLimit { get; set; }

        /// <summary>
        /// Unit of the parameter.
        /// </summary>
        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value ?? "";
            }
        }

        /// <summary>
        /// Unit used to display this parameter
        /// </summary>
        public string CurrentUnit { get; set; }

        /// <summary>
        /// Precision of the parameter (used with floating point numbers)
        /// </summary>
        public int Decimals { get; set; }

        /// <summary>
        /// Default Precision of the parameter (used with floating point numbers)
        /// </summary>
        public int DefaultDecimals { get; set; }

        /// <summary>
        /// Additional string supplant to parameter's table rule (not good)
        /// </summary>
        public string Rule
        {
            get
            {
                return _rule;
            }
            set
            {
                _rule = value ?? "";
            }
        }

        /// <summary>
        /// Current value of the parameter
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Value of parameter taken from the Scenario Manager
        /// </summary>
        public string ScenarioValue { get; set; }

        /// <summary>
        /// Comment of the parameter
        /// </summary>
        public string DefaultComment { get; set; }

        /// <summary>
        /// Present comment of the parameter
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Name of the parameter before expansion 
        ///  (used for modelica interface to print model instead of real parameters)
        /// </summary>
        public string UnexpandedName { get; set; }

        /// <summary>
        /// Original symbol of the parameter
        ///  (used for modelica interface to print expanded symbol)
        /// </summary>
        public string SymbolBeforeExpansion { get; set; }

        public string DefaultId { get; set; }

        /// <summary>
        /// Value of parameter used by binary converter - represents last value of
        /// parameter, that was sent to externel library
        /// </summary>
        public string LastSentValue { get; set; }

        public bool Errorous { get; set; }

        public TableViewParameter View { get; set; }

        public List<string> Rule_Array { get; private set; }

        /// <summary>
        /// Gives some hint to the code generator, what type should this parameter have
        /// (long, double, etc..)
        /// (from "static(TYPE)" rule)
        /// </summary>
        public string Rule_Static { get; private set; }

        public bool Rule_Constant { get; set; }

        public string Rule_Manipulated_Port { get; set; }

        public string Rule_Manipulated_Var { get; set; }

        public int Rule_KeyParameter { get; set; }

        public bool Rule_Dimension { get; set; }

        public bool Rule_PlusOne { get; set; }

        public String SumoName { get; set; }    // name used in dll

        public String OriginalName { get; set; }    // name used in dll

        #endregion Public data

        public string ExpSymbol { get; set; }

        public ParameterTable Table { get; set; }

        public ParameterCollection Collection { get; set; }

        public Parameter ClonedFrom { get; set; }

        #region Array specific data

        /// <summary>
        /// Values of the array elements
        /// </summary>
        public List<string> ArrayValues { get; private set; }

        /// <summary>
        /// Default values of the array elements
        /// </summary>
        public List<string> ArrayDefaults { get; private set; }

        /// <summary>
        /// Length of the array (only loaded information - model isn't prepared for code
        /// update on its change)
        /// </summary>
        public int ArrayLength { get; set; }

        /// <summary>
        /// Symbols of other parameters this parameter dimensionates
        /// </summary>
        public List<string> Dimensionating { get; private set; }

        public int ArrayExpandFromBack { get; set; }

        public int ArrayFixedElements { get; set; }

        /// <summary>
        /// Mark the parameter to be modified on the Simulate Tab
        /// </summary>
        public bool AvailableOnSimulateTab { get; set; }

        /// <summary>
        /// Determines, wether the value of this parameter will be dropped after expanding
        /// array or all elements ... or change the value information in GroupBox instead,
        /// when the array is expanded (the last part is not supported ATM)
        /// </summary>
        public bool DropOnExpand { get; set; }

        /// <summary>
        /// Tags the parameter as disabled for the rest of the model.
        /// </summary>
        public bool Disabled { get; set; }

        #endregion Array specific data

        /// <summary>
        /// Points to the element manipulating the parameter
        /// </summary>
        public IEqMarkOwner Manipulator { get; set; }    // pointer to the equation

        private readonly string[] _nsdelimit = { ".." };

        #region Public methods

        public Parameter()
        {
            Rule_Array = new List<string>();
            ArrayValues = new List<string>();
            ArrayDefaults = new List<string>();

            LastSentValue = string.Empty;
            SumoName = string.Empty;
            Dimensionating = new List<string>();

            Disabled = false;

            ArrayExpandFromBack = 0;

            Comment = "";
            DefaultComment = "";

            // Int32.MinValue marks "no key(...) rule given".
            Rule_KeyParameter = Int32.MinValue;
            // This marker means the unit has not been overridden; IsDefault compares against it.
            CurrentUnit = "!!SystemDefault!!";
        }

        /// <summary>
        /// Finds the value that should be used - obeys the Scenario Manager
        /// </summary>
        /// <returns>Value to be used</returns>
        public string GetFinalizedValue()
        {
            if (AvailableOnSimulateTab && !String.IsNullOrEmpty(ScenarioValue))
            {
                return ScenarioValue;
            }
            else
            {
                return Value;
            }
        }

        /// <summary>
        /// Finds the unit that should be used - obeys Vunits
        /// </summary>
        /// <returns>String representing unit</returns>
        public string GetFinalizedUnit()
        {
            string value = Unit;

            // Without an owning unit the "Vunit" placeholders are left unexpanded.
            if (Collection == null || Collection.OwnerUnit == null)
            {
                return value;
            }

            if (!value.Contains("Vunit"))
            {
                return value;
            }

            // "MVunit" and "CVunit" are replaced with the owner's units, and the result is then
            // normalised through UnitCalculator.
            value = value.Replace("MVunit", Collection.OwnerUnit.MVUnit);
            value = value.Replace("CVunit", Collection.OwnerUnit.CVUnit);

            return (new UnitCalculator(value)).ToString();
        }

        /// <summary>
        /// Create default values for the array from the DefaultValue member variable
        /// </summary>
        public void CreateArrayDefaults()
        {
            if (Rule_Array.Count == 0)
            {
                return;
            }

            ArrayDefaults.Clear();

            int length = 1;
            // The array length is read from the first dimensioning parameter. A missing or
            // non-numeric value is logged and falls back to one element.
            try
            {
                length = Convert.ToInt32(Collection.ParameterBySymbol[Rule_Array[0]].Value);
            }
            catch (Exception e)
            {
                SumoLogger.LogException(e);
                length = 1;
            }
            for (int i = 0; i < length; i++)
            {
                ArrayDefaults.Add(DefaultValue);
            }
        }

        /// <summary>
        /// Return "best fit" default value for index (i.e. value, that should be used for ArrayValues[index])
        /// </summary>
        /// <param name="index">Element index</param>
        /// <returns>Default value for ArrayValues[index]</returns>
        public string GetDefaultValueForArrayElementIndex(int index)
        {
            // The last ArrayExpandFromBack elements take defaults aligned to the end. For example,
            // with ArrayLength 5, 3 defaults and ExpandFromBack 1, index 4 uses ArrayDefaults[2].
            // Front elements use defaults aligned to the start, and any others use DefaultValue.
            if (ArrayExpandFromBack >= (ArrayLength - index))
            {
                return ArrayDefaults[ArrayDefaults.Count - (ArrayLength - index)];
            }
            if ((ArrayDefaults.Count - ArrayExpandFromBack) > index)
            {
                return ArrayDefaults[index];
            }
            return DefaultValue;
        }

        /// <summary>
        /// Create array values from the array defaults (this function probably invalidates values
        /// anytime it gets called)
        /// </summary>
        /// <param name="reparse">Hook into the Value member variable</param>
        public void CreateArrayValues(bool reparse = false)
        {
            if (Rule_Array.Count == 0)
                return;

            int length = 1;
            try
            {
                length = Convert.ToInt32(Collection.ParameterBySymbol[Rule_Array[0]].Value);
            }
            catch (Exception e)
            {
                SumoLogger.LogException(e);
                length = 1;
            }

            if (reparse)
            {
                ArrayValues.Clear();
                // Reparse splits on single spaces, so double spaces give empty elements.
                string[] values = Value.Trim().Split(' ');
                ArrayValues.AddRange(values);
            }
            ArrayLength = length;
            // On a resize, the trailing ArrayExpandFromBack values stay at the end and the front
            // values are kept or cut. For example, old [a b c] with ExpandFromBack 1 resized to 5
            // gives [a b d d c], where d is the default.
            if (length != ArrayValues.Count)
            {
                var dropped = new List<string>();
                var old = new List<string>();
                old.AddRange(ArrayValues);
                int oldlength = ArrayValues.Count;
                int blen = length - ArrayExpandFromBack;
                int olen = oldlength - ArrayExpandFromBack;
                ArrayValues.Clear();
                if (oldlength > 0)
                {
                    for (int i = oldlength - ArrayExpandFromBack; i < oldlength; i++)
                    {
                        dropped.Add(old[i]);
                    }
                    for (int i = 0; i < blen; i++)
                    {
                        if (i < olen)
                        {
                            ArrayValues.Add(old[i]);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                while (ArrayValues.Count < (length - dropped.Count))
                {
                    ArrayValues.Add(GetDefaultValueForArrayElementIndex(ArrayValues.Count));
                }
                ArrayValues.AddRange(dropped);
            }
            // Value is rebuilt as a space-separated list of at most length normalised numbers, so
            // non-numeric input is rewritten by the converter.
            Value = "";
            var ln = 0;
            foreach (string val in ArrayValues)
            {
                ln++;
                string nval = SumoConverter.ToString(SumoConverter.ToDouble(val));
                Value = Value + " " + nval;
                if (ln >= length) break;
            }
            if (Value.Length > 0) Value = Value.Substring(1);
            if (View != null) View.UpdateArrayValues(this);
        }

        /// <summary>
        /// Determines, wether the parameter has a default value
        /// </summary>
        /// <returns>True, if the parameter is defaulted</returns>
        public bool IsDefault(bool checkEverything = true)
        {
            // Comment, precision and display unit only count when checkEverything is set.
            if (checkEverything)
            {
                if (Comment != DefaultComment) { return false; }
                if (Decimals != DefaultDecimals) { return false; }
                if (CurrentUnit != "!!SystemDefault!!") { return false; }
            }

            if (Rule_Array.Count == 0)
            {
                return Value == DefaultValue;
            }
            for (int i = 0; i < ArrayValues.Count; i++)
            {
                if (ArrayValues[i] != GetDefaultValueForArrayElementIndex(i))
                {
                    return false;
                }
            }

            // Any parameter exposed on the Simulate tab is reported as not default, but only on
            // the array path.
            if (AvailableOnSimulateTab)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Generates set command for binary converter (forgets possible change of default value
        /// in runtime - so the "revert to default" action (not implemented yet) must update
        /// the LastSentValue variable of the same time).
        /// </summary>
        /// <param name="forcevalue">Generate command even if the value is the same that the last sent one</param>
        /// <returns>"set NAME VALUE;" command or "" if the value hasn't changed and no forcing was made</returns>
        public string GetCoreCommand(bool forcevalue = false)
        {
            // The first call compares against DefaultValue, so an unchanged parameter sends
            // nothing.
            if (string.IsNullOrEmpty(LastSentValue))
            {
                LastSentValue = DefaultValue;
            }
            if (forcevalue || LastSentValue != Value)
            {
                LastSentValue = Value;
                return "set " + SumoName + " " + Value + ";";
            }
            return "";
        }

        public string GetCoreCommand(int index)
        {
            // Only the element is sent, but LastSentValue takes the whole Value, so a later scalar
            // command sees no change.
            LastSentValue = Value;
            return "set " + SumoName + "(" + index.ToString() + ") " + ArrayValues[index] + ";";
        }

        /// <summary>
        /// User ParameterProcessor instead, if not absolutely necessary
        /// </summary>
        public void ParseRules()
        {
            // Only Rule_Array is reset; the other Rule_ flags keep earlier values when rules are
            // parsed again.
            Rule_Array.Clear();
            if (!string.IsNullOrEmpty(Rule))
            {
                // Rules are separated by ';'; for example "array(N);constant" gives an array
                // dimensioned by N and the constant flag.
                string[] spr = Rule.Split(';');
                for (int i = 0; i < spr.Length; i++)
                {
                    var m = Constants.ParameterTables.ArrayRegex.Match(spr[i]);
                    if (m != null && m.Success)
                    {
                        Rule_Array.Add(m.Groups[1].Value);
                    }
                    else if (spr[i].ToLowerInvariant().StartsWith("manipulated("))
                    {
                        // "manipulated(" is 12 characters long. The inside must have the form
                        // port..var with exactly one "..", otherwise it is ignored.
                        spr[i] = spr[i].Substring(12).Replace(")", "").Trim();
                        if (spr[i] != "")
                        {
                            string[] mnparam = spr[i].Split(_nsdelimit, StringSplitOptions.None);
                            if (mnparam.Length == 2)
                            {
                                Rule_Manipulated_Port = mnparam[0];
                                Rule_Manipulated_Var = mnparam[1];
                            }
                        }
                    }
                    else
                    {
                        if (spr[i].ToLowerInvariant().StartsWith("key("))
                        {
                            // An unparsable key(...) leaves the Int32.MinValue marker in place.
                            spr[i] = spr[i].Substring(4).Replace(")", "").Trim();
                            Rule_KeyParameter =
                                SumoConverter.ToInt(spr[i], Int32.MinValue);
                        }
                        if (spr[i].ToLowerInvariant().StartsWith("static("))
                        {
                            spr[i] = spr[i].Substring(7).Replace(")", "").Trim();
                            Rule_Static = spr[i].ToUpperInvariant();
                        }
                        // After stripping key(...) or static(...), the remainder is also compared
                        // against the flag words.
                        spr[i] = spr[i].Trim().ToLowerInvariant();
                        switch (spr[i])
                        {
                            case "constant":
                                Rule_Constant = true;
                                break;

                            case "dimension":
                                Rule_Dimension = true;
                                // Dimension parameters carry no unit, and the static type
                                // DIMENSION is forced.
                                Unit = "";
                                Rule_Static = "DIMENSION";
                                break;

                            case "plusone":
                                Rule_PlusOne = true;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clones parameter (like for passing to subunits in case of SBPMacros)
        /// </summary>
        /// <returns>Cloned parameter instance</returns>
        public Parameter Clone()
        {
            // Links to table, collection, view and SumoName are dropped, and ClonedFrom points
            // back to the source. Rule_Static, the manipulated rules, Rule_Dimension and
            // Rule_PlusOne are not copied.
            Parameter np = new Parameter();
            np.Key = Key;
            np.ArrayDefaults.AddRange(ArrayDefaults);
            np.ArrayExpandFromBack = ArrayExpandFromBack;
            np.ArrayFixedElements = ArrayFixedElements;
            np.ArrayLength = ArrayLength;
            np.ArrayValues.AddRange(ArrayValues);
            np.AvailableOnSimulateTab = AvailableOnSimulateTab;
            np.Collection = null;
            np.Decimals = Decimals;
            np.DefaultDecimals = DefaultDecimals;
            np.DefaultValue = DefaultValue;
            np.Dimensionating.AddRange(Dimensionating);
            np.Disabled = Disabled;
            np.Errorous = Errorous;
            np.HighLimit = HighLimit;
            np.LowLimit = LowLimit;
            np.Name = Name;
            np.Rule = Rule;
            np.Rule_Array.AddRange(Rule_Array);
            np.Rule_Constant = Rule_Constant;
            np.SumoName = "";
            np.Symbol = Symbol;
            np.Table = null;
            np.Unit = Unit;
            np.Value = Value;
            np.View = null;
            np.Comment = Comment;
            np.DefaultComment = DefaultComment;
            np.ClonedFrom = this;
            np.Rule_KeyParameter = Rule_KeyParameter;
            np.OriginalName = OriginalName;
            np.ExpSymbol = ExpSymbol;
            return np;
        }
        #endregion Public methods

        #region private members

        private string _name;
        private string _unit = "";
        private string _rule;

        #endregion private members
    }
}
