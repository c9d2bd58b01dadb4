/*
 * Turns process-code definitions into per-unit code lists and parameter collections by calling one
 * shared process-code translator. Every call into the translator goes through _translatorLock. The
 * unit-level updates first take the unit's own CodeLock or ParameterLock, so those locks are
 * always taken before the translator lock. RefreshExpander creates the translator and must run
 * before any expansion. Process-unit code and parameter updates skip all work when the unit's
 * ExpanderCacheID matches the one stored on the last run. Expanded parameter rows are merged into
 * a fresh ParameterCollection that keeps user-edited old parameters, fills array defaults from
 * indexed properties and adds a key-parameter table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using ProcessCodeTranslator;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Utl;
using ProcessCodeLexer;

namespace Sumo.Translation
{
    /// <summary>
    /// Holds a single translator that RefreshExpander replaces as a whole; every method that calls
    /// into it does so under _translatorLock, while the Translator getter hands it out without the
    /// lock.
    /// </summary>
    internal class UnitExpander
    {
        /// <summary>
        /// Null until RefreshExpander has run, so that call is a precondition for every expansion
        /// method here.
        /// </summary>
        ITranslateProcessCode _translator;
        public ITranslateProcessCode Translator => _translator;
        /// <summary>
        /// Serialises every call into _translator; GetCodesFromSystemcode relies on it so that its
        /// preprocessor change can't overlap another expansion.
        /// </summary>
        readonly Lock _translatorLock = new Lock();

        public void RefreshExpander(BasicProject project)
        {
            // The translator's system-code sources are the project's configured process codes plus
            // the project data path; the HashSet keeps a data path that is already listed from
            // being passed twice.
            var systemCodes = new HashSet<string>(project.Environment.Settings.ProcessCodes);
            systemCodes.Add(project.ProjectDataPath);

            _translator = ProcessCodeTranslator.Translator.CreateWithoutSystemCode(systemCodes, GlobalSumo.Settings.ProcessCode);
        }

        /// <summary>
        /// Parses an array element id into an index: positive values count from the front, 1-based,
        /// while zero and negative values count from the back, 0 being the last element;
        /// int.MaxValue flags an id that can't be read.
        /// </summary>
        static int IndexFromElementID(string elementID)
        {
            var j = elementID.IndexOf('-');
            if (j < 0)
                return SumoConverter.ToInt(elementID, 0);
            // Only the text after the first dash is read, so "x-2" gives -2 and "x-0" gives 0,
            // both counted from the back.
            elementID = elementID.Substring(j + 1);
            var i = SumoConverter.ToInt(elementID, -1);
            // A failed parse after the dash uses the -1 fallback, and a negative number there ends
            // up in the same branch; both give int.MaxValue, which callers report as bad indexing.
            return i < 0 ? int.MaxValue : -i;
        }

        /// <summary>
        /// Expands one symbol expression against the table's global model, using the attributes and
        /// handlings derived from the table and the optional unit; the returned list always holds
        /// at least one line.
        /// </summary>
        public IList<SumoCode> ExpandExpression(string expression, WorkingTable table, ProcUnit pu = null)
        {
            // Only the id's Attributes and Handlings are used; no cache comparison happens here.
            var id = new ExpanderCacheID(table, pu, "true");

            var codeLine = new SumoCode();
            codeLine.SetProperty("Symbol", expression);

            IList<SumoCode> expansion = null;

            var status = ExpansionStatus.NotNeeded;
            // Symbol expansion only returns its own list when the status is Successful. Any other
            // status falls back to the single unexpanded line.
            _translatorLock.Protect(() => status = _translator.ExpandSymbol(codeLine, "MODEL", table.GlobalModel.Name, new Rule("", id.Attributes, id.Handlings), out expansion));
            if (status != ExpansionStatus.Successful)
            {
                expansion = new List<SumoCode>();
                expansion.Add(codeLine);
            }

            return expansion;
        }

        /// <summary>
        /// Expands the properties of a synthetic row carrying name and, as $expSymbol, the given
        /// symbol, with expansion limited to that one symbol.
        /// </summary>
        public IList<SumoCode> ExpandName(string symbol, string name, WorkingTable table, ProcUnit pu = null)
        {
            var id = new ExpanderCacheID(table, pu, "true");

            var codeLine = new SumoCode();
            codeLine.SetProperty("Symbol", "MODEL.Translation.Symbol");
            codeLine.SetProperty("Name", name);
            codeLine.SetProperty("$expSymbol", symbol);

            IList<SumoCode> expansion = null;

            _translatorLock.Protect(() =>
            {

                // When the translator raises GUIFriendlyException, the exception is logged and
                // expansion stays null, so callers must handle a null result; other exception
                // types are not caught here.
                try
                {
                    expansion = _translator.ExpandProperties(
                            codeLine, "MODEL", table.GlobalModel.Name,
                            new Rule("", id.Attributes, id.Handlings), new HashSet<string> { symbol }
                    );
                }
                catch (GUIFriendlyException exc)
                {
                    SumoLogger.LogException(exc);
                    SumoLogger.LogError(LogCategory.EXCEPTION, exc.DataToString());
                }

            });

            return expansion;
        }

        /// <summary>
        /// Rebuilds pu.Code, the list of CodePiece entries (symbol, Sumo symbol, unit) taken from
        /// the expanded "Code" rows of the unit or of the plantwide code file.
        /// </summary>
        public void UpdateUnitCode(WorkingTable table, ProcUnit pu)
        {
            // Units whose valid models include the "!-none-!" marker get no expansion, and their
            // existing Code list is left as it is.
            if (pu.Shared.ValidModels.Contains("!-none-!"))
                return;

            // Only the table's own Plantwide unit is expanded as plantwide; any other unit the
            // table reports as plantwide is skipped.
            if (table.IsPlantwide(pu) && table.Plantwide != pu)
                return;

            try
            {
                // The whole rebuild runs under the unit's CodeLock, so readers that also take that
                // lock don't see a half-filled list; the translator lock is taken inside it.
                pu.CodeLock.Protect(() =>
                {
                    var id = new ExpanderCacheID(table, pu, "true");

                    // The plantwide branch has no cache check, so every call re-expands the "Code"
                    // section of the plantwide code file.
                    if (pu == table.Plantwide)
                    {
                        // Plantwide
                        var lst = _translatorLock.Protect(() => _translator.ExpandPlantwide(table.Project.GetPlantWideCodeFilePathInvariant(), "MODEL", table.GlobalModel.Name, "Code", id.Attributes, id.Handlings));

                        pu.Code.Clear();

                        foreach (var s in lst)
                        {
                            // A row's symbol comes from Symbol, or else from Outputs, and rows
                            // with neither give no CodePiece; SumoSymbol falls back to the same
                            // text, so a row with only Outputs "Q" yields Symbol and SumoSymbol
                            // both "Q".
                            string a = s.GetProperty("Symbol");
                            if (string.IsNullOrEmpty(a))
                                a = s.GetProperty("Outputs");

                            if (!string.IsNullOrEmpty(a))
                            {
                                string b = s.GetProperty("ToSumoSymbol");
                                if (string.IsNullOrEmpty(b))
                                    b = a;

                                var cp = new CodePiece();
                                cp.Symbol = a;
                                cp.SumoSymbol = b;
                                cp.Unit = s.GetProperty("Unit");
                                pu.Code.Add(cp);
                            }
                        }

                    }
                    else
                    { // process unit
                        // When attributes and handlings match the last expansion, the current
                        // pu.Code is kept and only the hit counter grows.
                        if (ExpanderCacheID.SameId(id, pu.CodeExpanderCacheID))
                        {
                            pu.CodeExpanderCacheHit++;
                            return;
                        }
                        // The new id and a zero hit count are stored before the expansion runs.
                        pu.CodeExpanderCacheID = id;
                        pu.CodeExpanderCacheHit = 0;

                        // Unit code is found by the unit's shared component name and the global
                        // model of the unit's parent table; only the "Code" range of the result is
                        // used, with the same row rules as the plantwide branch.
                        var areas = _translatorLock.Protect(() => _translator.ExpandProcessUnitCode(pu.Shared.CompName, "MODEL", pu.Parent.GlobalModel.Name, id.Attributes, id.Handlings));

                        pu.Code.Clear();

                        foreach (var s in areas.GetRange("Code"))
                        {
                            string a = s.GetProperty("Symbol");
                            if (string.IsNullOrEmpty(a))
                                a = s.GetProperty("Outputs");

                            if (!string.IsNullOrEmpty(a))
                            {
                                string b = s.GetProperty("ToSumoSymbol");
                                if (string.IsNullOrEmpty(b))
                                    b = a;

                                var cp = new CodePiece();
                                cp.Symbol = a;
                                cp.SumoSymbol = b;
                                cp.Unit = s.GetProperty("Unit");
                                pu.Code.Add(cp);
                            }
                        }

                    }
                });
            }
            catch (GUIFriendlyException exc)
            {
                // A process-code error leaves the unit with an empty code list and shows a
                // localized message built from the exception's language entry and parameters;
                // DataToString adds the exception's data to the log.
                SumoLogger.LogException(exc);
                SumoLogger.LogError(LogCategory.EXCEPTION, exc.DataToString());
                pu.Code.Clear();
                SumoMessageBox.Show(
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", LanguageSupport.Instance().Translate(exc.LangEntry, exc.GetLangParams())),
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error
                );
            }
            catch (Exception exc)
            {
                // Any other failure also empties the code list, but the message shows only the
                // exception text.
                SumoLogger.LogException(exc);
                pu.Code.Clear();
                SumoMessageBox.Show(
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", exc.Message),
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Rebuilds the plantwide unit's parameters from the "Parameters" section of the plantwide
        /// code file, then re-registers the parameter tables that equation pages export.
        /// </summary>
        public void UpdatePlantwideParameters(WorkingTable table)
        {
            // A global model named "none" leaves the plantwide parameters as they are.
            if (table.GlobalModel.Name == "none")
                return;

            try
            {
                table.Plantwide.ParameterLock.Protect(() =>
                {
                    // The id is built from a new, empty ProcUnit parented to the table rather than
                    // from table.Plantwide; only its attributes and handlings are used, and no
                    // cache comparison takes place.
                    var id = new ExpanderCacheID(table, new ProcUnit() { Parent = table }, "true");

                    var lst = _translatorLock.Protect(() => _translator.ExpandPlantwide(table.Project.GetPlantWideCodeFilePathInvariant(), "MODEL", table.GlobalModel.Name, "Parameters", id.Attributes, id.Handlings));
                    // "Plantwide" labels warnings from the merge, while the catch paths below
                    // label them with the plantwide unit's Name.
                    table.Plantwide.Parameters = UpdateParameterCollection(table.Plantwide.Parameters, lst, "Plantwide");

                    // The lookups and table lists of the SRT and flow-dependent units are emptied
                    // before the equation pages register their exported rows, so those entries are
                    // rebuilt on every call.
                    table.SRTUnit.Parameters.ParameterByKey.Clear();
                    table.SRTUnit.Parameters.ParameterBySymbol.Clear();
                    table.SRTUnit.Parameters.ParameterByCppSymbol.Clear();
                    table.SRTUnit.Parameters.Tables.Clear();

                    table.FlowDepUnit.Parameters.ParameterByKey.Clear();
                    table.FlowDepUnit.Parameters.ParameterBySymbol.Clear();
                    table.FlowDepUnit.Parameters.ParameterByCppSymbol.Clear();
                    table.FlowDepUnit.Parameters.Tables.Clear();

                    {
                        // Each page whose chart has rows and exports parameters adds its parameter
                        // table to the owning collection's Tables.
                        foreach (var page in table.Project.Environment.PlantWide.GetEquationPages())
                        {
                            if (page.Chart.Parameters.Rows.Count == 0)
                                continue;
                            if (!page.Chart.ExportsParameters)
                                continue;
                            page.Chart.Parameters.Owner.Tables.Add(page.Chart.Parameters);
                            // Every enabled row is registered under its key, its symbol and an
                            // ASCII form of its symbol (with "_" passed to the conversion); a
                            // later row with the same entry overwrites an earlier one.
                            foreach (var i in page.Chart.Parameters.Rows)
                            {
                                if (i.Disabled)
                                    continue;

                                i.Collection.ParameterByCppSymbol[HumanToAsciiConversion.Translate(i.Symbol, "_")] = i;
                                i.Collection.ParameterByKey[i.Key] = i;
                                i.Collection.ParameterBySymbol[i.Symbol] = i;
                            }
                        }
                    }

                });
            }
            catch (GUIFriendlyException exc)
            {
                SumoLogger.LogException(exc);
                SumoLogger.LogError(LogCategory.EXCEPTION, exc.DataToString());
                // After a failure the plantwide parameters are merged with an empty list, which
                // disables every old parameter not marked DropOnExpand instead of deleting it.
                table.Plantwide.Parameters = UpdateParameterCollection(table.Plantwide.Parameters, new List<SumoCode>(), table.Plantwide.Name);
                SumoMessageBox.Show(
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", LanguageSupport.Instance().Translate(exc.LangEntry, exc.GetLangParams())),
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error
                );
            }
            catch (Exception exc)
            {
                SumoLogger.LogException(exc);
                table.Plantwide.Parameters = UpdateParameterCollection(table.Plantwide.Parameters, new List<SumoCode>(), table.Plantwide.Name);
                SumoMessageBox.Show(
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", exc.Message),
                    LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Returns the named sheet of system code expanded for the table's global model; no unit is
        /// involved, so the id is built with a null unit.
        /// </summary>
        public IEnumerable<SumoCode> GetCodesFromSystemcode(WorkingTable table, string sheet)
        {
            var id = new ExpanderCacheID(table, null, "true");
            // This runs under the translator lock, and afterwards the preprocessor is reset to
            // the default one.
            var result = _translatorLock.Protect(() =>
            {
                var r = _translator.GetSystemCodeExpanded(sheet, "MODEL", table.GlobalModel.Name, id.Attributes, id.Handlings);
                _translator.SetPreprocessor(new DefaultPreProcessor());
                return r;
            });
            return result;
        }

        /// <summary>
        /// Rebuilds a unit's parameter collection from its expanded process code, or delegates to
        /// the plantwide update for plantwide units.
        /// </summary>
        public void UpdateUnitParameters(WorkingTable table, ProcUnit pu)
        {
            // Plantwide units go to UpdatePlantwideParameters, which has no per-unit cache check.
            if (table.IsPlantwide(pu))
            {
                UpdatePlantwideParameters(table);
                return;
            }

            if (pu.Shared.ValidModels.Contains("!-none-!"))
                return;

            pu.ParameterLock.Protect(() =>
            {
                var id = new ExpanderCacheID(table, pu, "true");

                // When attributes and handlings match the last run, the existing parameters are
                // kept and only the hit counter grows.
                if (ExpanderCacheID.SameId(id, pu.ParameterExpanderCacheID))
                {
                    pu.ParameterExpanderCacheHit++;
                    return;
                }
                pu.ParameterExpanderCacheID = id;
                pu.ParameterExpanderCacheHit = 0;

                // A unit that isn't valid for the current model gets an empty merge, so its
                // previous parameters stay in the collection but are disabled.
                if (!pu.IsValidForModel)
                {
                    pu.Parameters = UpdateParameterCollection(pu.Parameters, new List<SumoCode>(), pu.Name);
                    return;
                }

                GroupedList<SumoCode> result = null;

                _translatorLock.Protect(() =>
                {
                    try
                    {
                        // Parameters are expanded by the unit's visible name and shared component
                        // name; only the "Parameters" range is merged, and SMTError records
                        // whether the last expansion failed.
                        result = _translator.ExpandProcessUnitParameters(pu.VisibleName, pu.Shared.CompName, "MODEL", pu.Parent.GlobalModel.Name, id.Attributes, id.Handlings);
                        pu.Parameters = UpdateParameterCollection(pu.Parameters, result.GetRange("Parameters"), pu.Name);
                        pu.SMTError = false;
                    }
                    catch (GUIFriendlyException exc)
                    {
                        SumoLogger.LogException(exc);
                        SumoLogger.LogError(LogCategory.EXCEPTION, exc.DataToString());
                        pu.SMTError = true;
                        pu.Parameters = UpdateParameterCollection(pu.Parameters, new List<SumoCode>(), pu.Name);
                        // The error box is shown while both the unit's ParameterLock and the
                        // translator lock are held.
                        SumoMessageBox.Show(
                            LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", LanguageSupport.Instance().Translate(exc.LangEntry, exc.GetLangParams())),
                            LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error
                        );
                    }
                    catch (Exception exc)
                    {
                        SumoLogger.LogException(exc);
                        pu.SMTError = true;
                        pu.Parameters = UpdateParameterCollection(pu.Parameters, new List<SumoCode>(), pu.Name);
                        SumoMessageBox.Show(
                            LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", exc.Message),
                            LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error
                        );
                    }
                });
            });
        }

        /// <summary>
        /// Returns one named sheet of the unit's expanded process code; unlike the update methods,
        /// it does no cache check and lets every exception reach the caller.
        /// </summary>
        public IList<SumoCode> GetSheet(WorkingTable table, ProcUnit pu, string sheet)
        {
            var id = new ExpanderCacheID(table, pu, "true");
            return _translatorLock.Protect(() =>
            {
                try
                {
                    return _translator.ExpandProcessUnit(pu.Shared.CompName, "MODEL", pu.Parent.GlobalModel.Name, sheet, id.Attributes, id.Handlings);
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        /// <summary>
        /// Registers the model with the translator and reads its "Parameters" code, both under the
        /// translator lock; the merge into m.Parameters runs after the lock is released, and a
        /// model named "none" is skipped.
        /// </summary>
        public void UpdateModelParameters(Model m)
        {
            IList<SumoCode> lst = null;

            if (m.Name == "none")
                return;

            _translatorLock.Protect(() =>
            {
                _translator.AddModelWithCheck("MODEL", m.Name);
                lst = _translator.GetModelCode(m.Name, "Parameters");
            });

            m.Parameters = UpdateParameterCollection(m.Parameters, lst, m.Name);
        }

        /// <summary>
        /// Builds a signature string of an array parameter's defaults from its indexed header
        /// properties, so UpdateParameterCollection can tell whether the array defaults changed
        /// between expansions.
        /// </summary>
        static string GetArrayDefaultId(SumoCode sc, string blameName, string symbol)
        {
            var elements = new Dictionary<int, string>();
            string top = "";
            int maxIndex = 0;
            int minIndex = 1;

            foreach (var rule in sc.PropertyNames)
            {
                // Property names are lowercased before matching, so the header patterns match
                // regardless of case.
                var lr = rule.ToLowerInvariant();
                var m = Constants.ParameterTables.ArrayHeaderIntervalRegex.Match(lr);
                if (m != null && m.Success)
                {
                    // Groups 2 and 3 hold the interval's start and end ids; if either is bad, the
                    // rule is skipped with a warning, and that also skips the tail and element
                    // checks for that rule.
                    var a = IndexFromElementID(m.Groups[2].Value);
                    var b = IndexFromElementID(m.Groups[3].Value);
                    if (a == int.MaxValue || b == int.MaxValue)
                    {
                        TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{symbol}  {rule} has bad indexing", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                        continue;
                    }

                    // When b >= a the interval fills elements a up to b - 1, so a rule from 2 to 4
                    // sets elements 2 and 3 while maxIndex becomes 4; when a > b the value is
                    // taken as the top entry instead.
                    if (b >= a)
                    {   // a||b normal indexing
                        if (b > maxIndex)
                            maxIndex = b;
                        for (int i = a; i < b; i++)
                            elements[i] = sc.GetProperty(rule);
                    }
                    else // a > b: first index only value
                        top = sc.GetProperty(rule);
                }

                m = Constants.ParameterTables.ArrayHeaderTailIntervalRegex.Match(lr);
                if (m != null && m.Success)
                {
                    var a = IndexFromElementID(m.Groups[2].Value);
                    var b = IndexFromElementID(m.Groups[3].Value);
                    if (a == int.MaxValue || b == int.MaxValue)
                    {
                        TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{symbol}  {rule} has bad indexing", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                        continue;
                    }

                    // A tail interval fills the same half-open range but only lowers minIndex; it
                    // never raises maxIndex.
                    if (a < minIndex)
                        minIndex = a;
                    for (int i = a; i < b; i++)
                        elements[i] = sc.GetProperty(rule);
                }

                m = Constants.ParameterTables.ArrayHeaderElementRegex.Match(lr);
                if (m != null && m.Success)
                {
                    var a = IndexFromElementID(m.Groups[2].Value);
                    // The value is stored before the bad-index check, so a bad id leaves an entry
                    // at int.MaxValue, which the join loops below never reach.
                    elements[a] = sc.GetProperty(rule);
                    if (a == int.MaxValue)
                        TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{symbol} has bad indexing", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                    else
                    {
                        // minIndex starts at 1 and maxIndex at 0, so each join loop below runs
                        // only once some index on its side has been seen.
                        if (a <= 0 && a <= minIndex)
                            minIndex = a;
                        if (a > 0 && a >= maxIndex)
                            maxIndex = a;
                    }
                }
            }

            // The result has the form front|top|back, and indices missing from elements are left
            // out with no placeholder; elements 1 = "5", 2 = "6", 0 = "9" and no top give
            // "5;6||9".
            var a1 = new List<string>();
            var a2 = new List<string>();
            for (int i = 1; i <= maxIndex; i++)
                if (elements.ContainsKey(i))
                    a1.Add(elements[i]);

            for (int i = minIndex; i <= 0; i++)
                if (elements.ContainsKey(i))
                    a2.Add(elements[i]);
            return $"{string.Join(";", a1)}|{top}|{string.Join(";", a2)}";
        }

        /// <summary>
        /// Merges expanded parameter rows into a new collection built for the same owner and name.
        /// Old parameters are matched by key and reused, so user values survive. Array element
        /// values are applied after all rows are read, array sizes are checked against their header
        /// parameters, and key parameters get their own leading table.
        /// </summary>
        public static ParameterCollection UpdateParameterCollection(ParameterCollection original, IList<SumoCode> lst, string blameName)
        {
            // original is consumed: each matched entry is removed from its ParameterByKey, so
            // after the loop it holds only parameters that no row matched.
            var result = new ParameterCollection(original.OwnerUnit, original.Name);

            var NAME = "$name";
            var ADVANCED = "$adv";
            var LINE_NUMBER = "$line";
            var ORIGINAL = "$original";
            var EXPINFO = "$info";

            // Indexed element values are queued here and applied only after every row has become a
            // parameter and all array defaults exist.
            var sparseArrayElements = new List<ArrayElementProxy>();
            var keyParameters = new List<Parameter>();

            foreach (var part in lst)
            {
                var c_name = DConv.ToSafeString(part.GetProperty(NAME), "");
                // Rows sharing a $name go into one table, and each of those rows overwrites the
                // table's MarkedAdvanced, Rule_Matrix and Info, so the table's last row decides
                // them.
                var table = result.GetParameterTable(c_name, true);
                table.MarkedAdvanced = part.GetProperty(ADVANCED) != null;
                var expinfo = DConv.ToSafeString(part.GetProperty(EXPINFO), "");
                table.Rule_Matrix = expinfo.Contains("GUI(Matrix)");
                table.Info = expinfo;

                var symbol = part.GetProperty("Symbol");
                // The key puts the $line property in front of the symbol, so the same symbol on
                // two lines gives two keys, and a row with an empty $line is keyed by its symbol
                // alone.
                var key = DConv.ToSafeString(part.GetProperty(LINE_NUMBER), "") + symbol;

                Parameter op = null;

                bool reset = true;

                // An old parameter with the same key is reused when its default is unchanged or
                // the user has moved it away from its default, which keeps the user's value.
                if (original.ParameterByKey.ContainsKey(key))
                {   // key found
                    op = original.ParameterByKey[key];
                    op.Symbol = symbol;
                    string def = part.GetProperty("Default");
                    string defId = "";
                    // Defaults are compared through an id: a scalar default is normalised by
                    // parsing and reformatting the number, and an array default uses the signature
                    // from GetArrayDefaultId.
                    if (def == null)
                        defId = GetArrayDefaultId(part, blameName, symbol);
                    else
                    {
                        var r = SumoConverter.ToDouble(def);
                        defId = r.ToString();
                    }

                    // Cleared because the array-header pass below adds every dimensioned symbol
                    // again.
                    op.Dimensionating.Clear();
                    // With stored DefaultId "2" and new default "3": if the value is still at its
                    // default, reset stays true and a fresh parameter replaces this one; if the
                    // user changed it, this object is kept and only its default fields move to
                    // "3".
                    if (op.DefaultId == defId || !op.IsDefault(false)) // not changed
                    {
                        if (op.DefaultId != defId) // default got changed
                        {
                            // The array defaults are rebuilt and View is dropped so that both
                            // follow the new default.
                            op.DefaultId = defId;
                            op.DefaultValue = def;
                            op.CreateArrayDefaults();
                            op.View = null;
                        }

                        reset = false;
                    }

                    op.Disabled = false;
                    // Removing the match leaves only unmatched old parameters in original for the
                    // disable pass after the loop.
                    original.ParameterByKey.Remove(op.Key);
                }

                if (reset)
                {
                    // A fresh parameter whose symbol carries element indexing after its first
                    // character is rejected with a warning and produces no parameter.
                    var m = Constants.ParameterTables.ArrayElementRegex.Match(symbol);
                    if (m != null && m.Success && m.Index > 0)
                    {
                        TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{symbol} indexing is no longer supported", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                        continue;
                    }

                    op = new Parameter();
                    op.Symbol = symbol;
                    op.Key = key;

                    // The default comes from Default, or else from Value; a scalar default is
                    // normalised through double parsing and doubles as DefaultId, and without one
                    // the id is the array signature.
                    op.DefaultValue = part.GetProperty("Default");

                    if (op.DefaultValue == null)
                    {
                        op.DefaultValue = part.GetProperty("Value");
                    }

                    if (op.DefaultValue != null)
                    {
                        op.DefaultValue = SumoConverter.ToDouble(op.DefaultValue).ToString();
                        op.DefaultId = op.DefaultValue;
                    }
                    else
                    {
                        op.DefaultId = GetArrayDefaultId(part, blameName, symbol);
                    }

                    // Decimals falls back to -1, and the same number also becomes DefaultDecimals.
                    op.DefaultDecimals = op.Decimals = SumoConverter.ToInt(part.GetProperty("Decimals"), -1);
                    op.Disabled = false;
                    op.Errorous = false;
                    op.DefaultComment = op.Comment = DConv.ToSafeString(part.GetProperty("Principle/comment"), "");
                    op.HighLimit = SumoConverter.ToDouble(part.GetProperty("High limit"));
                    op.LowLimit = SumoConverter.ToDouble(part.GetProperty("Low limit"));
                    op.Name = part.GetProperty("Name");
                    op.Rule = part.GetProperty("Rule");
                    op.SymbolBeforeExpansion = part.GetProperty(ORIGINAL);
                    op.OriginalName = part.GetProperty("$originalName");
                    op.ExpSymbol = part.GetProperty("$expSymbol");
                    op.Unit = part.GetProperty("Unit");

                    // When there is no scalar default, the indexed properties are scanned again
                    // and each element is queued as an ArrayElementProxy instead of going into a
                    // signature; an interval with a > b sets DefaultValue itself.
                    if (op.DefaultValue == null)
                    {
                        foreach (var rule in part.PropertyNames)
                        {
                            var lr = rule.ToLowerInvariant();
                            m = Constants.ParameterTables.ArrayHeaderIntervalRegex.Match(lr);

                            if (m != null && m.Success)
                            {
                                var a = IndexFromElementID(m.Groups[2].Value);
                                var b = IndexFromElementID(m.Groups[3].Value);
                                if (a == int.MaxValue || b == int.MaxValue)
                                {
                                    TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{symbol}  {rule} has bad indexing", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                                    continue;
                                }

                                if (b >= a)
                                {   // a||b normal indexing
                                    for (int i = a; i < b; i++)
                                    {
                                        sparseArrayElements.Add(new ArrayElementProxy() { OriginalSymbol = $"{op.Symbol}  {rule}", Symbol = op.Symbol, Index = i, Value = part.GetProperty(rule) });
                                    }
                                }
                                else // a > b: first index only value
                                    op.DefaultValue = part.GetProperty(rule);
                            }

                            m = Constants.ParameterTables.ArrayHeaderTailIntervalRegex.Match(lr);
                            if (m != null && m.Success)
                            {
                                var a = IndexFromElementID(m.Groups[2].Value);
                                var b = IndexFromElementID(m.Groups[3].Value);
                                if (a == int.MaxValue || b == int.MaxValue)
                                {
                                    TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{symbol}  {rule} has bad indexing", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                                    continue;
                                }

                                for (int i = a; i < b; i++)
                                {
                                    sparseArrayElements.Add(new ArrayElementProxy() { OriginalSymbol = $"{op.Symbol}  {rule}", Symbol = op.Symbol, Index = i, Value = part.GetProperty(rule) });
                                }
                            }

                            m = Constants.ParameterTables.ArrayHeaderElementRegex.Match(lr);
                            if (m != null && m.Success)
                            {
                                var id = m.Groups[2].Value;
                                // Unlike in GetArrayDefaultId, an element with a bad id is dropped
                                // after its warning instead of being stored.
                                var ap = new ArrayElementProxy() { OriginalSymbol = op.Symbol + "  " + rule, Symbol = op.Symbol, Index = IndexFromElementID(id), Value = part.GetProperty(rule) };
                                if (ap.Index == int.MaxValue)
                                    TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{ap.OriginalSymbol} has bad indexing", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                                else
                                    sparseArrayElements.Add(ap);
                            }
                        }
                    }

                    // Only fresh parameters start at their default and have their rules parsed; a
                    // reused parameter keeps its value and the rule state it already had.
                    op.Value = op.DefaultValue;
                    op.ParseRules();
                }

                op.Collection = result;
                op.Table = table;

                // int.MinValue in Rule_KeyParameter marks a parameter that is not a key parameter;
                // all others are gathered for the key table built at the end.
                if (op.Rule_KeyParameter > int.MinValue)
                    keyParameters.Add(op);

                // The first parameter with a given symbol wins, and a later duplicate only raises
                // a warning and is not added.
                if (result.ParameterBySymbol.ContainsKey(op.Symbol))
                    TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{op.Symbol} appears twice in {blameName}'s parameters", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                else
                    result.Add(op, true);
            } // all rows processed

            // Old parameters that matched no row are carried over disabled unless they are flagged
            // DropOnExpand, so parameters that vanished from the code keep their settings.
            foreach (var e in original.ParameterByKey)
                if (!e.Value.DropOnExpand)
                {
                    e.Value.Disabled = true;
                    result.Add(e.Value, false);
                }

            // First array pass: each array gets default elements if it has none and is listed in
            // its header's Dimensionating, the header being the parameter named by the first
            // Rule_Array entry; any exception is logged and the next parameter follows.
            foreach (var para in result.ParameterBySymbol.Values)
            {
                if (para.Rule_Array.Count > 0)
                {
                    try
                    {
                        if (para.ArrayDefaults.Count == 0)
                            para.CreateArrayDefaults();
                        var header = result.ParameterBySymbol[para.Rule_Array[0]];
                        if (!header.Dimensionating.Contains(para.Symbol))
                            header.Dimensionating.Add(para.Symbol);
                    }
                    catch (Exception exc)
                    {
                        SumoLogger.LogException(exc);
                    }
                }
            }

            // Second pass: the queued element values overwrite array defaults; symbols with no
            // parameter in the result only raise a warning.
            foreach (var item in sparseArrayElements)
            {
                if (!result.ParameterBySymbol.ContainsKey(item.Symbol))
                {
                    TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{item.OriginalSymbol} does not refer to an existing array in {blameName}", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                    continue;
                }

                var p = result.ParameterBySymbol[item.Symbol];
                if (item.Index > 0)
                {
                    if (item.Index > p.ArrayDefaults.Count)
                    {
                        TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{item.OriginalSymbol} indexes outside of the referred array in {blameName}", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                        continue;
                    }
                    // ArrayFixedElements ends up as the highest front index that was set.
                    p.ArrayDefaults[item.Index - 1] = item.Value;
                    if (p.ArrayFixedElements < item.Index)
                        p.ArrayFixedElements = item.Index;
                }
                else
                {
                    // With 5 defaults, index 0 writes position 4, index -2 writes position 2,
                    // index -4 writes position 0 and index -5 is rejected; ArrayExpandFromBack
                    // becomes the largest count of back elements set, which is 3 for index -2.
                    if (-item.Index >= p.ArrayDefaults.Count)
                    {
                        TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{item.OriginalSymbol} indexes outside of the referred array in {blameName}", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                        continue;
                    }
                    p.ArrayDefaults[p.ArrayDefaults.Count - 1 + item.Index] = item.Value;
                    if (p.ArrayExpandFromBack < -item.Index + 1)
                        p.ArrayExpandFromBack = -item.Index + 1;
                }
            }

            // Third pass: array values are built, passing whether the value differs from the
            // default, and the fixed front and back elements are checked against the array size
            // and its header.
            foreach (var para in result.ParameterBySymbol.Values)
            {
                if (para.Rule_Array.Count > 0)
                {
                    // expand array...
                    para.CreateArrayValues(para.DefaultValue != para.Value);
                    // With 2 fixed front and 3 back elements, total is 5: with only 4 defaults a
                    // warning is raised; otherwise a header whose LowLimit is NaN or below 5 is
                    // raised to 5, with a warning unless the header is constant.
                    var total = para.ArrayFixedElements + para.ArrayExpandFromBack;
                    var header = result.ParameterBySymbol.ContainsKey(para.Rule_Array[0]) ? result.ParameterBySymbol[para.Rule_Array[0]] : null;
                    if (para.ArrayDefaults.Count < total)
                        TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{para.Symbol} has {total} fixed elements, but it's default size is {para.ArrayDefaults.Count} in {blameName}", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                    else if (header != null)
                    {
                        if (double.IsNaN(header.LowLimit) || header.LowLimit < total)
                        {
                            header.LowLimit = total;
                            if (!header.Rule_Constant)
                                TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, $"{para.Symbol} has {total} fixed element, but {header.Symbol} is not enforces this in {blameName}", "-", Sumo.Logic.Projects.BasicErrorTypes.Warning));
                        }
                    }
                }
            }

            // Key parameters are sorted with KeyParameterComparer and listed in an extra table
            // inserted first, named with the translated "Key parameters"; their own op.Table is
            // not changed.
            if (keyParameters.Count > 0)
            {
                keyParameters.Sort(new KeyParameterComparer());
                var tab = new ParameterTable(result);
                tab.Name = LanguageSupport.Instance().Translate("Key parameters");
                tab.MarkedAdvanced = false;
                result.Tables.Insert(0, tab);
                foreach (var item in keyParameters)
                {
                    tab.Rows.Add(item);
                    tab.Table[item.Symbol] = item;
                }
            }

            return result;
        }
    }
}
