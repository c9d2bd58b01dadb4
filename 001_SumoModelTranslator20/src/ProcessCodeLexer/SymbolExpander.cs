/*
 * Expands one code line whose Symbol refers to a set of model rows, producing one cloned line per
 * matching row. Expand first looks for model syntax naming a model, sheet and column, then for a
 * shorthand resolved against the default model. In both cases the stored Rule selects rows from a
 * sheet, and ProcessExpansion rewrites the symbol. Each clone records its origin, inherits limit
 * and solver properties, gets a role through the state-variable calculator and carries a merged
 * Rule. Failures reach the caller as GUIFriendlyException with sheet and symbol details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ProcessCodeLexer.Constants;
using ProcessCodeReader;
using Utl;
using static ProcessCodeLexer.Constants.Expansion;

namespace ProcessCodeLexer
{
    public class SymbolExpander
    {
        readonly SumoCode expandable;
        readonly ExpansionSource modelController;
        readonly IProcessStateVariable svCalculator;
        readonly Rule rule;

        public SymbolExpander(SumoCode expandable, ExpansionSource modelController, IProcessStateVariable svCalc, Rule rule)
        {
            this.expandable = expandable;
            this.modelController = modelController;
            // With no calculator given, a DefaultSVCalculator is used, so svCalculator is never
            // null later.
            this.svCalculator = svCalc ?? new DefaultSVCalculator();
            // Expansion and UnionWith are called on the result of rule.Clone(), not on the
            // caller's instance.
            this.rule = rule.Clone();
        }

        public ExpansionStatus Expand(out IList<SumoCode> expansion)
        {
            // Stays the empty list when nothing needs expanding. A Successful result can also
            // carry zero lines when the rule selects no rows.
            expansion = Utl.Empty<SumoCode>.Elements;
            string symbol = expandable.GetProperty("Symbol");
            // Only the first model-syntax match is used, and a null Value means there was no
            // match. Model syntax takes precedence over shorthand.
            var modelSyntax = modelController.GetModelSyntaxSubstrings(symbol).FirstOrDefault();
            if (modelSyntax.Value != null)
            {
                expansion = ExpandOneByModelSyntax(modelSyntax);
                return ExpansionStatus.Successful;
            }
            // A null shorthand means the line needs no expansion and is left as it is.
            string shorthand = Expandable.ExtractShorthand(symbol);
            if (shorthand != null)
            {
                expansion = ExpandOneByShorthand(shorthand);
                return ExpansionStatus.Successful;
            }
            return ExpansionStatus.NotNeeded;
        }

        IList<SumoCode> ExpandOneByModelSyntax(Expandable.ModelSyntax modelSyntaxExpandable)
        {
            string sheetValue = modelSyntaxExpandable.Value;
            string modelId = modelSyntaxExpandable.ModelId;
            string sheetName = Expandable.ShorthandToSheetName(modelSyntaxExpandable.SheetName); 
            string colName = modelSyntaxExpandable.ColumnName;
            try
            {
                // Rows come from the model named by modelId, read from the sheet named by the
                // converted shorthand. The column given in the syntax holds each row's replacement
                // symbol.
                var source = modelController.Get(modelId);
                var expansion = rule.Expand(source, sheetName);
                // An empty selection is returned untouched, and ProcessExpansion is skipped.
                return expansion.Count == 0 ? expansion : ProcessExpansion(sheetValue, expansion, colName, source.Name);
            }
            catch (GUIFriendlyException addData) 
            {
                // Known errors keep their type and stack and gain the sheet and original symbol.
                // Other exceptions are wrapped with the same details plus the row and the inner
                // message.
                addData.Data[ExDataKey.Sheet] = sheetName;
                addData.Data[ExDataKey.Symbol] = expandable.GetProperty("Symbol"); 
                throw;
            }
            catch (Exception ex)
            {
                throw new GUIFriendlyException(Messages.LexerExpansionError, "@ERROR_SMT_LEXEREXPANSIONERROR", ExceptionSource.Sumo, ex)
                {
                    Data =
                    {
                        [ExDataKey.Sheet] = sheetName,
                        [ExDataKey.Symbol] = expandable.GetProperty("Symbol"),
                        [ExDataKey.Row] = expandable.GetProperty("$row"),
                        [ExDataKey.ExceptionMessage] = ex.Message
                    }
                };
            }
        }

        IList<SumoCode> ExpandOneByShorthand(string subExpandable)
        {
            // Any shorthand containing "SV" reads the SV sheet and is then narrowed by
            // GetSVSubset. Other shorthands map directly to their own sheet.
            bool isStateVariable = subExpandable.Contains(SV);
            string sheetName = Expandable.ShorthandToSheetName(isStateVariable ? SV : subExpandable);  
            try
            {
                // Shorthand always reads the default model, and each row's replacement symbol
                // comes from its "Symbol" column.
                var source = modelController.Get();
                var expansion = rule.Expand(source, sheetName);
                if (expansion.Count == 0) return expansion;
                if (isStateVariable)
                    expansion = Expandable.GetSVSubset(expansion, subExpandable);
                return ProcessExpansion(subExpandable, expansion, "Symbol", source.Name);
            }
            catch (GUIFriendlyException addData) 
            {
                addData.Data[ExDataKey.Sheet] = sheetName;
                addData.Data[ExDataKey.Symbol] = expandable.GetProperty("Symbol"); 
                throw;
            }
            catch (Exception ex)
            {
                throw new GUIFriendlyException(Messages.LexerExpansionError, "@ERROR_SMT_LEXEREXPANSIONERROR", ExceptionSource.Sumo, ex)
                {
                    Data =
                    {
                        [ExDataKey.Sheet] = sheetName,
                        [ExDataKey.Symbol] = expandable.GetProperty("Symbol"),
                        [ExDataKey.Row] = expandable.GetProperty("$row"),
                        [ExDataKey.ExceptionMessage] = ex.Message
                    }
                };
            }
        }

        IList<SumoCode> ProcessExpansion(string subExpandable, IList<SumoCode> expansionCodeLines, string colName, string modelName)
        {
            /* The aim of this function is to generate code that expands the original code code line in the model
             * The subExpandable is the part of the symbol that is expanded but the pattern in the symbol before and after subExpandable is retained
             * colName is the name of the column which holds the code symbol
             * */
            string symbol = expandable.GetProperty("Symbol");
            string arrayPart = "";
            // If the expanded part carries an index such as "[i]", that text is removed from the
            // column name. ProcessComplexExpression later appends it to each replacement symbol.
            Match match = RegexArrayIndexPart.Match(subExpandable);
            if (match.Success)
            {
                arrayPart = match.Value;
                colName = colName.Replace(arrayPart,"");
            }
            List<SumoCode> result = new List<SumoCode>();
            foreach (var expansionCodeLine in expansionCodeLines)
            {
                // Rows with an empty value in the column produce no line, so the result can be
                // shorter than the selection.
                if (!string.IsNullOrEmpty(expansionCodeLine.GetProperty(colName)))
                {
                    var newExpandable = expandable.Clone();
                    // Records the origin: the model name, the symbol before expansion and, when
                    // the row has one, its table name.
                    newExpandable.SetProperty(LateBoundModelName, modelName);
                    newExpandable.SetProperty(OriginalSymbol, symbol);
                    if (!string.IsNullOrEmpty(expansionCodeLine.GetProperty("$name")))
                        newExpandable.SetProperty(ExpansionTableName, expansionCodeLine.GetProperty("$name"));
                    string enclosedSymbol = expansionCodeLine.GetProperty(colName);
                    string sumoSymbol = expansionCodeLine.GetProperty(SumoSymbol); // The origin of the expandable model property
                    // If preprocessing turns the substituted symbol into "R1__Pv[]", the stored
                    // SumoSymbol is "Pv". With no "__" the whole text is used, and segments after
                    // the second are dropped.
                    if (!string.IsNullOrEmpty(sumoSymbol))
                    {
                        var temp = symbol.Replace(subExpandable, sumoSymbol); // There might not be namespaces in temp
                        temp = SimplePreprocessor.Default.Replace(temp);
                        string[] splits = temp.Split(new[] { CppNamespaceSeparator },
                            StringSplitOptions.RemoveEmptyEntries);
                        newExpandable.SetProperty(SumoSymbol,
                            (splits.Length > 1 ? splits[1] : splits[0]).TrimEnd(ArrayNotationChars));
                    }
                    if (!string.IsNullOrEmpty(enclosedSymbol))
                    {
                        // The namespace in front of the expanded part, e.g. "R1..", is carried
                        // onto the replacement symbol.
                        Match match4namespace = RegexNamespace.Match(subExpandable);
                        enclosedSymbol = ProcessComplexExpression(enclosedSymbol, arrayPart,
                            match4namespace.Success ? match4namespace.Value : "");
                    }
                    // Only the expanded part changes, and every occurrence of it is replaced. Text
                    // before and after it is kept.
                    string newSymbol = symbol.Replace(subExpandable, enclosedSymbol);
                    newExpandable.SetProperty("Symbol", newSymbol);
                    InitExpandable(newExpandable, expansionCodeLine);
                    string baseExpSymbol = newExpandable.GetProperty(Constants.Expansion.ExpansionSymbol);
                    // Built from the clone's current expansion symbol (or empty) and the row's own
                    // Symbol.
                    string neweExpSymbol = ExpansionSymbol.Append(baseExpSymbol ?? "", expansionCodeLine.GetProperty("Symbol"));
                    // The row's Rule text is merged into this expander's rule, and the result is
                    // stored on the clone as a string.
                    Rule newRule = rule.UnionWith(expansionCodeLine.GetProperty("Rule"));
                    newExpandable.SetProperty(Constants.Expansion.ExpansionSymbol, neweExpSymbol);
                    newExpandable.SetProperty("Rule", newRule.ToString());
                    result.Add(newExpandable);
                }
            }

            return result;
        }

        /*
         * expressions might look like R1..E1.Pv[i]+R2..E2.Pv[i]
         * where Pv can have its attributes bound to the array bounds of Pv[i], [i] included in the replaced string.
         */
        string ProcessComplexExpression(string source, string arrayPart, string namespacePrefix)
        {
            // With no index and no namespace, the replacement is returned unchanged.
            if (string.IsNullOrEmpty(arrayPart) && string.IsNullOrEmpty(namespacePrefix))
                return source;
            string processed = "";
            int index = 0;
            // With this single entry the loop runs once with pos 0. The result is namespacePrefix
            // + source + arrayPart, so "Pv" with "R1.." and "[i]" becomes "R1..Pv[i]".
            var enclosedComponent = new List<string> { source }; // Need to have the source itself in the list
            foreach (string compSymbol in enclosedComponent)
            {
                int pos = source.IndexOf(compSymbol, index);
                string convSym = namespacePrefix + compSymbol + arrayPart;
                processed += source.Substring(index, pos - index) + convSym;
                index = pos + compSymbol.Length;
            }
            return processed;
        }

        /// <summary>
        /// SetVariableType reads Handling and Symbol, and SetMissingProperties may first copy
        /// Handling from the row onto the clone.
        /// </summary>
        void InitExpandable(SumoCode expandable, SumoCode expansion)
        {
            SetMissingProperties(expandable, expansion); // Must be done before setting the variable type
            SetVariableType(expandable);
        }

        void SetVariableType(SumoCode expandable)
        {
            // A role already present, e.g. one inherited from the cloned source line, is kept.
            if (expandable.GetProperty(VariableRole) != null) return;
            // A "_dt" symbol becomes a derivative before its Handling is considered. Integrated or
            // Accumulated lines then register as states. Anything else becomes "alg" if Algebraic
            // and "sys" otherwise.
            if (svCalculator.AddDerivative(expandable)) return;
            if (svCalculator.AddExpandable(expandable)) return;
            if (expandable.GetProperty("Handling") == Constants.Rule.HandlingAlgebraic) 
                expandable.SetProperty(VariableRole, SumoVariableRoles.Algebraic);
            else
                expandable.SetProperty(VariableRole, SumoVariableRoles.SystemState);
        }

        static void SetMissingProperties(SumoCode expandable, SumoCode expansion)
        {
            string type = expansion.GetProperty("$type");
            // Newton-Raphson and SolverConfiguration rows always pass their type and all missing
            // properties to the clone.
            bool isNROrTO = type == "Newton-Raphson" || type == "SolverConfiguration";
            if (isNROrTO)
            {
                expandable.SetProperty("$type", type);
                
                // For NR and TO, the target could have been resolved into an expression
                Match match = RegexNamespace.Match(expandable.GetProperty("Symbol"));
                if (match.Success)
                {
                    string target = expansion.GetProperty("Target");
                    if (!string.IsNullOrEmpty(target))
                        expansion.SetProperty("Target", match.Value + target);
                }
            }

            // Other rows pass their properties only when they define a High or Low limit.
            bool hasMax = expansion.PropertyNames.Contains("High limit");
            bool hasMin = expansion.PropertyNames.Contains("Low limit");
            
            if (isNROrTO || hasMax || hasMin)
            {
                bool isArray = expandable.GetProperty("$[]") == "1"; // The expandable is created in an array context (model context)
                // Only properties the clone lacks and that are not tags are copied, so values
                // already on the line win. In an array context Target gets "[]" appended, e.g.
                // "R1..Y[]".
                foreach (string name in expansion.PropertyNames.Except(expandable.PropertyNames).ToList().Where(p => !p.IsTag()))
                    expandable.SetProperty(name, isArray && name == "Target" ?
                        expansion.GetProperty(name) + ArrayNotation :
                        expansion.GetProperty(name));
            }
        }
    }
}
