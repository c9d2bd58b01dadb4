/*
 * Extension methods that drive a Translator. They read a plant workbook's Unit sheet to register
 * models and find the plant instance, and they set up a root process unit and expand it into code.
 * Each expansion method first registers the model, then creates the root through a callback that
 * fills in its attributes and handlings, and only then expands. The root must therefore exist
 * before expansion is asked for. A separate helper builds a map from readable symbols to ASCII
 * identifiers using the Species and Sumoconv sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using Utl;

namespace ProcessCodeTranslator
{
    public static class TranslatorExtension
    {
        /// <summary>
        /// One filter object is reused. Its $type is set to Model for the first query and then to
        /// Instance for the second, and only the first Instance row is used.
        /// </summary>
        public static Tuple<string, string> ParseUnit(this Translator translator, SourceCode plantWorkbook)
        {
            var filter = new CodeQueryFilter();
            filter.SetProperty("$type", "Model");
            var models = plantWorkbook.GetFilteredCode<SumoCode>("Unit", filter);
            filter.SetProperty("$type", "Instance");
            var instance = plantWorkbook.GetFilteredCode<SumoCode>("Unit", filter).FirstOrDefault();
            if (instance == null)
            {
                // The workbook file name and the Unit sheet are attached to the error so the
                // message can point the user at where the instance row is missing.
                var exception = new GUIFriendlyException(Messages.InstanceError, "@ERROR_SMT_INSTANCEERROR", ExceptionSource.ProcessCode);
                exception.Data.Add(ExDataKey.PlantInstance, plantWorkbook.FileName);
                exception.Data.Add(ExDataKey.Sheet, "Unit");
                throw exception;
            }

            // Each Model row registers its Symbol with its Value before the instance's Symbol and
            // Class are returned as a pair.
            foreach (var model in models)
                translator.AddModel(model.GetProperty("Symbol"), model.GetProperty("Value"));

            return Tuple.Create(instance.GetProperty("Symbol"), instance.GetProperty("Class"));
        }

        /// <summary>
        /// Expands one named unit for a single sheet. The cast means the translator passed in must
        /// be a concrete Translator, otherwise an InvalidCastException is thrown.
        /// </summary>
        public static IList<SumoCode> ExpandProcessUnit(this ITranslateProcessCode translator, string unitName,
            string modelId, string modelName, string sheetName, IEnumerable<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            translator.AddModelWithCheck(modelId, modelName);
            translator.CreateRoot("", unitName, pu =>
            {
                pu.SetAttributes(attributes);
                pu.SetHandlings(handlings);
            });
            return ((Translator) translator).Expand(sheetName);
        }

        /// <summary>
        /// Builds a root named "Plant" with an empty unit name and a single model row whose Symbol
        /// is MODEL. The plantwide file is then set, and the result is expanded into a fresh list.
        /// </summary>
        public static IList<SumoCode> ExpandPlantwide(this ITranslateProcessCode translator, string plantwideFile,
            string modelId, string modelName, string sheetName, IEnumerable<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            translator.AddModelWithCheck(modelId, modelName);
            var rootForParams = translator.CreateRoot("Plant", "", pu => {
                var model = new SumoCode();
                model.SetProperty("Symbol", "MODEL");
                model.SetProperty("$type", "Model");
                pu.SetModels(
                    new List<SumoCode>()
                    {
                        model
                    }
                );
                pu.SetAttributes(attributes);
                pu.SetHandlings(handlings);
            });

            translator.SetPlantwideCode(plantwideFile);
            
            List<SumoCode> codes = new List<SumoCode>();
            // The sheet name must be exactly "Parameters" or "Code", compared case-sensitively.
            // Any other value throws an ArgumentException that names the value given.
            if (sheetName == "Parameters")
            {
                rootForParams.ExpandParameters(codes, translator.GetPreprocessor());
            }
            else if (sheetName == "Code")
            {
                rootForParams.ExpandCode(codes, translator.GetPreprocessor());
            }
            else
                throw new ArgumentException($"Sheet name should be {"Parameters"} or {"Code"}, not {sheetName}");

            return codes;
        }

        /// <summary>
        /// Same setup as the sheet-specific overload, but this one expands everything and returns
        /// the result grouped.
        /// </summary>
        public static GroupedList<SumoCode> ExpandProcessUnit(this ITranslateProcessCode translator, string unitName, string modelId, string modelName, IEnumerable<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            translator.AddModelWithCheck(modelId, modelName);
            translator.CreateRoot("", unitName, pu =>
            {
                pu.SetAttributes(attributes);
                pu.SetHandlings(handlings);
            });
            return ((Translator)translator).Expand();
        }

        /// <summary>
        /// Expands only the code part of the unit.
        /// </summary>
        public static GroupedList<SumoCode> ExpandProcessUnitCode(this ITranslateProcessCode translator, string unitName, string modelId, string modelName, IEnumerable<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            translator.AddModelWithCheck(modelId, modelName);
            translator.CreateRoot("", unitName, pu =>
            {
                pu.SetAttributes(attributes);
                pu.SetHandlings(handlings);
            });
            return ((Translator)translator).ExpandCode();
        }

        /// <summary>
        /// Expands only the parameters. Unlike the other unit overloads, this one gives the root a
        /// name instead of an empty string.
        /// </summary>
        public static GroupedList<SumoCode> ExpandProcessUnitParameters(this ITranslateProcessCode translator, string name, string unitName, string modelId, string modelName, IEnumerable<SumoCode> attributes, GroupedList<SumoCode> handlings)
        {
            translator.AddModelWithCheck(modelId, modelName);
            translator.CreateRoot(name,unitName, pu =>
            {
                pu.SetAttributes(attributes);
                pu.SetHandlings(handlings);
            });
            return ((Translator)translator).ExpandParameters();
        }

        /// <summary>
        /// If there are no Species rows, an empty map is returned even when Sumoconv rows exist.
        /// </summary>
        public static Dictionary<string, string> CreateReplacements(SourceCode source)
        {
            if (!source.GetCode("Species").Any())
            {
                return new Dictionary<string, string>();
            }
            var species = source.GetCode("Species").Select(o => new
            {
                Human = o.GetProperty("Symbol"),
                Ascii = o.GetProperty("ASCII")
            }).ToList();
            var sumoconv = source.GetCode("Sumoconv").Select(o => new
            {
                Human = o.GetProperty("Human"),
                Ascii = o.GetProperty("ASCII")
            }).ToList();
            var result = new Dictionary<string, string>(species.Count + sumoconv.Count);
            // Sumoconv entries are added first, so a species-derived key with the same text
            // overwrites them. Among duplicate keys, the last row wins.
            foreach (var s in sumoconv)
                result[s.Human] = s.Ascii;
            foreach (var s in species)
            {
                // Each species adds two entries: a bracket-wrapped symbol mapped to "conc_" plus
                // its ASCII name, and a parenthesis-wrapped symbol mapped to "act_" plus it. For
                // example, ASCII "SO" yields "conc_SO" and "act_SO".
                var key = s.Human.WrapIn('[', ']');
                result[key] = "conc_" + s.Ascii;
                key = s.Human.WrapIn('(', ')');
                result[key] = "act_" + s.Ascii;
            }
            return result;
        }
    }
}
