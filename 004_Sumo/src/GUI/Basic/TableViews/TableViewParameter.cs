using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System;
using System.Collections.Generic;


namespace Sumo.GUI.Basic.TableViews {
    /// <summary>
    /// This stores the Parameter on GUI side. This is created from a SUParam
    /// </summary>
    class TableViewParameter {
        #region Public fields

        /// <summary>
        /// The unique Symbol of the parameter
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Name of the Parameter, formated as defined in the XML
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The initial value
        /// </summary>
        public double Default { get; set; }

        /// <summary>
        /// The current value
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// The display unit of the value
        /// </summary>
        public string CurrentUnit { get => Tag.CurrentUnit; set => Tag.CurrentUnit = value; }

        /// <summary>
        /// The native unit of the value
        /// </summary>
        public string NativeUnit { get; set; }


        /// <summary>
        /// How many digits should be written, when converting to a string
        /// </summary>
        public int Decimals { get; set; }

        /// <summary>
        /// The lower limit of the value
        /// </summary>
        public double LowLimit { get; set; }

        /// <summary>
        /// The higher limit of the value
        /// </summary>
        public double HighLimit { get; set; }

        /// <summary>
        /// Is the parameter erroneus
        /// </summary>
        public bool Errorous { get; set; }

        /// <summary>
        /// The parameter that owns this TableViewParameter
        /// </summary>
        public Parameter Tag { get; set; }

        #region Array parameters

        /// <summary>
        /// Is this parameter an array
        /// </summary>
        public bool IsArray { get; set; }

        /// <summary>
        /// The values of the array
        /// </summary>
        public List<double> ArrayValues { get; private set; }

        #endregion Array parameters

        /// <summary>
        /// The rules of this parameter
        /// </summary>
        public string Rule { get; set; }

        /// <summary>
        /// Will this parameter be visible on the simulate tab
        /// </summary>
        public bool AOST { get; set; }

        /// <summary>
        /// Is this parameter constant
        /// </summary>
        public bool Rule_Constant { get; set; }

        /// <summary>
        /// Is this parameter controlled by another unit
        /// </summary>
        public ControlOwnership Controlled { get; set; }

        /// <summary>
        /// The comment of this parameter
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// The initial comment of this parameter, doesn't change between saves
        /// </summary>
        public string DefaultComment { get; set; }

        #endregion Public fields

        #region Constructor

        /// <summary>
        /// Private, use FromParameter(Parameter) to initialize
        /// </summary>
        private TableViewParameter() {
            // Starts empty so UpdateArrayValues and the highlight check can iterate it before any
            // array data is loaded.
            ArrayValues = new List<double>();
        }

        #endregion Constructor

        #region Public functions

        /// <summary>
        /// Update the Array values of the owner
        /// </summary>
        public void UpdateArrayValues(Parameter owner) {
            // Non-array parameters keep their previous ArrayValues untouched; only array
            // parameters are refreshed.
            if(owner.Rule_Array.Count == 0)
                return;

            // Copies at most ArrayLength entries; extra strings in the owner are ignored, so with
            // ArrayLength 3 and five strings only the first three are kept.
            int index = 0;
            ArrayValues.Clear();
            foreach(string s in owner.ArrayValues) {
                // Unparseable entries become NaN instead of throwing, so one bad element does not
                // stop the refresh.
                ArrayValues.Add(SumoConverter.ToDouble(s, double.NaN));
                index++;
                if(index >= owner.ArrayLength)
                    return;
            }
        }

        /// <summary>
        /// Converts a Parameter to a TableViewParameter
        /// </summary>
        /// <param name="p">The Parameter object to convert</param>
        public static TableViewParameter FromParameter(Parameter p) {
            // The view is built once and cached on the parameter; later calls only refresh the
            // changing fields below.
            if(p.View == null) {
                var par = new TableViewParameter();
                par.Tag = p;
                par.Rule_Constant = p.Rule_Constant;
                par.Symbol = p.Symbol;
                // Expanded parameters are translated from their original name so the translation
                // entry still matches.
                if(p.SymbolBeforeExpansion == null) {
                    par.Name = LanguageSupport.Instance().TranslateEntryWithDefault(p.Name, p.Name);
                } else {
                    par.Name = LanguageSupport.Instance().TranslateExpanded(p.OriginalName, p.Name);
                }
                par.IsArray = p.Rule_Array.Count > 0;
                // Lowercased so rule checks such as "dimension" and "plusone" can use plain
                // Contains.
                par.Rule = DConv.ToSafeString(p.Rule, "").ToLowerInvariant();
                par.DefaultComment = p.DefaultComment;
                // A bad default is rethrown with the name and symbol so the faulty entry can be
                // found.
                try {
                    par.Default = SumoConverter.ToDouble(p.DefaultValue);
                } catch(Exception e) {
                    throw new InvalidCastException(p.Name + "(" + p.Symbol + ") DefaultValue '" + p.DefaultValue + "' is not in a correct format", e);
                }
                par.Errorous = p.Errorous;
                par.HighLimit = p.HighLimit;
                par.LowLimit = p.LowLimit;
                par.Decimals = p.Decimals;
                p.View = par;
            }
            // Everything from here runs on every call, so value, comment, ownership and unit stay
            // in step with the parameter.
            try {
                if(p.Rule_Array.Count == 0) {
                    p.View.Value = SumoConverter.ToDouble(p.Value);
                } else {
                    // Array parameters have no single value; NaN marks that, and the elements live
                    // in ArrayValues.
                    p.View.Value = double.NaN;
                }
                p.View.AOST = p.AvailableOnSimulateTab;
                p.View.Comment = p.Comment;
                if(p.Collection != null && p.Collection.OwnerUnit != null) {
                    p.View.Controlled = p.Collection.OwnerUnit.ControlData.Owned(p.Symbol);
                } else {
                    p.View.Controlled = ControlOwnership.NotOwned;
                }
                p.View.NativeUnit = p.GetFinalizedUnit();
                // If the chosen display unit no longer converts from the native unit, it falls
                // back to the system default unit.
                if(!UnitConverter.MasterInstance.CanConvert(p.View.NativeUnit, p.View.CurrentUnit)) {
                    p.View.CurrentUnit = "!!SystemDefault!!";
                }
                p.View.UpdateArrayValues(p);
            } catch(Exception e) {
                // Any failure while refreshing is reported as a value format error, even when the
                // cause is elsewhere.
                throw new InvalidCastException(p.Name + "(" + p.Symbol + ") Value '" + p.Value + "' is not in a correct format", e);
            }
            return p.View;
        }
        #endregion Public functions
    }
}
