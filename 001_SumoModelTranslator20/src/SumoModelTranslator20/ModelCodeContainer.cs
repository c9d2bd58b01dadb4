/*
 * Holds a model's code items grouped by block name and then section, together with solver
 * settings, loop-breaker settings and an index of identifiers. The constructor seeds one block per
 * StringConstants.CodeLocations entry. Add rejects unknown blocks but creates sections on demand,
 * and a new Equilibrium section also plants EquilibriumCall items into section "1" of Integrated
 * and Algebraic. Later passes rewrite the content in place: RelocateDimensions moves dimension
 * assignments, PrepareAllIdentifiers builds AllIdentifiers once, and AddAlgebraicLoopError turns
 * loop breakers into ZeroTime initializations plus "_error" residual code. GetSVIdentifiers reads
 * AllIdentifiers, so PrepareAllIdentifiers must run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utl;
using SumoModelTranslator20.Utilities;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    public class ModelCodeContainer
    {
        public IntegratedModel IntegratedModel;

        public AlgebraicLoopConfiguration AlgebraicLoopConfig;

        /// <summary>
        /// Block name maps to section name, which maps to the ordered list of code items in that
        /// section.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ISortableModelCode>>> ModelCodeCont;

        public Dictionary<string, HashSet<Identifier>> Aliases;

        /// <summary>
        /// Block maps to section, which maps to the codes and targets registered by
        /// AddToSolverConfiguration; entries appear only when that method creates them.
        /// </summary>
        public Dictionary<string, Dictionary<string, SolverConfiguration>> SolverConfig;

        /// <summary>
        /// Stays null until PrepareAllIdentifiers fills it, keyed by each identifier's
        /// CPPVariableName.
        /// </summary>
        public Dictionary<string, IdInfo> AllIdentifiers;
        public Dictionary<string, string> ReverseAliases = new Dictionary<string, string>();

        private const string blkIntegrated = "Integrated";
        private const string blkAlgebraic = "Algebraic";
        private const string secDefault = "1";

        public ModelCodeContainer(IntegratedModel integratedModel)
        {
            IntegratedModel = integratedModel;
            AlgebraicLoopConfig = new AlgebraicLoopConfiguration();

            ModelCodeCont = new Dictionary<string, Dictionary<string, List<ISortableModelCode>>>();
            Aliases = new Dictionary<string, HashSet<Identifier>>();
            SolverConfig = new Dictionary<string, Dictionary<string, SolverConfiguration>>();

            // LoadBlock gets its dimensions and setvalues sections up front because
            // RelocateDimensions indexes both directly and would throw KeyNotFoundException if
            // either were absent.
            foreach (var item in StringConstants.CodeLocations)
            {
                ModelCodeCont[item] = new Dictionary<string, List<ISortableModelCode>>();
                if (item == "LoadBlock")
                {
                    ModelCodeCont[item]["dimensions"] = new List<ISortableModelCode>();
                    ModelCodeCont[item]["setvalues"] = new List<ISortableModelCode>();
                }
            }
        }

        public void AddAlgebraicLoopConfig(ISortableModelCode modelCode, AlgebraicLoopConfiguration.ConfigurationData cfgData)
        {
            AlgebraicLoopConfig.Add(modelCode, cfgData);
        }

        public bool IsPreferredLoopBreaker(ISortableModelCode modelCode)
        {
            return AlgebraicLoopConfig.Contains(modelCode);
        }

        public AlgebraicLoopConfiguration.ConfigurationData GetLoopConfig(ISortableModelCode loopBreaker)
        {
            return AlgebraicLoopConfig.GetConfigData(loopBreaker);
        }

        /// <summary>
        /// Codes and Targets are appended in step, so after three calls for the same block and
        /// section, index 2 of each list belongs to the third call.
        /// </summary>
        public void AddToSolverConfiguration(string block, string section, ISortableModelCode modelCode, string target)
        {
            if(!SolverConfig.ContainsKey(block))
            {
                SolverConfig[block] = new Dictionary<string, SolverConfiguration>();
            }
            if(!SolverConfig[block].ContainsKey(section))
            {
                SolverConfig[block][section] = new SolverConfiguration();
            }

            SolverConfig[block][section].Codes.Add(modelCode);
            SolverConfig[block][section].Targets.Add(target);
        }

        /// <summary>
        /// Unlike Add, this creates the block as well as the section, so it never throws for an
        /// unknown block name.
        /// </summary>
        public void EnsureExistance(string block, string section)
        {
            if(!ModelCodeCont.ContainsKey(block))
            {
                ModelCodeCont[block] = new Dictionary<string, List<ISortableModelCode>>();
            }

            if(!ModelCodeCont[block].ContainsKey(section))
            {
                ModelCodeCont[block][section] = new List<ISortableModelCode>();
            }
        }

        /// <summary>
        /// A missing block or section yields a fresh empty list, so callers can iterate without
        /// null checks. A present one returns the stored list itself, and changes to it alter the
        /// configuration.
        /// </summary>
        public List<ISortableModelCode> GetSolverConfigCodes(string block, string section)
        {
            if (!SolverConfig.TryGetValue(block, out var solverSections))
            {
                return new List<ISortableModelCode>();
            }
            if (!solverSections.TryGetValue(section, out var codes))
            {
                return new List<ISortableModelCode>();
            }
            return codes.Codes;
        }

        public void Add(ISortableModelCode mc)
        {
            // Returns silently rather than throwing when the container has no code dictionary.
            if (ModelCodeCont == null)
            {
                return;
            }
            CodeLocation codeLocation = mc.CodeLocation;
            string key = codeLocation.Block;
            string key2 = codeLocation.Section;
            // Only block names seeded by the constructor or added through EnsureExistance are
            // accepted; sections, by contrast, are created on demand.
            if (!ModelCodeCont.ContainsKey(key))
            {
                throw new GUIFriendlyException("Invalid code block name: " + key, "@ERROR_SMT_INVALIDCODELOC", ExceptionSource.ProcessCode)
                {
                    Data = { [ExDataKey.Block] = key }
                };
            }
            if (!ModelCodeCont[key].ContainsKey(key2))
            {
                ModelCodeCont[key][key2] = new List<ISortableModelCode>();
                // Only the first code that opens an Equilibrium section produces the
                // EquilibriumCall pair. Its first LHS identifier's Parent is used, so First throws
                // if that code has no LHS identifiers. This branch also depends on Integrated and
                // Algebraic existing as blocks.
                if (key == "Equilibrium")
                {
                    if (!ModelCodeCont[blkIntegrated].ContainsKey("1"))
                    {
                        ModelCodeCont[blkIntegrated]["1"] = new List<ISortableModelCode>();
                    }
                    if (!ModelCodeCont[blkAlgebraic].ContainsKey("1"))
                    {
                        ModelCodeCont[blkAlgebraic]["1"] = new List<ISortableModelCode>();
                    }
                    ModelCodeCont[blkIntegrated]["1"].Add(new EquilibriumCall(key2, mc.GetLHSIdentifiers().First().Parent, new CodeLocation(blkIntegrated, "1")));
                    ModelCodeCont[blkAlgebraic]["1"].Add(new EquilibriumCall(key2, mc.GetLHSIdentifiers().First().Parent, new CodeLocation(blkAlgebraic, "1")));
                }
            }
            ModelCodeCont[key][key2].Add(mc);
        }

        /// <summary>
        /// Same rules as Add(mc), but the block and section come from the arguments, and the item's
        /// own CodeLocation is neither read nor changed.
        /// </summary>
        public void Add(string blockName, string section, ISortableModelCode modelCode)
        {
            if (ModelCodeCont == null)
            {
                return;
            }
            if (!ModelCodeCont.ContainsKey(blockName))
            {
                throw new GUIFriendlyException("Invalid code block name: " + blockName, "@ERROR_SMT_INVALIDCODELOC", ExceptionSource.ProcessCode)
                {
                    Data = { [ExDataKey.Block] = blockName }
                };
            }
            if (!ModelCodeCont[blockName].ContainsKey(section))
            {
                ModelCodeCont[blockName][section] = new List<ISortableModelCode>();
                if (blockName.Equals("Equilibrium"))
                {
                    string key = "Integrated";
                    string key2 = "Algebraic";
                    string key3 = "1";
                    if (!ModelCodeCont[key].ContainsKey(key3))
                    {
                        ModelCodeCont[key][key3] = new List<ISortableModelCode>();
                    }
                    if (!ModelCodeCont[key2].ContainsKey(key3))
                    {
                        ModelCodeCont[key2][key3] = new List<ISortableModelCode>();
                    }
                    ModelCodeCont[key][key3].Add(new EquilibriumCall(section, modelCode.GetLHSIdentifiers().First().Parent, new CodeLocation(key, key3)));
                    ModelCodeCont[key2][key3].Add(new EquilibriumCall(section, modelCode.GetLHSIdentifiers().First().Parent, new CodeLocation(key2, key3)));
                }
            }
            ModelCodeCont[blockName][section].Add(modelCode);
        }

        public void Append(ModelCodeContainer source)
        {
            foreach (string key in source.ModelCodeCont.Keys)
            {
                foreach (string key2 in source.ModelCodeCont[key].Keys)
                {
                    foreach (ISortableModelCode item in source.ModelCodeCont[key][key2])
                    {
                        // EquilibriumCall items are skipped because Add in this container creates
                        // its own calls whenever an Equilibrium section is new here; copying them
                        // as well would duplicate them.
                        if (item is EquilibriumCall)
                        {
                            continue;
                        }
                        Add(key, key2, item);
                    }
                }
            }
        }

        internal void ChangeLHSSymbol(string blockName, string section, string symbol, string changeTo)
        {
            // Throws KeyNotFoundException for an unknown block but quietly does nothing for an
            // unknown section.
            if (!ModelCodeCont[blockName].ContainsKey(section))
            {
                return;
            }
            // Matching looks only at the first LHS identifier of each code. The ToList snapshot is
            // required because the loop below removes from and adds to the same section list,
            // which would break a live enumeration.
            List<ISortableModelCode> list = (from mc in ModelCodeCont[blockName][section]
                                             where mc.GetLHSIdentifiers()[0].Symbol.Equals(symbol)
                                             select mc).ToList();
            foreach (ISortableModelCode item in list)
            {   // We will not change function MCs
                // The whole method returns at the first matching item that is not a plain
                // ModelCode, so any matches after it keep their old symbol.
                if (!(item is ModelCode))
                {
                    return;
                }
                ModelCode modelCode = item as ModelCode;
                ModelCodeCont[blockName][section].Remove(item);
                // The replacement keeps the right-hand side, location, parent, role and unit, but
                // it is appended at the end of the section, so its position in the list changes.
                ModelCodeCont[blockName][section].Add(new ModelCode(new LeftHandSide(changeTo, modelCode.LeftHandSide.CodeSurrounder, modelCode.LeftHandSide.Rules, modelCode.LeftHandSide.NamespaceProvider, modelCode.LeftHandSide.TypedId.Role, modelCode.LeftHandSide.TypedId.Unit), modelCode.RightHandSide.RightHandSideString, modelCode.CodeLocation, modelCode.Parent));
            }
        }

        /// <summary>
        /// Duplicates are removed according to TypedIdentifierComparer; a missing block or section
        /// throws KeyNotFoundException.
        /// </summary>
        internal ISet<TypedIdentifier> GetIdentifiersOf(string blockName, string sectionName)
        {
            HashSet<TypedIdentifier> hashSet = new HashSet<TypedIdentifier>(new TypedIdentifierComparer());
            foreach (ISortableModelCode item in ModelCodeCont[blockName][sectionName])
            {
                foreach (TypedIdentifier lHSIdentifier in item.GetLHSIdentifiers())
                {
                    hashSet.Add(lHSIdentifier);
                }
            }
            return hashSet;
        }

        internal ISet<TypedIdentifier> GetSVIdentifiers()
        {
            // This set uses the default equality of TypedIdentifier, unlike the comparer-based set
            // in GetIdentifiersOf.
            HashSet<TypedIdentifier> hashSet = new HashSet<TypedIdentifier>();
            foreach (IdInfo value in AllIdentifiers.Values)
            {
                if (value.Id.Role == VariableRole.StateVariable)
                {
                    hashSet.Add(value.Id);
                }
            }
            return hashSet;
        }

        internal void RelocateDimensions()
        {
            string key = "LoadBlock";
            string key2 = "setvalues";
            string key3 = "dimensions";
            List<ISortableModelCode> list = ModelCodeCont[key][key3];
            // If the dimensions section already holds anything, nothing is moved, so repeated
            // calls leave the sections as they are.
            if (ModelCodeCont[key][key3].Any())
            {
                return;
            }
            List<ISortableModelCode> list2 = ModelCodeCont[key][key2];
            List<ISortableModelCode> list3 = new List<ISortableModelCode>();
            foreach (ISortableModelCode item in list2)
            {
                // Only plain ModelCode items whose LHS role is Dimension qualify; blocks and C++
                // code stay in setvalues.
                if (item is ModelCode modelCode && modelCode.LeftHandSide.TypedId.Role == VariableRole.Dimension)
                {
                    list3.Add(item);
                }
            }
            if (!list3.Any())
            {
                return;
            }
            // Moving happens in a second loop because removing from list2 while iterating it would
            // throw.
            foreach (ISortableModelCode item2 in list3)
            {
                list.Add(item2);
                list2.Remove(item2);
                // The item's CodeLocation is updated in place so that it agrees with the section
                // the item now sits in.
                item2.CodeLocation.Section = key3;
            }
        }

        internal void PrepareAllIdentifiers()
        {
            // Adds identifier to dict, where key is the symbol. There can only be ONE entry with a unique symbol
            // i.e. symbol 'condition' cannot have both 'Real' condition; and 'Boolean' condition;
            void add_id(TypedIdentifier id, string symbol, ISortableModelCode container)
            {
                // IdInfo is a struct, so TryGetValue returns a copy, and the write-back below is
                // what stores the change. For example, a symbol defined by two codes ends with
                // Occurences 2, the Id from the first code and the Container of the last.
                if (AllIdentifiers.TryGetValue(symbol,out IdInfo idInfo))
                {   // if exists already
                    idInfo.Occurences++;
                    idInfo.Container = container;
                    AllIdentifiers[symbol] = idInfo;
                    return;
                }
                // On a miss idInfo is the default struct, and every field is set before it is
                // stored.
                idInfo.Id = id;
                idInfo.Occurences = 1;
                idInfo.Container = container;
                AllIdentifiers[symbol] = idInfo;
            }

            void add_model_code(ISortableModelCode source)
            {
                // Blocks are flattened recursively, so nested codes count toward identifiers just
                // like top-level ones.
                if (source is ModelCodeBlock mcb)
                {
                    foreach (ISortableModelCode code in mcb.ModelCodes)
                    {
                        add_model_code(code);
                    }
                }
                else if (source is ModelCode mc)
                {
                    TypedIdentifier id = mc.LeftHandSide.TypedId;
                    var symbol = id.CPPVariableName;
                    add_id(id, symbol, mc);
                }
                else if(source is CppCode cppc)
                {
                    foreach (var id in cppc.LHSIdentifiers)
                    {
                        add_id(id,id.CPPVariableName, cppc);
                    }
                }
            }

            // Runs only once: a filled dictionary is kept as is, while a null or empty one is
            // rebuilt from scratch.
            if (AllIdentifiers != null && AllIdentifiers.Count > 0)
            {
                return;
            }
            AllIdentifiers = new Dictionary<string, IdInfo>(1000);
            foreach (string block in ModelCodeCont.Keys)
            {
                foreach (string section in ModelCodeCont[block].Keys)
                {
                    foreach (ISortableModelCode item in ModelCodeCont[block][section])
                    {
                        add_model_code(item);
                    }
                }
            }               
        }

        internal void AddAlgebraicLoopError()
        {
            if (!ModelCodeCont.ContainsKey("AlgebraicLoop"))
            {
                return;
            }
            if (IntegratedModel.AlgebraicSolverSettings == null)
            {
                return;
            }
            // Loop breakers that are not user-defined get residual ("_error") code; user-defined
            // ones are handled in the second pass below.
            var algebraicLoopMatrices = IntegratedModel.AlgebraicSolverSettings.
                Where(item => !item.Value.UserDefined).
                Select(item => new { Section = item.Key, InitialValue = item.Value.LoopBreakerValue, ModelCode = item.Value.LoopBreaker });

            foreach (var item in algebraicLoopMatrices.ToList())
            {
                if (item.ModelCode is ModelCode)
                {
                    // A plain ModelCode gets a separate residual code, a C++ code is extended in
                    // place, and a block has its codes replaced recursively; any other kind is
                    // left alone.
                    AddErrorModelCode((ModelCode)item.ModelCode, item.Section, item.InitialValue);
                }
                else if (item.ModelCode is CppCode)
                {
                    ExtendCppCodeWithError((CppCode)item.ModelCode);
                }
                else if (item.ModelCode is ModelCodeBlock)
                {
                    CreateErrorModelCodeRec((ModelCodeBlock)item.ModelCode, item.Section, item.InitialValue);
                }
            }
            var userDefinedAlgebraicLoopMatrices = IntegratedModel.AlgebraicSolverSettings.
                Where(item => item.Value.UserDefined).
                Select(item => new { Section = item.Key, InitialValue = item.Value.LoopBreakerValue, ModelCode = item.Value.LoopBreaker });
            // User-defined breakers receive only the ZeroTime initialization and no residual, and
            // only plain ModelCode breakers are handled.
            foreach (var item in userDefinedAlgebraicLoopMatrices.ToList())
            {
                if (item.ModelCode is ModelCode)
                {
                    ConvertToInitialization((ModelCode)item.ModelCode, item.Section, item.InitialValue);
                }
            }
        }

        private void AddErrorModelCode(ModelCode algebraicLoopModelCode, string codeBlockSection, string lbValue)
        {
            // The residual has to be built before ConvertToInitialization replaces the right-hand
            // side, because it embeds the original right-hand side text.
            ModelCode item = CreateErrorModelCodeFrom(algebraicLoopModelCode);
            ConvertToInitialization(algebraicLoopModelCode, codeBlockSection, lbValue);
            // The solver settings now point at the residual instead of the original code, which
            // has moved to ZeroTime.
            IntegratedModel.AlgebraicSolverSettings[codeBlockSection].LoopBreaker = item;
            ModelCodeCont["AlgebraicLoop"][codeBlockSection].Add(item);
        }

        private void CreateErrorModelCodeRec(ModelCodeBlock algebraicLoopModelCodeBlock, string codeBlockSection, string lbValue)
        {
            List<ISortableModelCode> list = new List<ISortableModelCode>();
            foreach (ISortableModelCode modelCode in algebraicLoopModelCodeBlock.ModelCodes)
            {
                // Each plain code contributes a residual to the new list while the original is
                // moved to ZeroTime initialization.
                if (modelCode is ModelCode)
                {
                    list.Add(CreateErrorModelCodeFrom((ModelCode)modelCode));
                    ConvertToInitialization((ModelCode)modelCode, codeBlockSection, lbValue);
                }
                // should not be nested, but handle it anyways
                else if(modelCode is ModelCodeBlock cml)
                { 
                    CreateErrorModelCodeRec(cml, codeBlockSection, lbValue);
                    // The nested block's codes were already replaced by residuals in the recursive
                    // call, so they are spliced in directly and the nested block itself is dropped
                    // from this block's list.
                    list.AddRange(cml.ModelCodes);
                }
            }
            algebraicLoopModelCodeBlock.ModelCodes = list;
        }

        /// <summary>
        /// For example, a code with right-hand side "a*b" yields a code whose symbol is extended
        /// with "_error" and whose right-hand side reads "&lt;CPPLeftHandSide&gt; - (a*b)".
        /// Location and parent are the same as the source.
        /// </summary>
        private ModelCode CreateErrorModelCodeFrom(ModelCode modelCode)
        {
            LeftHandSide oldLeftHandSide = modelCode.LeftHandSide;
            return new ModelCode(new LeftHandSide(oldLeftHandSide.TypedId.GetExtendedSymbol("_error"), oldLeftHandSide.CodeSurrounder, oldLeftHandSide.Rules, oldLeftHandSide.NamespaceProvider, oldLeftHandSide.TypedId.Role, oldLeftHandSide.TypedId.Unit), $"{modelCode.CPPLeftHandSide} - ({modelCode.RightHandSide.RightHandSideString})", modelCode.CodeLocation, modelCode.Parent);
        }

        private void ConvertToInitialization(ModelCode modelCode, string oldSection, string lbValue)
        {
            // Remove returns false and changes nothing when the code is not directly listed in
            // that section. A missing AlgebraicLoop block or section throws KeyNotFoundException.
            ModelCodeCont["AlgebraicLoop"][oldSection].Remove(modelCode);
            // When no loop breaker value is given, the right-hand side becomes the name
            // Sumo__LoopBreakerDefault.
            modelCode.RightHandSide = new RightHandSide(lbValue ?? "Sumo__LoopBreakerDefault");
            modelCode.CodeLocation = new CodeLocation("ZeroTime", "1");
            if (!ModelCodeCont["ZeroTime"].ContainsKey("1"))
            {
                ModelCodeCont["ZeroTime"]["1"] = new List<ISortableModelCode>();
            }
            ModelCodeCont["ZeroTime"]["1"].Add(modelCode);
        }
        private void ExtendCppCodeWithError(CppCode cppCode)
        {
            // Each LHS variable is paired with its "_prev" and "_error" variables; a C++ code with
            // no LHS identifiers is left unchanged.
            var eis = cppCode.GetLHSIdentifiers().Select(lhs => new
            {
                Lhs = lhs,
                ErrorLefthandSideVar = lhs.GetExtendedVariable("_error"),
                PrevLefthandSideVar = lhs.GetExtendedVariable("_prev"),
            }).ToArray();
            if (eis.Length == 0)
            {
                return;
            }
            var seperator = ";\n";
            // Writing P and E for the "_prev" and "_error" names of a scalar v, this inserts "Real
            // P = v;\n" after the first character of the code and appends "E = v - P;\n". Array
            // variables are declared as RealArray instead of Real.
            cppCode.Code = cppCode.Code.Insert(1, string.Join(seperator, eis.Select(ei => $"{(ei.Lhs.ValueType == ValueType.ARRAY ? "RealArray" : "Real")} {ei.PrevLefthandSideVar} = {ei.Lhs.CPPVariableName}")) + seperator);
            cppCode.Code += string.Join(seperator, eis.Select(ei => $"{ei.ErrorLefthandSideVar} = {ei.Lhs.CPPVariableName} - {ei.PrevLefthandSideVar}")) + seperator;
            foreach (var item in eis)
            {
                // Symbols are renamed only after both text edits, because those edits read
                // CPPVariableName of the original variables.
                item.Lhs.SetSymbol(item.Lhs.GetExtendedSymbol("_error"));
            }
        }
        /// <summary>
        /// Value type: copies read from AllIdentifiers must be written back to it for their changes
        /// to be kept.
        /// </summary>
        public struct IdInfo
        {
            public TypedIdentifier Id;

            public ISortableModelCode Container;

            public int Occurences;
        }
    }
}
