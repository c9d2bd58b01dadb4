/*
 * Models groups of mutually exclusive options, each option a clickable label whose availability
 * depends on a condition over other groups' selections or on whether the plant's global model has
 * a pH section. LoadSheet groups rows into tables by "$name", then parses rules and conditions
 * once every table exists. SelectionChanged has each table re-check its selection through
 * MakeYourChoice, repeating while any table issued an undoable ChangeModelOptionCommand. Init must
 * set the project before the first pass, because those commands are built with Owner.Project.
 */
namespace Sumo.Logic.SystemCodes {
    using Plants;
    using Projects;
    using Projects.V1;
    using Support;
    using Support.Conversion;
    using Support.DataManipulation;
    using Support.DataManipulation.BinaryLogic;
    using Support.EventArguments;
    using Support.Logging;
    using Support.Undomanager;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// One term of a parsed condition: true while the table's current selection is this exact
    /// option object.
    /// </summary>
    class ModelOptionCondition : ILogicMethod {
        private ModelOptionTable _table;
        private ModelOptionParameter _param;

        public ModelOptionCondition(ModelOptionTable table, ModelOptionParameter param) {
            _table = table;
            _param = param;
        }

        public bool GetValue(object parameter = null) {
            return _table.Selected == _param;
        }
    }

    /// <summary>
    /// Condition term "modelfile.ph": true only when the current project's plant and its global
    /// model both exist and that model was loaded with a pH section; any exception counts as false.
    /// </summary>
    class ModelOptionConditionPh : ILogicMethod {
        public bool GetValue(object parameter = null) {
            try {
                if (GUI.Main.MainForm.CurrentProject.Plant == null) {
                    return false;
                }
                if (GUI.Main.MainForm.CurrentProject.Plant.GlobalModel == null) {
                    return false;
                }
                return GUI.Main.MainForm.CurrentProject.Plant.GlobalModel.pHModel;
            } catch (Exception) {
                return false;
            }
        }
    }
  
    /// <summary>
    /// One selectable option; MakeYourChoice sets Enabled from its condition and signals state
    /// through the label's color.
    /// </summary>
    class ModelOptionParameter {
        private ILogicMethod _conditionCalculator;
        
        /// <summary>
        /// A name for programming purposes (no spaces)
        /// </summary>
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// The condition under which this option is available; empty means always available.
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// Rule parameter columns
        /// </summary>
        public string Rule { get; set; }

        /// <summary>
        /// TRUE if the rule parameter contains 'default', false otherwise
        /// </summary>
        public bool Rule_Default { get; set; }
        /// <summary>
        /// Rule parameter 'buildgroup [name]' (or unknown)
        /// </summary>
        public string Rule_Buildgroup { get; set; }
        /// <summary>
        /// Rule parameter 'selected [modelname/columnname]' (or unknown)
        /// </summary>
        public string Rule_SelectedShow { get; set; }
        /// <summary>
        /// Rule parameter 'hidden', TRUE only if parameter exists
        /// </summary>
        public bool Rule_Hidden { get; set; }

        /// <summary>
        /// The table that owns this entry.
        /// </summary>
        public ModelOptionTable Table { get; set; }
        public Label Label { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Table and Symbol must be set before ParseRules or any color change, since both are used
        /// to build the label's translation keys.
        /// </summary>
        public ModelOptionParameter() {
            Label = new Label();
            Label.Click += Label_Click;
            Label.ForeColorChanged += Label_ForeColorChanged;
            Rule_Hidden = false;
        }

        /// <summary>
        /// When the label takes the selected color and a "selected" rule exists, its text becomes
        /// the "_SELECTED" translation with an argument; any other color restores the normal key.
        /// With rule "selected model", the argument is the plant's global model name, and any other
        /// rule value passes an empty string.
        /// </summary>
        private void Label_ForeColorChanged(object sender, EventArgs e) {
            if (string.IsNullOrWhiteSpace(Rule_SelectedShow)) {
                return;
            }

            if (Label.ForeColor != SumoSettings.ModelOptionColors.Col_Selected) {
                LanguageSupport.Instance().AddControl(Label,
                      LanguageSupport.ControlText,
                      "@TR_MODELOPTION_BUTTON_" + Table.TranslatedName + "_" + Symbol.ToUpperInvariant());
            } else {
                string entry = "";
                string rule = Rule_SelectedShow.ToLowerInvariant();
                switch (rule) {
                    case "model":
                        entry = Table.Owner.Project.Plant.GlobalModel.Name;
                        break;

                    default:
                        entry = "";
                        break;
                }
                Label.Text = LanguageSupport.Instance().Translate("@TR_MODELOPTION_BUTTON_" + Table.TranslatedName + "_" + Symbol.ToUpperInvariant() + "_SELECTED",
                    entry); 
            }
        }

        /// <summary>
        /// Clicks on disabled options are ignored.
        /// </summary>
        private void Label_Click(object sender, EventArgs e) {
            if (!Enabled) {
                return;
            }

            // Special values are still handled when the option is already selected.
            if (Table.Selected == this && Value.ToLowerInvariant() != "advancedmodel") {
                return;
            }

            // These values, compared without case, are not selections: they are raised as
            // SpecialValue on the collection and the table's selection stays as it is.
            if (Value.ToLowerInvariant() == "advancedmodel" || Value.ToLowerInvariant().StartsWith("model ")) {
                Table.Owner.Ev_SpecialValue(Value);
                return;
            }

            // Any other click changes the selection through the undo manager as one group.
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            UndoManager.Instance.Execute(new Sumo.Logic.SystemCodes.Commands.ChangeModelOptionCommand(Table.Owner.Project, Table, this));
            UndoManager.Instance.FinishGroupCommandExecution();
        }
        

        /// <summary>
        /// Rule is a list of case-insensitive keywords separated by semicolons, e.g. "default;
        /// buildgroup B1; selected model" sets Rule_Default, Rule_Buildgroup "B1" and
        /// Rule_SelectedShow "model". Unknown parts are ignored, and flags are only set, never
        /// cleared.
        /// </summary>
        public void ParseRules() {
            if (!string.IsNullOrWhiteSpace(Rule)) {
                Rule = Rule.Trim();
                string[] parts = Rule.Split(';');
                foreach (var part in parts) {
                    string p = part.Trim();
                    if (p.ToLowerInvariant() == "default") {
                        Rule_Default = true;
                    } else if (p.ToLowerInvariant().StartsWith("buildgroup ")) {
                        Rule_Buildgroup = p.Substring("buildgroup ".Length);
                    } else if (p.ToLowerInvariant().StartsWith("selected ")) {
                        Rule_SelectedShow = p.Substring("selected ".Length);
                    } else if (p.ToLowerInvariant() == "hidden") {
                        Rule_Hidden = true;
                    }
                }
            }
            // The label is registered for translation even without a rule.
            LanguageSupport.Instance().AddControl(Label,
                  LanguageSupport.ControlText,
                  "@TR_MODELOPTION_BUTTON_" + Table.TranslatedName + "_" + Symbol.ToUpperInvariant());
        }

        /// <summary>
        /// Condition is a set of alternatives separated by '|', each made of terms joined by
        /// '&amp;'. A term is either "table/symbol", true while that table has that option
        /// selected, or "modelfile.ph". E.g. "Aeration/On&amp;modelfile.ph|Aeration/Off" holds when
        /// On is selected with a pH model, or when Off is selected. Terms of any other form are
        /// dropped. An unknown table or symbol throws ArgumentException. Names are matched exactly,
        /// without trimming around the separators.
        /// </summary>
        public void ParseConditions() {
            Condition = Condition.Trim();
            if (string.IsNullOrEmpty(Condition)) {
                _conditionCalculator = new LogicTrue();
                return;
            }
            LogicOr logicOr = new LogicOr();
            string[] parts = Condition.Split('|');
            foreach (var part in parts) {
                string[] subparts = part.Split('&');
                LogicAnd orargument = new LogicAnd();
                foreach (var s in subparts) {
                    string[] sp = s.Split('/');
                    if (sp.Length == 2) {
                        if (!Table.Owner.Tables.ContainsKey(sp[0])) {
                            throw new ArgumentException(string.Format("{0} Condition: There is no '{1}' table in Model options.", this.Symbol, sp[0]));
                        }
                        if (!Table.Owner.Tables[sp[0]].Table.ContainsKey(sp[1])) {
                            throw new ArgumentException(string.Format("{0} Condition: There is no '{2}' symbol in '{1}' table in Model options.", this.Symbol, sp[0], sp[1]));
                        }

                        ModelOptionCondition c = new ModelOptionCondition(Table.Owner.Tables[sp[0]],
                            Table.Owner.Tables[sp[0]].Table[sp[1]]);
                        orargument.Arguments.Add(c);
                    } else if (s.ToLowerInvariant() == "modelfile.ph") {
                        orargument.Arguments.Add(new ModelOptionConditionPh());
                    }
                }
                logicOr.Arguments.Add(orargument);
            }
            _conditionCalculator = logicOr;
        }

        /// <summary>
        /// Evaluates the condition of this option.
        /// </summary>
        /// <returns></returns>
        public bool ConditionFulfilled() {
            // ParseConditions must run first, because it is what sets _conditionCalculator.
            return _conditionCalculator.GetValue(null);
        }
    }

    /// <summary>
    /// A group of options of which at most one is Selected; Rows keeps sheet order, which decides
    /// the fallback choice in MakeYourChoice.
    /// </summary>
    class ModelOptionTable {
        private string _translatedName = "";
        
        /// <summary>
        /// The buttons to your choice, in the order of appearance
        /// </summary>
        public List<ModelOptionParameter> Rows { get; private set; }

        /// <summary>
        /// Dictionary of the above, with the symbol column as a key
        /// </summary>
        public Dictionary<string, ModelOptionParameter> Table { get; private set; }

        /// <summary>
        /// The name without spaces, in upper case
        /// </summary>
        public string TranslatedName {
            get {
                return _translatedName;
            }
        }
        private string _name = "";
        /// <summary>
        /// Name of the table
        /// </summary>
        public string Name {
            get {
                return _name;
            }
            set {
                // TranslatedName drops spaces and upper-cases the name, e.g. "Gas phase" gives
                // "GASPHASE". A translation that still starts with '@' is treated as missing, and
                // the raw name is shown instead.
                _name = value;
                _translatedName = _name.Replace(" ", "").ToUpperInvariant();
                string tr = LanguageSupport.Instance().Translate("@TR_MODELOPTION_TITLE_" + _translatedName);
                if (tr.StartsWith("@")) {
                    NameLabel.Text = _name;
                } else {
                    NameLabel.Text = tr;
                }
            }
        }

        public ToolStripStatusLabel StatusLabel { get; set; }
        public ModelOptionTableCollection Owner { get; set; }

        public ModelOptionParameter Selected { get; set; }
        public Label NameLabel { get; set; }
        public ModelOptionTable() {
            NameLabel = new Label();
            Rows = new List<ModelOptionParameter>();
            Table = new Dictionary<string, ModelOptionParameter>();
        }

        /// <summary>
        /// Calculates whether a selection change has to be done, and performs it if possible, returning true.
        /// Returns false if nothing was done.
        /// </summary>
        /// <returns></returns>
        public bool MakeYourChoice() {
            // A selection that still meets its condition is kept; only the other rows' enabled
            // state and color are refreshed, and no command is issued.
            if (Selected != null && Selected.ConditionFulfilled()) {
                // The selected one is still valid, so the condition of all lower in hierarchy do not apply
                foreach (var row in Rows) {
                    row.Enabled = row.ConditionFulfilled();
                    // Color will be set by the selected one
                    if (row != Selected) {
                        row.Label.ForeColor = row.Enabled ? SumoSettings.ModelOptionColors.Col_Normal : SumoSettings.ModelOptionColors.Col_Inactive;
                    }
                }
                return false;
            } else {
                // Otherwise the first enabled row marked default wins, else the first enabled row.
                // E.g. A enabled, B disabled and default, C enabled and default picks C. If no row
                // is enabled, defaultrow stays null.
                ModelOptionParameter defaultrow = null;
                bool hasDefault = false;
                foreach (var row in Rows) {
                    if (row.ConditionFulfilled()) {
                        row.Enabled = true;
                        row.Label.ForeColor = SumoSettings.ModelOptionColors.Col_Normal;
                        if (!hasDefault && (defaultrow == null || row.Rule_Default)) {
                            defaultrow = row;
                            if (row.Rule_Default) {
                                hasDefault = true;
                            }
                        }
                    } else {
                        row.Label.ForeColor = SumoSettings.ModelOptionColors.Col_Inactive;
                        row.Enabled = false;
                    }
                }
                // Returning true makes SelectionChanged run another pass, since other tables'
                // conditions may depend on this selection.
                if (Selected != defaultrow) {
                    UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                    UndoManager.Instance.Execute(new Sumo.Logic.SystemCodes.Commands.ChangeModelOptionCommand(Owner.Project, this, defaultrow));
                    UndoManager.Instance.FinishGroupCommandExecution();
                    return true;
                }
                return false;
            }
        }
    }

    class ModelOptionTableCollection {
        /// <summary>
        /// While a pass is running, further SelectionChanged calls return at once.
        /// </summary>
        private bool _collectionMessingWithTables = false;
        private BasicProject _project;
        public Dictionary<string, ModelOptionTable> Tables { get; private set; }
        public List<ModelOptionTable> List { get; private set; }
        
        public BasicProject Project {
            get {
                return _project;
            }
        }

        public void Ev_SpecialValue(string specialvalue) {
            SpecialValue.Invoke(this, new StringEventArgs(specialvalue));
        }
        public Event<StringEventArgs> SpecialValue = new Event<StringEventArgs>(true);

        public ModelOptionTableCollection() {
            Tables = new Dictionary<string, ModelOptionTable>();
            List = new List<ModelOptionTable>();
        }

        public void SelectionChanged() {
            if (_collectionMessingWithTables) {
                return;
            }
            _collectionMessingWithTables = true;
            bool recurse = true;
            int recursioncount = 0;
            // Passes repeat until one makes no change. E.g. if B's choice depends on A, a change
            // to A in the first pass changes B in the second, and a third pass finds everything
            // stable. The loop stops after about 50 passes and reports an error.
            while (recurse) {
                recurse = false;
                foreach (var modelOptionTable in List) {
                    recurse |= modelOptionTable.MakeYourChoice();
                }
                recursioncount++;
                if (recursioncount > 50) {
                    SumoLogger.LogError(LogCategory.GUI_OPERATION, "Inconvergent model options");
                    SumoMessageBox.Show("Sumo was unable to apply your choice correctly due to an error in the systemcode.xlsx file. See log for details.", "Systemcode error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                }
            }
            _collectionMessingWithTables = false;
        }

        public void Init(BasicProject project) {
            _project = project;
            // The first pass runs inside one undo group, followed by DropUndoCommand.
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            this.SelectionChanged();
            UndoManager.Instance.FinishGroupCommandExecution();
            UndoManager.Instance.DropUndoCommand(null);
            
        }

        /// <summary>
        /// Rows are grouped into tables by "$name" in order of first appearance. A repeated symbol
        /// in the same table replaces the dictionary entry, but both rows stay in Rows.
        /// </summary>
        public void LoadSheet(IList<ProcessCodeReader.SumoCode> lst) {
            foreach (var c in lst) {
                ModelOptionParameter entry = new ModelOptionParameter();
                entry.Symbol = c.GetProperty("Symbol");
                entry.Value = c.GetProperty("Value");
                entry.Name = c.GetProperty("Name");
                //Condition parsing is not here!
                entry.Rule = DConv.ToSafeString(c.GetProperty("Rule"), "");
                entry.Condition = DConv.ToSafeString(c.GetProperty("Condition"), "");

                string name = c.GetProperty("$name");
                if (!Tables.ContainsKey(name)) {
                    ModelOptionTable table = new ModelOptionTable();
                    table.Name = name;
                    table.Owner = this;
                    Tables[name] = table;
                    List.Add(table);


                    string stuff = c.GetProperty("$info");
                    // Only the first row of each table is checked for "ShowIndicator" in "$info".
                    if (!string.IsNullOrEmpty(stuff) && stuff.Contains("ShowIndicator")) {
                        table.StatusLabel = new ToolStripStatusLabel();
                    }
                }
                
                entry.Table = Tables[name];
                Tables[name].Rows.Add(entry);
                Tables[name].Table[entry.Symbol] = entry;
            }

            // Rules and conditions are parsed only after all rows are read, so a condition can
            // name a table that appears later in the sheet.
            foreach (var modelOptionTable in List) {
                foreach (var modelOptionParameter in modelOptionTable.Rows) {
                    modelOptionParameter.ParseRules();
                    modelOptionParameter.ParseConditions();
                }
            }
        }

    }
}
