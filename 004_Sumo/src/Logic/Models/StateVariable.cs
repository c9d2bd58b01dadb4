namespace Sumo.Logic.Models {
    using Plants;
    using Projects;
    using Support.Conversion;
    using Support.DataManipulation;
    using Support.Logging;
    using System.Collections.Generic;
    using SystemCodes;


    class StateVariable {
        
        /// <summary>
        /// The symbol in the PROCESS code.
        /// </summary>
        public string SumoSymbol { get; set; }
        
        /// <summary>
        /// The symbol in the COMPONENTS sheet.
        /// </summary>
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Phase { get; set; }
        public string Handling { get; set; }
        public ModelOptionParameter HandlingSet { get; set; }
        

        /// <summary>
        /// Returns the current handling of a state variable, that is, the current default or GasPhase
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public string CurrentHandling(WorkingTable table) {
            // Only gas-phase components follow the table's GasPhase setting, and only when it is
            // not "default"; everything else keeps the handling from the Components sheet.
            if (table.GasPhase == "default" || Phase != "G") {
                return Handling;
            } else {
                return table.GasPhase;
            }
        }

    }

    /// <summary>
    /// This class defines the set of "state variables" (also known as "components")
    /// defined in a model / SuMo Sheet. 
    /// </summary>
    class StateVariableTable {
        private const string xmlTag = "statevariabletable";

        /// <summary>
        /// A lookup by sumo symbol
        /// </summary>
        public Dictionary<string, StateVariable> SVFromSumoSymbol { get; private set; }

        /// <summary>
        /// Alternative key: symbol name (that is, like M1[0] rather than like MM[0])
        /// </summary>
        public Dictionary<string, StateVariable> Table { get; private set; }

        /// <summary>
        /// The state variables loaded from the .xlsm
        /// </summary>
        public List<StateVariable> Rows { get; private set; }

        public StateVariableTable() {
            SVFromSumoSymbol = new Dictionary<string, StateVariable>();
            Rows = new List<StateVariable>();
            Table = new Dictionary<string, StateVariable>();
        }

        /// <summary>
        /// Initializes such a table from a COMPONENTS sheet.
        /// </summary>
        /// <param name="lst"></param>
        public static StateVariableTable LoadSheet(IList<ProcessCodeReader.SumoCode> lst) {
            // Empty model file has no components sheet
            if (lst.Count == 0) {
                return null;
            }

            StateVariableTable res = new StateVariableTable();

            foreach (var c in lst) {
                StateVariable sv = new StateVariable();
                sv.Symbol = c.GetProperty("Symbol");
                sv.SumoSymbol = c.GetProperty("ToSumoSymbol");
                // Without a separate process-code symbol, the component symbol is used for both
                // lookups.
                if (string.IsNullOrEmpty(sv.SumoSymbol)) {
                    sv.SumoSymbol = sv.Symbol;
                }
                sv.Name = c.GetProperty("Name");
                sv.Handling = c.GetProperty("Handling");
                sv.Phase = c.GetProperty("Phase");

                // Both the process-code symbol and the sheet symbol must be unique; the first
                // duplicate aborts the whole table instead of keeping a partial one.
                if (res.SVFromSumoSymbol.ContainsKey(sv.SumoSymbol)) {
                    TextBroadcaster.Broadcast(res, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("ERROR_MODELSETUP_SVDUPLICATESS", sv.SumoSymbol),
                    LanguageSupport.Instance().Translate("ERROR_MODELSETUP_SVDUPLICATESS_SUGGESTION"), BasicErrorTypes.Error));
                    return null;
                }

                if (res.Table.ContainsKey(sv.Symbol)) {
                    TextBroadcaster.Broadcast(res, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("ERROR_MODELSETUP_SVDUPLICATE", sv.Symbol),
                    LanguageSupport.Instance().Translate("ERROR_MODELSETUP_SVDUPLICATE_SUGGESTION"), BasicErrorTypes.Error));
                    return null;
                }

                res.Rows.Add(sv);
                res.SVFromSumoSymbol[sv.SumoSymbol] = sv;
                res.Table[sv.Symbol] = sv;
            }
            return res;
        }
    }

}
