/*
 * Rewrites the expression-bearing properties of process-code items so that function calls, array
 * references and plain symbols carry generated prefixes. The constructor turns the translator
 * settings into name sets for constants, system parameters, system functions, pure functions and
 * per-model functions. The public ExecuteOn clones each item, stamps it with the process unit name
 * and sends each requested property through Decorate. Decorate runs three passes in a fixed order:
 * functions, then array tokens, then the remaining tokens. Each pass copies the text up to a
 * matched token, appends that token's replacement and moves a cursor forward, so tokens are
 * rewritten in the order they appear. The arrayTags map lives in a field only while a public
 * ExecuteOn call runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Utl;

using ProcessCodeLexer;
using ProcessCodeLexer.Constants;
using ProcessCodeReader;
using SumoModelTranslator20;
using Rule = ProcessCodeLexer.Constants.Rule;

namespace ProcessCodeTranslator
{
    /// <summary>
    /// Holds lookup sets built once from the settings and reuses them for every item it decorates.
    /// </summary>
    public sealed class Decorator
    {
		#region Private Fields
       
        /// <summary>
        /// Resolves a namespace prefix on a function name to its source code, first by symbol and
        /// then by name.
        /// </summary>
        readonly ExpansionSource modelController;
        readonly HashSet<string> pureFunctions;
        readonly HashSet<string> functions;
        readonly HashSet<string> constants;
        readonly HashSet<string> sysparams;
        /// <summary>
        /// Maps each model name to the names of the functions that model defines; decorate_model_fn
        /// indexes it by the resolved source code's Name.
        /// </summary>
        readonly Dictionary<string, HashSet<string>> modelFunctions;

        /// <summary>
        /// Set by the public ExecuteOn and reset to null when it finishes. DecorateArrays looks up
        /// keys with a "[]" suffix, while DecorateTokens compares keys with the bare token.
        /// </summary>
        IDictionary<string, bool> arrayTags;
        readonly SMTMediator mediator = null;

		#endregion Private Fields

        /// <summary>
        /// Each set holds symbols or function names, so the later membership tests are exact,
        /// case-sensitive string matches.
        /// </summary>
        public Decorator(TranslatorSettings sysSettings)
        {
			constants = new HashSet<string>(sysSettings.Constants.Select(c => c.GetProperty("Symbol")));
			sysparams = new HashSet<string>(sysSettings.SysParameters.Select(p => p.GetProperty("Symbol")));
			pureFunctions = new HashSet<string>(sysSettings.PureFunctions.Select(pf => pf.CPPName));
			functions = new HashSet<string>();
			modelController = sysSettings.ModelController;
            
            foreach (FunctionDefinition fn in sysSettings.Functions)
            {
                functions.Add(fn.FunctionName);
            }

            modelFunctions = new Dictionary<string, HashSet<string>>();

            foreach (var modelName in sysSettings.ModelFunctions.Keys)
            {
                modelFunctions[modelName] = new HashSet<string>(sysSettings.ModelFunctions[modelName].Select(fnDef => fnDef.FunctionName));
            }

            mediator = sysSettings.Mediator;
        }

        //---------------------------------------------------------------------------

        public IList<T> ExecuteOn<T>(IList<T> source, ProcessUnit context, IDictionary<string, bool> arrayTags, params string[] requestedPropertyNames)
            where T : IProvideSumoProperty<string>, IClone<T>
            {
                        // Stored in a field so that the private passes can read it without passing
                        // it through every call.
                        this.arrayTags = arrayTags;
                        List<T> decoratedCollection = new List<T>();

                        foreach (T c in source)
                        {
                            T decoratedCode = ExecuteOn(c, context, requestedPropertyNames);

                            // Cancellation is checked after each item, and on cancel the items
                            // decorated so far are dropped and an empty list is returned.
                            if (mediator.plant.IsXmlGenerationCanceled)
                            {
								return new List<T>();
                            }

							decoratedCollection.Add(decoratedCode);
                        }
						this.arrayTags = null;
						return decoratedCollection;
            }


        //-----------------------------------------------------------------------

        private T ExecuteOn<T>(T source, ProcessUnit context, params string[] requestedPropertyNames)
            where T : IProvideSumoProperty<string>, IClone<T>
        {
            // An empty property list would leave nothing to decorate, so it is reported as an
            // error instead of returning an unchanged clone.
            if (!requestedPropertyNames.Any())
            {
                throw new GUIFriendlyException(Messages.PropertyError, "@ERROR_SMT_ZEROEXPANDED", ExceptionSource.Sumo);
            }

            // Every property write below goes to the value returned by Clone, with "$pu" set to
            // the process unit name.
            T decorated = source.Clone();
            decorated.SetProperty("$pu", context.Name);

            string sheetName = decorated.GetProperty("$sheet");
            var roleProp = decorated.GetProperty("$role");

            // Takes the first array rule out of the Rule property, decorates it as a parameter
            // with no model name and no indexes, then appends it back to the rule. If the Rule
            // property is empty or has no array rule, Rule is left untouched.
            void check_array()
            {
                string rule_text = decorated.GetProperty("Rule");
                if (!string.IsNullOrEmpty(rule_text))
                {
                    var rule = new ProcessCodeLexer.Rule(rule_text, null, null);
                    string array_rule = rule.PopFirstArrayRule();
                    if (!string.IsNullOrEmpty(array_rule))
                    {
                        array_rule = Decorate(array_rule, context, "", "", true).Item1;
                        rule.ExtendWith(array_rule);
                        decorated.SetProperty("Rule", rule.ToString());
                    }
                }
            }

            // Collects the names of non-tag properties that start with any requested name, so
            // "Expression" also picks up any longer name beginning with it. "Expression" is
            // skipped for "C++ Code" items. A property whose name starts with two requested names
            // is listed twice.
            List<string> get_decorable()
            {
                var decorable_names = new List<string>();
                var undecorated_nonTags = decorated.PropertyNames.Where(pn => !pn.IsTag()).ToList();
                string objType = decorated.GetProperty("$type");
                foreach (string rpn in requestedPropertyNames)
                {
                    if (objType == "C++ Code" && rpn == "Expression")
                    {
                        continue;
                    }
                    decorable_names.AddRange(undecorated_nonTags.Where(upn => upn.StartsWith(rpn)));
                }
                return decorable_names;
            }

            // A missing "$model" becomes an empty string, so the later passes get a non-null model
            // name.
            string leftHandSideModelName = decorated.GetProperty("$model") ?? "";
            string arrayIndexes = decorated.GetProperty("$indexes");

            check_array();
            var decorable_names = get_decorable();
            foreach (string propertyName in decorable_names)
            {
                // A cancel here returns the clone partly decorated: properties that come later in
                // the list keep their raw values.
                if (mediator.plant.IsXmlGenerationCanceled)
                {
                    return decorated;
                }

                string propertyValue = decorated.GetProperty(propertyName);

                // Returns true when a property value breaks the parameter rules. For "High limit"
                // or "Low limit", a first token that is neither a constant, a system parameter nor
                // a symbol of this sheet is an error, whatever the role. For items whose role is
                // "par", a Symbol that names a constant is an error.
                bool parError()
                {
                    if (propertyName == "High limit" || propertyName == "Low limit")
                    {
                        string ut = tokenize();
                        if (!string.IsNullOrEmpty(ut) && !IsConstant(ut) && !IsSystemParameter(ut) && !context.IsSheetSymbol(sheetName, ut))
                        {
                            return true;
                        }
                    }
					if (roleProp != "par")
					{
						return false;
					}

					string x = tokenize();
					if (propertyName == "Symbol" && IsConstant(x))
					{
						return true;
					}

					return false;

                    // local ----
                    string tokenize()
                    {
                        if (Rule.RegexSciNum.IsMatch(propertyValue))
                        {
                            return null;
                        }
                        if (Rule.RegexExpressionFunctions.IsMatch(propertyValue))
                        {
                            return null;
                        }
                        if (Rule.RegexStringLiteral.IsMatch(propertyValue))
                        {
                            return null;
                        }
                        else
                        {
                            Match tmatch = Rule.RegexExpressionTokens.Match(propertyValue);
                            if (!tmatch.Success)
                            {
                                return null;
                            }
                            return tmatch.Value;
                        }
                    }
                }

                // Empty values are skipped before parError runs, so they never raise the parameter
                // error.
                if (string.IsNullOrEmpty(propertyValue))
                {
                    continue;
                }

                if (parError())
                {
                    throw new GUIFriendlyException("Parameter property error (conflict with constant name or not recognized).", "@ERROR_SMT_SYSCONSTANT", ExceptionSource.ProcessCode)
                    {
                        Data =
                        {
                            [ExDataKey.ProcessUnit] = context.Name,
                            [ExDataKey.Sheet] = sheetName,
                            [ExDataKey.Row] = decorated.GetProperty("$row"),
                            [ExDataKey.Column] = propertyName,
                            [ExDataKey.PropertyValue] = propertyValue,
                        }
                    };
                }

                // Dimension items are treated as parameters only for their Symbol property.
                bool isPar = roleProp == "par" || (roleProp == "dim" && propertyName == "Symbol");

                try
                {
                    // String literals are swapped out before decoration and restored afterwards,
                    // so the token passes and the space and semicolon rewrites below do not touch
                    // literal text.
                    TokenReplacer replacer = new TokenReplacer();
                    string subject = replacer.Replace(propertyValue, Rule.RegexStringLiteral);
                    var decorateResult = Decorate(subject, context, leftHandSideModelName, arrayIndexes, isPar);
                    string value = decorateResult.Item1;
                    // After decoration, matches of the post-process pattern become "_", semicolons
                    // become commas and all spaces are removed.
                    value = Constants.Decoration.RegexPostProcess.Replace(value, "_");
                    value = value.Replace(';', ',');
                    value = value.Replace(" ", "");
                    value = replacer.Restore(value);
                    decorated.SetProperty(propertyName, value);
                    // Only Symbol, Inputs and Outputs record the namespace and pipe that Decorate
                    // produced. Every other property just keeps its rewritten value.
                    if (propertyName != "Symbol" && propertyName != "Inputs" && propertyName != "Outputs")
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(decorateResult.Item3))
                    {
                        decorated.SetProperty("$pipe", decorateResult.Item3);
                    }
                    if (!string.IsNullOrEmpty(decorateResult.Item2))
                    {
                        decorated.SetProperty("$ns", decorateResult.Item2);
                    }
                }
                catch (GUIFriendlyException ex)
                {
                    ex.Data[ExDataKey.Row] = decorated.GetProperty("$row");
                    ex.Data[ExDataKey.PropertyName] = propertyName;
                    ex.Data[ExDataKey.PropertyValue] = propertyValue;
                    ex.Data[ExDataKey.ProcessUnit] = context.Name;
                    ex.Data[ExDataKey.Sheet] = sheetName;
                    throw;
                }
                catch (Exception ex)
                {
                    throw new GUIFriendlyException(Messages.NamespaceError, "@ERROR_SMT_NAMESPACEERROR", ExceptionSource.Sumo, ex)
                    {
                        Data = {
                                            [ExDataKey.Row] = decorated.GetProperty("$row"),
                                            [ExDataKey.ProcessUnit] = context.Name,
                                            [ExDataKey.Sheet] = sheetName,
                                            [ExDataKey.PropertyName] = propertyName,
                                            [ExDataKey.PropertyValue] = propertyValue,
                                            [ExDataKey.ExceptionMessage] = ex.Message
                                        }
                    };
                }

            }

            return decorated;
        }

        /// <summary>
        /// Returns the decorated text with a namespace and a pipe. When the array pass produced a
        /// namespace or pipe, it takes precedence over the one from the token pass.
        /// </summary>
        private (string, string, string) Decorate(string source, ProcessUnit context, string modelName, string arrayIndexes, bool isPar)
        {
            // Strips the namespace prefix from each function call found in source and rewrites the
            // captured source in place, so the later passes see only bare names. The returned list
            // keeps duplicates and follows the match order.
            List<string> to_naked_function()
            {
                var ret = new List<string>();
                foreach (string fnNamespaced in Rule.RegexExpressionFunctions.Matches(source).OfType<Match>().Select(m => m.Value))
                {
                    string naked = Expansion.RegexNamespace.Replace(fnNamespaced, "");
                    ret.Add(naked);
                    if (fnNamespaced != naked)
                    {
                        source = source.Replace(fnNamespaced, naked);
                    }
                }
                return ret;
            }
            var naked_functions = to_naked_function();
            string decorated = DecorateFunctions(source, naked_functions, context);

			string ns = null;
			string pipe = null;

			var arrayDecoratee = DecorateArrays(decorated, naked_functions, context, modelName, isPar);
            decorated = arrayDecoratee.Item1;
            var tokenDecoratee = DecorateTokens(decorated, naked_functions, context, modelName, arrayIndexes, isPar);
            decorated = tokenDecoratee.Item1;
            ns = string.IsNullOrEmpty(arrayDecoratee.Item2) ? tokenDecoratee.Item2 : arrayDecoratee.Item2;
			pipe = string.IsNullOrEmpty(arrayDecoratee.Item3) ? tokenDecoratee.Item3 : arrayDecoratee.Item3;
			return (decorated, ns, pipe);
        }

        /// <summary>
        /// Walks the function list in order, finding each next occurrence after the cursor that is
        /// directly followed by "(". Pure functions keep their text. System functions become
        /// "Sumo__" plus the name. Model functions get the root and model name, and any other
        /// function is decorated by the process unit.
        /// </summary>
        private string DecorateFunctions(string source, IList<string> functions, ProcessUnit context)
        {
            string decorated = "";
            int lastIndex = 0;
            string rootName = (context.GetRoot() ?? context).Name.Replace(" ", "_");

            bool is_system_fn(string s)
            {
                return this.functions.Contains(s);
            }
            bool is_pure_fn(string s)
            {
                return this.pureFunctions.Contains(s);
            }
            // With a namespace prefix, the model comes from resolving that prefix and is used only
            // if the model defines fnName. Without one, the first model in dictionary order that
            // defines fnName is used. For root "Plant A", model "M1" and function "f", the result
            // is "Sumo__Plant_A__M1__f". An empty string means no model matched.
            string decorate_model_fn(string fnName)
            {
                Match nsm = Expansion.RegexNamespace.Match(fnName);
                string model_name = "";
                if (nsm.Success)
                {
                    string symbol = nsm.Value.TrimEnd('.');
                    SourceCode sc = modelController.Get(symbol);
                    if (sc == null)
                    {
                        sc = modelController.GetByName(symbol);
                    }
                    if (sc != null && modelFunctions[sc.Name].Contains(fnName))
                    {
                        model_name = sc.Name;
                    }
                }
                else
                {
                    foreach (string mn in modelFunctions.Keys)
                    {
                        if (modelFunctions[mn].Contains(fnName))
                        {
                            model_name = mn;
                            break;
                        }
                    }
                }
                if (string.IsNullOrEmpty(model_name))
                {
                    return model_name;
                }
                return SumoStringBuilderCache.Acquire(16).Append("Sumo__").Append(rootName).Append("__").Append(model_name).Append("__").Append(fnName).GetStringAndRelease();
            }
            foreach (string fn in functions)
            {
                if (is_pure_fn(fn))
                {
                    continue; // keep intact
                }
                int indexOfSubject = source.IndexOf(fn, lastIndex);
                // Skips matches of the name that are not immediately followed by "(", such as a
                // variable whose name contains the function name.
                while (source[indexOfSubject + fn.Length] != '(' && indexOfSubject != -1 && indexOfSubject < source.Length)
                {
                    indexOfSubject = source.IndexOf(fn, indexOfSubject + fn.Length);
                }
                string replacementText = "";
                if (is_system_fn(fn))
                {
                    replacementText = "Sumo__" + fn;
                }
                else
                {
                    replacementText = decorate_model_fn(fn);
                    if (string.IsNullOrEmpty(replacementText))
                    {
                        (replacementText, _, _) = context.Decorate(fn, "", false);
                    }
                }
                // Copies the text between the cursor and the match, then the replacement, and
                // moves the cursor past the original name.
                decorated = decorated + source.Substring(lastIndex, indexOfSubject - lastIndex) + replacementText;
                lastIndex = indexOfSubject + fn.Length;
            }
            if (lastIndex < source.Length)
            {
                decorated += source.Substring(lastIndex, source.Length - lastIndex);
            }

            // An empty result means nothing was appended, for example when the list is empty or
            // holds only pure functions, so the input is returned unchanged.
            if (decorated == "")
            {
                return source;
            }

            return decorated;
        }

        /// <summary>
        /// Array tokens are found in a copy without scientific numbers and boolean literals, then
        /// located in the real source by searching forward from the cursor. Function names are
        /// excluded from this pass.
        /// </summary>
        private (string, string, string) DecorateArrays(string source, List<string> functions, ProcessUnit context, string leftHandSideModelName, bool isPar)
        {
            string decorated = "";
            string pipe = null;
            string ns = null;

            int lastIndex = 0;
            foreach (string token in Rule.RegexArrayTokens.Matches(source.ReduceForTokenize()).OfType<Match>().Select(m => m.Value).ToList().Where(v => !functions.Contains(v)))
            {
                string replacementText = token;
                int indexOfSubject = source.IndexOf(token, lastIndex);

                // A token that already contains "__" is treated as already decorated and copied as
                // it is.
                if (token.Contains("__"))
                {
                    decorated = decorated + source.Substring(lastIndex, indexOfSubject - lastIndex) + replacementText;
                    lastIndex = indexOfSubject + token.Length;
                    continue;
                }

                string indices = "";
                Match matchArray = Expansion.RegexArrayIndexPart.Match(token);
                if (matchArray.Success)
                {
                    indices = matchArray.Value;
                    string arrayName = token.Replace(matchArray.Value, "");
                    bool isArray = false;
                    var (nsPart, name, _) = context.SplitByNSseparator(arrayName);
                    arrayTags.TryGetValue(arrayName + "[]", out isArray);
                    // A name not tagged as an array and not among the expanded symbols is still
                    // treated as an array, unless it is a model parameter, a system parameter or a
                    // constant.
                    if (!isArray && !context.ExpandedSymbolsContains(name))
                    {
                        bool isParam = context.IsModelParameter(leftHandSideModelName, nsPart, name) || IsSystemParameter(name);
                        bool isConst = IsConstant(name);
                        isArray = !isParam && !isConst;
                    }
                    // For non-arrays the index part is dropped, so "K[2]" becomes "K" when K is a
                    // constant. For arrays, the name is decorated and the index part is appended
                    // again. Tokens without an index part stay as they are.
                    if (!isArray)
                    {
                        replacementText = arrayName;
                    }
                    else
                    {
                        (replacementText, ns, pipe) = context.Decorate(arrayName, leftHandSideModelName, isPar);
                        replacementText = replacementText + indices;
                    }
                }
                decorated = decorated + source.Substring(lastIndex, indexOfSubject - lastIndex) + replacementText;
                lastIndex = indexOfSubject + token.Length;
            }
            if (lastIndex < source.Length)
            {
                decorated += source.Substring(lastIndex, source.Length - lastIndex);
            }

            return (decorated, ns, pipe);
        }

        private (string, string, string) DecorateTokens(string source, IList<string> functions, ProcessUnit context, string modelName, string arrayIndexes, bool isPar)
        {
            string decorated = "";
            string pipe = null;
            string ns = null;
            int lastIndex = 0;
            // Splits "$indexes" on commas. Tokens naming an index are copied unchanged, just like
            // tokens that already contain "__".
            IList<string> indices()
            {
                if (string.IsNullOrEmpty(arrayIndexes))
                {
                    return Empty<string>.Elements;
                }
                return arrayIndexes.Split(',');
            }
            foreach (string token in Rule.RegexExpressionTokens.Matches(source.ReduceForTokenize()).OfType<Match>().Select(m => m.Value).ToList().Where(v => !functions.Contains(v)))
            {
                int indexOfToken = source.IndexOf(token, lastIndex);
                string replacementText = token;

                if (indices().Contains(token) || token.Contains("__"))
                {
                    decorated = decorated + source.Substring(lastIndex, indexOfToken - lastIndex) + replacementText;
                    lastIndex = indexOfToken + token.Length;
                }
                else
                {
                    string nakedToken = Expansion.RegexNamespace.Replace(token, @"");
                    if (IsConstant(nakedToken))
                    {
                        // A constant is decorated through the process unit only if the token
                        // itself is an arrayTags key. Otherwise it becomes "Sumo__Constant__" plus
                        // its bare name, so "pi" becomes "Sumo__Constant__pi".
                        if (arrayTags != null && arrayTags.Keys.Any(es => es == token))
                        {
                            (replacementText, ns, pipe) = context.Decorate(token, modelName, false);
                        }
                        else
                        {
                            ns = "Sumo__Constant__";
                            replacementText = ns + nakedToken;
                        }
                    }
                    else if (IsSystemParameter(nakedToken))
                    {
                        // System parameters follow the same rule but get only the "Sumo__" prefix,
                        // so "dt" becomes "Sumo__dt".
                        if (arrayTags != null && arrayTags.Keys.Any(es => es == token))
                        {
                            (replacementText, ns, pipe) = context.Decorate(token, modelName, false);
                        }
                        else
                        {
                            ns = "Sumo__";
                            replacementText = ns + nakedToken;
                        }
                    }
                    else
                    {
                        (replacementText, ns, pipe) = context.Decorate(token, modelName, isPar);
                    }
                    decorated = decorated + source.Substring(lastIndex, indexOfToken - lastIndex) + replacementText;
                    lastIndex = indexOfToken + token.Length;
                }
            }
            if (lastIndex < source.Length)
            {
                decorated += source.Substring(lastIndex, source.Length - lastIndex);
            }

            return (decorated, ns, pipe);
        }
        private bool IsConstant(string source)
        {
            return constants.Contains(source);
        }

        private bool IsSystemParameter(string source)
        {
            return sysparams.Contains(source);
        }
    }

    internal static class DecoratorExtension
    {
        /// <summary>
        /// Removes scientific numbers and the boolean words before tokenizing. The words are
        /// removed by plain substring replacement, so "true" is also removed from inside a longer
        /// identifier such as "trueValue".
        /// </summary>
        public static string ReduceForTokenize(this string source)
        {
            return Rule.RegexSciNum.Replace(source, "").Replace("true", "").Replace("false", "").Replace("TRUE", "").Replace("FALSE", "");
        }
    }

}
