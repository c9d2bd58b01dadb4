/*
 * Turns process-code rows into a sorted plant model and writes it out as XML, all held in one
 * shared `IntegratedModel` named `plant`. `Init` copies the option flags into the plant settings
 * and creates a fresh model-code container. It then registers the functions, and adds the system
 * parameters and constants to the LoadBlock/setvalues section. `CreateModelCode` converts the
 * grouped rows into model code and adds copies of the parameter-role code. `Sort` trims entry
 * code, sets the AlgebraicModel/IntegratedModel flags, moves controlled CVAR code and sorts. When
 * the aliasing option is on, it also collapses plain copy statements into aliases. `StreamXmlDoc`
 * writes the file and then nulls the container's code and solver config, so it comes last;
 * progress goes out through the `EventAggregator` singleton.
 */
using System;
using System.Linq;
using Utl;
using ProcessCodeReader;
using SumoModelTranslator20;
using ModelCodeSorter;
using ProcessCodeLexer;
using System.Collections.Generic;
using SumoModelTranslator20.Interfaces;
using System.Diagnostics;

namespace ProcessCodeTranslator
{
    using SMT;
    using Utl;

    public class SMTMediator
    {
        /// <summary>
        /// Block keys of `ModelCodeCont`; `Sort` reads and clears these two blocks.
        /// </summary>
        private const string Integrated = "Integrated";
        private const string Algebraic = "Algebraic";
        private const string Section1 = "1";
        /// <summary>
        /// The `ModelCode` made for the system parameter whose symbol is "AlgebraicModel"; it stays
        /// null if no such row exists. `Sort` replaces its right-hand side with "true" or "false",
        /// depending on whether any Algebraic code is left.
        /// </summary>
        private ModelCode algebraicPar;
        /// <summary>
        /// Same as `algebraicPar`, for the "IntegratedModel" system parameter and the Integrated
        /// block.
        /// </summary>
        private ModelCode integratedPar;

        /// <summary>
        /// The one model every stage fills; `Init` also publishes it through the static
        /// `ExcelParser.PlantInstance`, and `StreamXmlDoc` clears that again.
        /// </summary>
        public readonly IntegratedModel plant = new();

        public SMTMediator() { }

        /// <summary>
        /// Each `SerializeOptions` flag maps onto one bool in `SystemSettings`. `Sort` later reads
        /// `Sort` and `Aliasing` to decide how far it goes.
        /// </summary>
        public void Init(TranslatorSettings trSettings, SerializeOptions optionCode)
        {
            SumoModelTranslator20.ExcelParser.PlantInstance = plant;

            plant.SystemSettings.Sort = optionCode.HasFlag(SerializeOptions.Sort);
            plant.SystemSettings.Aliasing = optionCode.HasFlag(SerializeOptions.Aliasing);
            plant.SystemSettings.Debug = optionCode.HasFlag(SerializeOptions.Debug);
            plant.SystemSettings.EmitBlockCount = optionCode.HasFlag(SerializeOptions.EmitBlockCount);
            plant.SystemSettings.EmitCoreLogging = optionCode.HasFlag(SerializeOptions.EmitCoreLogging);
            // The container must exist before `InitPlantInstance`, because that method adds the
            // LoadBlock parameter and constant code to it.
            plant.ModelCodeContainer = new(plant);

            InitPlantInstance(trSettings);
        }

        /// <summary>
        /// Runs in four timed phases. The first two scan the rows for parameter symbols, the third
        /// converts the rows to model code, and the fourth appends copies of the parameter-role
        /// code. Each phase's time is logged through `ExcelParser.Log`.
        /// </summary>
        internal void CreateModelCode(GroupedList<SumoCode> sumoCode)
        {
            Stopwatch sw = new();
            sw.Start();

            // The total is the group count plus 3, because this method publishes three
            // `ModelCodeCreateEvent`s itself; with 5 groups the total is 8.
            int groupCount = sumoCode.GroupCount + 3,
                progress = 1;

            // Each `ModelCodeCreateEvent` bumps the captured counter and republishes it as a
            // progress event; `Math.Min` keeps it from exceeding the total.
            Action<Events.ModelCodeCreateEvent> progressEventPublish = (Events.ModelCodeCreateEvent e) =>
            {
                EventAggregator.Instance.Publish(new Events.ModelCodeProgressEvent()
                {
                    TotalCount = groupCount,
                    Progress = Math.Min(progress++, groupCount)
                });
            };

            // sim model paraméterekhez.
            // block esetén new ModelCodeBlock, és így tovább rekurzív hívás...
            ISortableModelCode create_param_block(ICheckParameter mc_, CodeLocation fn)
            {
                // Null means "not a block", so callers fall back to `create_param_modelcode`.
                ModelCodeBlock mcBlock = mc_ as ModelCodeBlock;
                if (mcBlock is null)
                {
                    return null;
                }

                // The copy keeps the block's sorting and role metadata but starts empty. A
                // non-null `fn` overrides its location, and that same `fn` is passed down to every
                // child.
                var outputBlock = new ModelCodeBlock(new List<ISortableModelCode>(), mcBlock.CodeSurrounder, mcBlock.Parent)
                {
                    CodeLocation = fn ?? mcBlock.CodeLocation,
                    ArrayIndexer = mcBlock.ArrayIndexer,
                    SortingMode = mcBlock.SortingMode,
                    CanBeLoopbreaker = mcBlock.CanBeLoopbreaker,
                    IsParamRole = mcBlock.IsParamRole
                };

                // Nested blocks are copied recursively. Plain `ModelCode` children go through
                // `create_param_modelcode` and are dropped if it returns null; children of any
                // other kind are not copied.
                foreach (var mc in mcBlock.ModelCodes)
                {
                    if (mc is ModelCodeBlock mcb)
                    {
                        outputBlock.ModelCodes.Add(create_param_block(mcb, fn));
                    }
                    else if (mc is ModelCode modelCode)
                    {
                        var paramModelCode = create_param_modelcode(modelCode, fn);
                        if (paramModelCode != null)
                        {
                            outputBlock.ModelCodes.Add(paramModelCode);
                        }
                    }
                }
                return outputBlock;
            }

            // paraméter letrehozása, ModelCode
            ISortableModelCode create_param_modelcode(ICheckParameter mc_, CodeLocation block)
            {
                // Anything that isn't a plain `ModelCode` yields null.
                if (mc_ is not ModelCode mc)
                {
                    return null;
                }

                string varname = null, rhs = null;
                // With no location given, the copy stays in the original's location. It assigns
                // the original's LHS symbol to a name with "param__" removed, so the original LHS
                // "X__param__T" becomes the RHS of a new statement for "X__T". With a location
                // given, it keeps the LHS name and the RHS text and is moved to that location.
                if (block is null)
                {
                    block = mc.CodeLocation;
                    rhs = mc.LeftHandSide.TypedId.Symbol;// param__samplingtime
                    varname = rhs.Replace("param__", ""); // __samplingtime
                }
                else
                {
                    rhs = mc.RightHandSide.RightHandSideString;
                    varname = mc.LeftHandSide.TypedId.Symbol;
                }

                // The copy lives in the original parent's namespace with every "__param"
                // occurrence removed.
                var newNamespace = mc.LeftHandSide.TypedId.Parent.GetNamespace().Replace("__param", "");

                // The new left side is always a `SystemState`. Rules, unit, array distribution,
                // sumo symbol and both limits come from the original identifier, and the code
                // keeps the original's parent.
                var smcIF = new ModelCode(
                     new LeftHandSide(varname, mc.LeftHandSide.CodeSurrounder, mc.LeftHandSide.TypedId.Rules, new EmptyParent(newNamespace), VariableRole.SystemState, mc.LeftHandSide.TypedId.Unit)
                     {
                         TypedId =
                         {
                             ArrayDistribution = mc.LeftHandSide.TypedId.ArrayDistribution,
                             SumoSymbol = mc.LeftHandSide.TypedId.SumoSymbol,
                             LowLimit = mc.LeftHandSide.TypedId.LowLimit,
                             HighLimit = mc.LeftHandSide.TypedId.HighLimit
                         }
                     }
                    , rhs, block, mc.Parent);
                // Keeping `IsParamRole` lets aliasing in `Sort` accept these statements without
                // its type and usage checks.
                smcIF.IsParamRole = mc.IsParamRole;
                smcIF.UserInfo = mc.UserInfo;
                return smcIF;
            }

            // The handler stays subscribed after this method returns.
            EventAggregator.Instance.Subscribe(progressEventPublish);

            // First pass: collects the symbol of every row whose role is "par", normalised by
            // turning "__param__" into "__", so "Tank__param__V" is stored as "Tank__V".
            HashSet<string> parameterSymbols = new();
            foreach (var group in sumoCode.GroupNames)
            {
                foreach (var codeLine in sumoCode.GetRange(group))
                {
                    if (codeLine.GetProperty("$role") == "par")
                    {
                        parameterSymbols.Add(codeLine.GetProperty("Symbol").Replace("__param__", "__"));
                    }
                }
            }

            EventAggregator.Instance.Publish(new Events.ModelCodeCreateEvent());

            // Second pass: keeps the "Code"-sheet symbols that match a normalised parameter
            // symbol. For these, the ParameterAlias copy below is skipped.
            var usedAndListedCode = new HashSet<string>();
            foreach (var group in sumoCode.GroupNames)
            {
                foreach (var codeLine in sumoCode.GetRange(group))
                {
                    if (codeLine.GetProperty("$sheet") == "Code")
                    {
                        string symbol = codeLine.GetProperty("Symbol");
                        if (parameterSymbols.Contains(symbol))
                        {
                            usedAndListedCode.Add(symbol);
                        }
                    }
                }
            }

            EventAggregator.Instance.Publish(new Events.ModelCodeCreateEvent());
            sw.Stop();

            ExcelParser.Log($"Parameter check in {sw.ElapsedMilliseconds} ms.");
            sw.Restart();

            // Fills `plant`'s container from the rows and returns how many `ModelCode` instances
            // were made, for the log.
            int count = Convert.ToModelCode(sumoCode, plant);

            sw.Stop();
            ExcelParser.Log($"{count} ModelCode instances created in {sw.ElapsedMilliseconds} ms.");
            sw.Restart();

            var modelCodeCont = plant.ModelCodeContainer.ModelCodeCont;
            // Dimensions are relocated before the scan, so the copies see the final code layout.
            plant.ModelCodeContainer.RelocateDimensions();

            var listOfboth = new List<ISortableModelCode>();

            foreach (var block_ in modelCodeCont.Keys)
            {
                foreach (var index in modelCodeCont[block_].Keys)
                {
                    // Only entries implementing `ICheckParameter` can carry the parameter role.
                    var checkParameters = modelCodeCont[block_][index]
                        .OfType<ICheckParameter>()
                         .ToArray();

                    foreach (var parameter in checkParameters)
                    {
                        if (parameter.IsParamRole)
                        {
                            // The block copy is tried first, because it returns null for
                            // non-blocks; a null location keeps each copy in its source's
                            // location.
                            ISortableModelCode mc = create_param_block(parameter, null);
                            if (mc == null)
                            {
                                mc = create_param_modelcode(parameter, null);
                            }

                            if (mc != null)
                            {
                                listOfboth.Add(mc);
                            }
                        }
                    }
                }
            }

            // Every second-level copy goes to section "1" of the "ParameterAlias" block, which
            // `Sort` visits first when aliasing.
            var codelocation = new CodeLocation("ParameterAlias", "1");

            // Any existing ParameterAlias block is replaced, so it holds only copies made in this
            // call.
            modelCodeCont["ParameterAlias"] = new();

            modelCodeCont["ParameterAlias"]["1"] = new();

            foreach (var paramCode in listOfboth)
            {
                // The first copy joins the same block and section as its source, which exist
                // because the location came from `modelCodeCont` itself.
                modelCodeCont[paramCode.CodeLocation.Block][paramCode.CodeLocation.Section].Add(paramCode);

                // The copy's first LHS C++ name, minus "param__", is compared with the code-sheet
                // symbols; a copy without an LHS compares as the empty string.
                string variableName = (paramCode.GetLHSIdentifiers().FirstOrDefault()?.CPPVariableName ?? "").Replace("param__", "");
                if (!usedAndListedCode.Contains(variableName))
                {
                    // The second copy duplicates the first copy's assignment into
                    // ParameterAlias/1, again trying the block form before the statement form.
                    ISortableModelCode cf = create_param_block((ICheckParameter)paramCode, codelocation);
                    if (cf == null)
                    {
                        cf = create_param_modelcode((ICheckParameter)paramCode, codelocation);
                    }

                    if (cf != null)
                    {
                        if (!modelCodeCont[codelocation.Block].ContainsKey(codelocation.Section))
                        {
                            modelCodeCont[codelocation.Block][codelocation.Section] = new();
                        }

                        modelCodeCont[codelocation.Block][codelocation.Section].Add(cf);
                    }
                }
            }

            EventAggregator.Instance.Publish(new Events.ModelCodeCreateEvent());

            sw.Stop();
            ExcelParser.Log($"Additional parameters created in {sw.ElapsedMilliseconds} ms.");
        }

        /// <summary>
        /// `controlledCVARs` maps a module id to the names of its controlled variables, without the
        /// "__" prefix.
        /// </summary>
        internal void Sort(Dictionary<string, System.Collections.Generic.ISet<string>> controlledCVARs)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // When Dynamic/1 is missing or empty, Integrated/1 is treated as empty if it holds
            // only `EquilibriumCall` entries. An empty list also passes, since `i` then equals
            // `Count` at 0. In that case the whole Integrated block is cleared.
            if (!plant.ModelCodeContainer.ModelCodeCont.ContainsKey("Dynamic") ||
                !plant.ModelCodeContainer.ModelCodeCont["Dynamic"].ContainsKey("1") ||
                plant.ModelCodeContainer.ModelCodeCont["Dynamic"]["1"].Count == 0)
            {
                /* Ha a dinamikus kód üres, és csak egy belépési pont van, akkor
                 * biztosan üres, törölhető.
                 */
                if (plant.ModelCodeContainer.ModelCodeCont[Integrated].ContainsKey("1"))
                {
                    var entryCode = plant.ModelCodeContainer.ModelCodeCont[Integrated]["1"];
                    int i = 0;
                    for (; i < entryCode.Count; ++i)
                    {
                        if (entryCode[i] is not EquilibriumCall)
                            break;
                    }
                    if (i == entryCode.Count)
                    {
                        plant.ModelCodeContainer.ModelCodeCont[Integrated].Clear();
                    }
                }
            }

            // The Algebraic block gets the same "only EquilibriumCall" test, regardless of the
            // Dynamic block.
            if (plant.ModelCodeContainer.ModelCodeCont[Algebraic].ContainsKey("1"))
            {
                var entryCode = plant.ModelCodeContainer.ModelCodeCont[Algebraic]["1"];
                int i = 0;
                for (; i < entryCode.Count; ++i)
                {
                    if (entryCode[i] is not EquilibriumCall)
                        break;
                }
                if (i == entryCode.Count)
                {
                    plant.ModelCodeContainer.ModelCodeCont[Algebraic].Clear();
                }
            }

            // These two checks count a block as having code when any of its sections is non-empty.
            bool algebraicCodeExists()
            {
                return plant.ModelCodeContainer.ModelCodeCont[Algebraic].Values
                    .Any(section => section.Any());
            }

            bool integratedCodeExists()
            {
                return plant.ModelCodeContainer.ModelCodeCont[Integrated].Values
                    .Any(section => section.Any());
            }

            // The flags are set after trimming, so clearing a block above makes its flag "false".
            // They are set even when sorting is off.
            if (algebraicPar != null)
            {
                algebraicPar.RightHandSide = new(algebraicCodeExists() ? "true" : "false");
            }
            if (integratedPar != null)
            {
                integratedPar.RightHandSide = new(integratedCodeExists() ? "true" : "false");
            }

            // With sorting off, the method stops here: no CVAR relocation, sorting or aliasing
            // runs, and `AllIdentifiers` is left as it was.
            if (!plant.SystemSettings.Sort)
            {
                return;
            }

            if (controlledCVARs != null && controlledCVARs.Any())
            {
                // Names get the "__" prefix used by the generated symbols, so "Level" becomes
                // "__Level".
                var controlledVars = new Dictionary<string, System.Collections.Generic.ISet<string>>();
                foreach (var moduleid in controlledCVARs.Keys)
                {
                    if (!controlledVars.Keys.Contains(moduleid))
                        controlledVars[moduleid] = new HashSet<string>();

                    foreach (var controlledVar in controlledCVARs[moduleid])
                    {
                        controlledVars[moduleid].Add("__" + controlledVar);
                    }
                }
                var integratedCode = plant.ModelCodeContainer.ModelCodeCont[Integrated];
                var dataCommCode = plant.ModelCodeContainer.ModelCodeCont["DataComm"];
                var integratedCodeBlocks = new Dictionary<string, List<ISortableModelCode>>();
                // Each DataComm section gets its own collection list, and every `IRelocateCVAR`
                // entry is offered every (module, variable) pair. The list and the Integrated
                // block are handed to `Relocate`.
                foreach (var key in dataCommCode.Keys)
                {
                    if (!integratedCodeBlocks.Keys.Contains(key))
                        integratedCodeBlocks[key] = new();
                    foreach (var codeBlock in dataCommCode[key])
                    {
                        if (codeBlock is IRelocateCVAR relocCVARblock)
                        {
                            foreach (var sectionKVP in controlledVars)
                            {
                                foreach (var varname in sectionKVP.Value)
                                {
                                    var section = sectionKVP.Key;
                                    relocCVARblock
                                        .Relocate(section, varname, integratedCodeBlocks[key], integratedCode);
                                }
                            }
                        }
                    }
                }
                // The collected entries are moved only after the scan, since removing them while
                // enumerating `dataCommCode[key]` would change the collection being iterated. Each
                // one leaves its DataComm section and is appended to the Integrated section with
                // the same key.
                foreach (var key in integratedCodeBlocks.Keys)
                {
                    foreach (var codeBlock in integratedCodeBlocks[key])
                    {
                        dataCommCode[key].Remove(codeBlock);
                        integratedCode[key].Add(codeBlock);
                    }
                }
                // The relocation time is logged only when relocation ran; otherwise it is part of
                // the "Sorted" time.
                sw.Stop();

                ExcelParser.Log($"Control CVAR relocation in {sw.ElapsedMilliseconds} ms.");
                sw.Restart();
            }

            var sorter = new Sorter();
            // The sorter reorders the container in place and returns the solver settings stored on
            // the plant.
            plant.AlgebraicSolverSettings = sorter.ModelCodeSort(plant.ModelCodeContainer, plant.SystemSettings);

            plant.ModelCodeContainer.AddAlgebraicLoopError();

            // After sorting, `UserInfo` is cleared on every top-level entry that is a
            // `ModelCodeBase`.
            foreach (var block in plant.ModelCodeContainer.ModelCodeCont.Keys)
            {
                foreach (var section in plant.ModelCodeContainer.ModelCodeCont[block].Keys)
                {
                    foreach (var mc in plant.ModelCodeContainer.ModelCodeCont[block][section])
                    {
                        if (mc is ModelCodeBase mcb)
                        {
                            mcb.UserInfo = null;
                        }
                    }
                }
            }

            sw.Stop();
            ExcelParser.Log($"Sorted in {sw.ElapsedMilliseconds} ms.");
            sw.Restart();

            // Fills `AllIdentifiers`, which `FindAlias` and `TooMuchUsed` read for roles, types
            // and occurrence counts.
            plant.ModelCodeContainer.PrepareAllIdentifiers();

            var systemStateSymbols = new HashSet<string>();

            foreach (var symbol in plant.ModelCodeContainer.AllIdentifiers)
            {
                if (symbol.Value.Id.Role == VariableRole.SystemState)
                    systemStateSymbols.Add(symbol.Key);
            }

            // Without aliasing, the identifier table is emptied and sorting ends here.
            if (!plant.SystemSettings.Aliasing)
            {
                plant.ModelCodeContainer.AllIdentifiers.Clear();
                return;
            }

            /*
             *  Aliasing...
             */
            int groupCount = 7;
            // Progress for aliasing is reported against a fixed total of 7; `Math.Min` holds it
            // there even if more `AliasingEvent`s arrive.
            int progress = 1;
            Action<Events.AliasingEvent> progressEventPublish = (Events.AliasingEvent e) =>
            {
                EventAggregator.Instance.Publish(new Events.AliasingProgressEvent()
                {
                    TotalCount = groupCount,
                    Progress = Math.Min(progress++, groupCount)
                });
            };

            EventAggregator.Instance.Subscribe(progressEventPublish);

            // Cancellation is checked here, before each statement, before the Equilibrium pass and
            // before each removed section; a cancel leaves the code partly aliased.
            if (plant.IsXmlGenerationCanceled)
                return;

            // `removables` is one flat list of the copy statements found. `removableCatalog` maps
            // block, then section, to the `[Begin, End)` slice of that list found there.
            var removables = new List<ISortableModelCode>(1000);
            var removableCatalog = new Dictionary<string, Dictionary<string, AliasInfo>>();

            var aliases = plant.ModelCodeContainer.Aliases;

            Dictionary<string, List<ISortableModelCode>> filteredBlock = null;
            HashSet<string> solverCfgTargets = null;

            // Local names for the blocks visited; they are passed to `iterateOnBlock` in the order
            // shown below.
            var LoadBlockBlock = "ParameterAlias";
            var StationaryBlock = "DataIn";
            var DynamicBlock = Integrated;
            var AlgebraicLoopBlock = "AlgebraicLoop";
            var NetworkBlock = Algebraic;
            var DataCommBlock = "DataComm";

            // Records `removables.Count` before and after each section to get its slice; Begin 4
            // and End 7 mean `removables[4]` to `removables[6]`. Only non-empty slices are
            // catalogued, and one `AliasingEvent` is published per block.
            void iterateOnBlock(string block_)
            {
                bool isEquilibrium = (block_ == "Equilibrium");

                // The indexer requires `block_` to exist in the container.
                filteredBlock = plant.ModelCodeContainer.ModelCodeCont[block_];

                foreach (var section in filteredBlock.Keys)
                {
                    AliasInfo aliasInfo;

                    aliasInfo.Begin = removables.Count;

                    foreach (var codeblock in filteredBlock[section])
                    {
                        if (plant.IsXmlGenerationCanceled)
                            return;

                        // In the Equilibrium block, statements whose first LHS target is a
                        // solver-config target are kept, because they are never offered to
                        // `FindAlias`.
                        if (isEquilibrium)
                        {
                            var target = codeblock.GetLHSIdentifiers().FirstOrDefault()?.CPPSymbol ?? "";
                            if (!solverCfgTargets.Contains(target))
                            {
                                FindAlias(codeblock);
                            }
                        }
                        else
                        {
                            FindAlias(codeblock);
                        }
                    }
                    aliasInfo.End = removables.Count;
                    if (aliasInfo.End > aliasInfo.Begin)
                    {
                        if (!removableCatalog.Keys.Contains(block_))
                            removableCatalog[block_] = new();

                        removableCatalog[block_][section] = aliasInfo;
                    }
                }

                EventAggregator.Instance.Publish(new Events.AliasingEvent());
            }

            // Blocks are searched recursively, except `IfBlock` blocks, whose children are never
            // examined. A statement qualifies when it is a `ModelCode` that is not a derivative,
            // has exactly one RHS identifier, and its RHS text equals that identifier's symbol, as
            // in `a = b`.
            void FindAlias(ISortableModelCode source)
            {
                ModelCodeBlock mcBlock = source as ModelCodeBlock;
                if (mcBlock != null)
                {
                    if (mcBlock.SortingMode != SortingMode.IfBlock)
                    {
                        foreach (var block in mcBlock.ModelCodes)
                        {
                            FindAlias(block);
                        }
                    }
                    return;
                }
                if (source is ModelCode modelCode
                    && modelCode.Role != VariableRole.Derivative
                    && modelCode.Role != VariableRole.AccumulatedDerivative)
                {
                    var identifiers = source.GetRHSIdentifiers();

                    if (identifiers.Count == 1)
                    {
                        // The `TryGetValue` result is not checked, so `idInfo` holds its default
                        // when the name is not in the table.
                        plant.ModelCodeContainer.AllIdentifiers.TryGetValue(identifiers.First().CPPVariableName, out var idInfo);
                        var rightId = idInfo.Id;
                        var leftId = source.GetLHSIdentifiers().FirstOrDefault();

                        if (leftId != null && rightId.Symbol == modelCode.RightHandSide.CPPRightHandSide)
                        {
                            // Parameter-role statements skip these checks. The others are rejected
                            // when the right side is a plain or accumulated state variable or
                            // derivative, when the left name occurs more than once, or when value
                            // or data types differ.
                            if (!modelCode.IsParamRole)
                            {
                                if (rightId.Role == VariableRole.StateVariable
                                    || rightId.Role == VariableRole.Derivative)
                                {
                                    return;
                                }

                                if (rightId.Role == VariableRole.AccumulatedStateVariable
                                    || rightId.Role == VariableRole.AccumulatedDerivative)
                                {
                                    return;
                                }

                                if (TooMuchUsed(leftId))
                                    return;

                                if (leftId.ValueType != rightId.ValueType || leftId.DataType != rightId.DataType)
                                    return;
                            }

                            // `aliases` maps a kept name to the names that copy it. If the right
                            // side is already an alias, the left side joins that group: after `a =
                            // b` gives b→[a], the statement `c = a` gives b→[a, c].
                            string oldValue = null;
                            foreach (var aKvp in aliases.Keys)
                            {
                                if (aliases[aKvp].Any(a => a.CPPVariableName == rightId.CPPVariableName))
                                {
                                    oldValue = aKvp;
                                    break;
                                }
                            }

                            if (!string.IsNullOrEmpty(oldValue))
                            {
                                aliases[oldValue].Add(leftId);
                            }
                            else
                            {
                                // Otherwise the right side starts its own group.
                                if (!aliases.Keys.Contains(rightId.CPPVariableName))
                                    aliases[rightId.CPPVariableName] = new();

                                aliases[rightId.CPPVariableName].Add(leftId);
                            }

                            /*
                             * Remove alias code, since no use.
                             */
                            removables.Add(source);
                        }
                    }
                }
            }

            // True only for a name in the table with more than one occurrence; unknown names count
            // as unused.
            bool TooMuchUsed(TypedIdentifier aliasCandidate)
            {
                return plant.ModelCodeContainer.AllIdentifiers.TryGetValue(aliasCandidate.CPPVariableName, out var info) && info.Occurences > 1;
            }

            /*
             * 0. Create separate parameter constant block for sumo... Done earlier.
             */
            iterateOnBlock(LoadBlockBlock);

            /*
             * 1. Find and mark 'stationary' statements with a single rhs
             */
            iterateOnBlock(StationaryBlock);

            /*
             * 2. Iterate over dynamical statements
             */
            iterateOnBlock(DynamicBlock);

            /*
             * 3. Iterate over AlgebraicLoop statements
             */
            iterateOnBlock(AlgebraicLoopBlock);

            /*
             * 4. Iterete over nonlinear network code
             */
            iterateOnBlock(NetworkBlock);

            /*
             * 5. Iterate over sendto / receivefrom code
             */
            iterateOnBlock(DataCommBlock);
            if (plant.IsXmlGenerationCanceled)
                return;

            /*
             * 6. Handle Equilibrum block (needsoff, needson)
             */
            if (plant.ModelCodeContainer.SolverConfig.ContainsKey("Equilibrium"))
            {
                // The targets of all Equilibrium solver-config entries are merged. Without an
                // Equilibrium config, the Equilibrium block is not visited at all.
                solverCfgTargets = new();
                var cfgTargets = plant.ModelCodeContainer.SolverConfig["Equilibrium"];
                foreach (var cfgId in cfgTargets.Keys)
                {
                    solverCfgTargets.UnionWith(cfgTargets[cfgId].Targets);
                }
                iterateOnBlock("Equilibrium");
            }

            /*
             * Remove and snapshot alias info
             */
            foreach (var iterBlock in removableCatalog.Keys)
            {
                // Each catalogued statement is first removed from the top-level section list. The
                // ones not found there sit inside a block and are collected for the next step.
                foreach (var iterSection in removableCatalog[iterBlock].Keys)
                {
                    if (plant.IsXmlGenerationCanceled)
                        return;

                    var info = removableCatalog[iterBlock][iterSection];
                    var codeSection = plant.ModelCodeContainer.ModelCodeCont[iterBlock][iterSection];

                    var selectedRange = new List<ISortableModelCode>();
                    for (int rem = info.Begin; rem < info.End; ++rem)
                    {
                        var removable = removables[rem];
                        if (!codeSection.Remove(removable))
                        {
                            selectedRange.Add(removable);
                        }
                    }

                    // A nested statement is removed from the first top-level block that lists it
                    // as a direct child. If that leaves the block empty, the block is removed from
                    // the section too.
                    foreach (var specRemovable in selectedRange)
                    {
                        ISortableModelCode containingNode = null;

                        foreach (var block in codeSection)
                        {
                            if (block is ModelCodeBlock mcBlock
                                && mcBlock.ModelCodes.Remove(specRemovable))
                            {
                                if (mcBlock.ModelCodes.Count == 0)
                                {
                                    containingNode = block;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        if (containingNode != null)
                        {
                            codeSection.Remove(containingNode);
                        }
                    }
                }
            }
            EventAggregator.Instance.Publish(new Events.AliasingEvent());

            /*
             * Alias re-add.
             */
            plant.ModelCodeContainer.AllIdentifiers.Clear();

            // `ReverseAliases` maps each alias back to its group key, so after b→[a, c] both a and
            // c map to b.
            foreach (var aliasGroup in aliases)
            {
                foreach (var identifier in aliasGroup.Value)
                {
                    plant.ModelCodeContainer.ReverseAliases[identifier.CPPVariableName] = aliasGroup.Key;
                }
            }

            EventAggregator.Instance.Publish(new Events.AliasingEvent());

            sw.Stop();
            ExcelParser.Log($"Aliasing in {sw.ElapsedMilliseconds} ms.");
        }

        /// <summary>
        /// Adds each row's Symbol/Default pair as an instance attribute, then streams the plant to
        /// `fileName`. Afterwards the container's code and solver config are null, so
        /// `CreateModelCode` and `Sort` can't run on this container until `Init` creates a new one.
        /// </summary>
        internal void StreamXmlDoc(IList<SumoCode> instanceAttributes, string fileName)
        {
            foreach (var row in instanceAttributes)
            {
                this.plant.AddInstanceAttribute(row.GetProperty("Symbol"), row.GetProperty("Default"));
            }

            int groupCount = 1,
                progress = 1;

            Action<Events.XmlEvent> progressEventPublish = (Events.XmlEvent e) =>
            {
                EventAggregator.Instance.Publish(new Events.XmlProgressEvent()
                {
                    TotalCount = groupCount,
                    Progress = Math.Min(progress++, groupCount)
                });
            };

            // With a total of 1, the single `XmlEvent` published at the end reports completion.
            EventAggregator.Instance.Subscribe(progressEventPublish);

            plant.StreamToXml(fileName);
            plant.ModelCodeContainer.ModelCodeCont = null;
            plant.ModelCodeContainer.SolverConfig = null;
            SumoModelTranslator20.ExcelParser.PlantInstance = null;

            EventAggregator.Instance.Publish(new Events.XmlEvent());
        }

        /// <summary>
        /// Decoration targets: limits only for empty or quoted values, and the value as well
        /// otherwise.
        /// </summary>
        private static readonly string[] DecorTargets2 = { "Low limit", "High limit" };
        private static readonly string[] DecorTargets3 = { "Value", "Low limit", "High limit" };

        /// <summary>
        /// Runs in a fixed order: functions, pure C++ functions, system parameters, constants, then
        /// the component count. Parameters and constants each become LoadBlock/setvalues code plus
        /// a settings object.
        /// </summary>
        private void InitPlantInstance(TranslatorSettings trSettings)
        {

            // Each constant row is decorated, its limits are checked, and it is added as a
            // `Constant` assignment named "Sumo__Constant__" plus its symbol. `SumoConstants` is
            // then built from the raw, undecorated row properties.
            void create_system_constants()
            {
                var globalScope = new EmptyParent("Sumo__Constant__");

                Decorator decorator = new(trSettings);
                // A one-element list is reused to pass each row to the decorator; `iteratedKeys`
                // is shared across all rows.
                var localDecorCtx = new List<SumoCode>() { null };
                Dictionary<string, bool> iteratedKeys = new();
                IList<SumoCode> decoratedSymbols = null;

                foreach (var par in trSettings.Constants)
                {
                    localDecorCtx[0] = par;

                    var constant = new LeftHandSide(globalScope.GetNamespace() + par.GetProperty("Symbol"), null, null, globalScope, VariableRole.Constant, par.GetProperty("Unit"));
                    var value = par.GetProperty("Value");

                    // An empty value, or one that starts and ends with a double quote such as
                    // "\"abc\"", is not decorated; only its limits are.
                    if (string.IsNullOrEmpty(value)
                        || (value.First() == '"' && value.Last() == '"'))
                    {
                        decoratedSymbols = decorator.ExecuteOn(localDecorCtx, trSettings.Root, iteratedKeys, DecorTargets2);
                    }
                    else
                    {
                        decoratedSymbols = decorator.ExecuteOn(localDecorCtx, trSettings.Root, iteratedKeys, DecorTargets3);
                    }
                    // Limits and initial value come from the decorated row, which is also kept as
                    // `UserInfo`.
                    var paramCodeLine = decoratedSymbols[0];

                    var tid = constant.TypedId;

                    tid.LowLimit = paramCodeLine.GetProperty("Low limit");
                    tid.HighLimit = paramCodeLine.GetProperty("High limit");
                    tid.InitialValue = paramCodeLine.GetProperty("Value");

                    var sumoNamespace = "Sumo__" + trSettings.Root.Name;
                    // A limit still containing "Sumo__" plus the root name after decoration makes
                    // `ValidateLimits` throw.
                    ValidateLimits(tid, par, "Constants", sumoNamespace);

                    ModelCode mc = new(constant, tid.InitialValue, "", "LoadBlock", "setvalues", globalScope);
                    mc.UserInfo = paramCodeLine;

                    this.plant.ModelCodeContainer.Add("LoadBlock", "setvalues", mc);
                }

                SumoModelTranslator20.Constants sysConstants = new();

                // Unlike the code above, these `Parameter` entries use the raw row values, with
                // rules parsed from "Rule".
                var constants = trSettings.Constants.Select(p => new Parameter(p.GetProperty("Symbol"), p.GetProperty("Name"), p.GetProperty("Value"), p.GetProperty("Unit"),
                   p.GetProperty("Low limit"), p.GetProperty("High limit"), p.GetProperty("Rule").ToRules())
                { Parent = sysConstants });

                ParentedInfoTypeList<Parameter> collection = new(sysConstants);
                collection.AddRange(constants);

                sysConstants.ParameterEntries.Add(collection);

                plant.SystemSettings.SumoConstants = sysConstants;
            }

            // Works like `create_system_constants`, but names get the "Sumo__" prefix and the role
            // is `SystemParameter`. It also captures the AlgebraicModel and IntegratedModel
            // statements, and if a symbol repeats, the later row wins.
            void create_system_parameters()
            {
                var globalScope = new EmptyParent("Sumo__");
                Decorator decorator = new(trSettings);
                var localDecorCtx = new List<SumoCode>() { null };
                Dictionary<string, bool> iteratedKeys = new();
                IList<SumoCode> decoratedSymbols = null;

                foreach (var par in trSettings.SysParameters)
                {
                    localDecorCtx[0] = par;

                    var symbol = par.GetProperty("Symbol");
                    var parameter = new LeftHandSide(globalScope.GetNamespace() + symbol, null,
                        new Rule(par.GetProperty("Rule")).ToList(), globalScope, VariableRole.SystemParameter, par.GetProperty("Unit"));
                    var value = par.GetProperty("Value");

                    if (string.IsNullOrEmpty(value)
                        || (value.First() == '"' && value.Last() == '"'))
                    {
                        decoratedSymbols = decorator.ExecuteOn(localDecorCtx, trSettings.Root, iteratedKeys, DecorTargets2);
                    }
                    else
                    {
                        decoratedSymbols = decorator.ExecuteOn(localDecorCtx, trSettings.Root, iteratedKeys, DecorTargets3);
                    }
                    var paramCodeLine = decoratedSymbols[0];

                    var tid = parameter.TypedId;

                    tid.LowLimit = paramCodeLine.GetProperty("Low limit");
                    tid.HighLimit = paramCodeLine.GetProperty("High limit");
                    tid.InitialValue = paramCodeLine.GetProperty("Value");

                    var sumoNamespace = "Sumo__" + trSettings.Root.Name;
                    ValidateLimits(tid, par, "System settings", sumoNamespace);

                    ModelCode mc = new(parameter, tid.InitialValue, "", "LoadBlock", "setvalues", globalScope);
                    mc.UserInfo = paramCodeLine;

                    if (symbol == "AlgebraicModel")
                    {
                        algebraicPar = mc;
                    }
                    else if (symbol == "IntegratedModel")
                    {
                        integratedPar = mc;
                    }

                    this.plant.ModelCodeContainer.Add("LoadBlock", "setvalues", mc);
                }

                Parameters sysParameters = new();

                var parameters = trSettings.SysParameters.Select(p => new Parameter(p.GetProperty("Symbol"), p.GetProperty("Name"), p.GetProperty("Value"), p.GetProperty("Unit"),
                   p.GetProperty("Low limit"), p.GetProperty("High limit"), p.GetProperty("Rule").ToRules())
                { Parent = sysParameters });

                ParentedInfoTypeList<Parameter> collection = new(sysParameters); ;
                collection.AddRange(parameters);

                sysParameters.ParameterEntries.Add(collection);

                // `SetSystemParameters` returns the duplicate names. Any duplicate aborts the
                // translation with their comma-joined list attached to the exception.
                var duplicates = this.plant.SystemSettings.SetSystemParameters(sysParameters);
                if (duplicates != null && duplicates.Count > 0)
                {
                    var exceptionMessage = $"Duplicate system parameter(s). ";
                    var exceptionItems = string.Join(", ", duplicates);
                    throw new GUIFriendlyException(exceptionMessage, "@ERROR_SMT_DUPLICATESYSPARAM", ExceptionSource.ProcessCode)
                    {
                        Data = { [ExDataKey.Items] = exceptionItems }
                    };
                }
            }

            // Pure functions get the symbol "Sumo__" plus their name. Model functions get
            // "Sumo__", root, model id and name joined by "__", so root "Plant", model "M1" and
            // function "f" give "Sumo__Plant__M1__f". Both kinds are keyed by their hash code.
            void init_functions()
            {
                foreach (var pureFunction in trSettings.Functions)
                {
                    pureFunction.CPPSymbol = "Sumo__" + pureFunction.FunctionName;
                    pureFunction.Parent = plant;
                    this.plant.SystemSettings.FunctionDefinitions.Add(
                        pureFunction.GetHashCode(), pureFunction);
                }
                foreach (var modelid in trSettings.ModelFunctions.Keys)
                {
                    foreach (var functionative in trSettings.ModelFunctions[modelid])
                    {
                        // The cached builder is acquired here and returned to the cache by
                        // `GetStringAndRelease` in the next line.
                        var strBuild = SumoStringBuilderCache.Acquire(16)
                            .Append("Sumo__")
                            .Append(trSettings.Root.Name)
                            .Append("__")
                            .Append(modelid)
                            .Append("__")
                            .Append(functionative.FunctionName);
                        functionative.CPPSymbol = SumoStringBuilderCache.GetStringAndRelease(strBuild);
                        functionative.Parent = plant;
                        this.plant.SystemSettings.FunctionDefinitions.Add(
                            functionative.GetHashCode(), functionative);
                    }
                }
            }

            init_functions();

            this.plant.SystemSettings.CPPFunctions.AddRange(trSettings.PureFunctions);

            create_system_parameters();
            create_system_constants();

            // The model state-variable count is the total number of "Components" code lines across
            // all model ids.
            int compCount = 0;
            foreach (var id in trSettings.ModelController.ModelIds)
            {
                var mods = trSettings.ModelController.GetCodeLines(id, "Components");
                compCount += mods.Count;
            }
            plant.ModelCodeContainer.IntegratedModel.ModelSVCount = compCount;
        }

        /// <summary>
        /// The limits are expected to no longer reference the given namespace. With `namesp`
        /// "Sumo__Plant", a low limit of "Sumo__Plant__Pmax" throws with column "Low limit" and the
        /// row number. The low limit is checked first, so only one error is raised per call.
        /// </summary>
        public static void ValidateLimits(TypedIdentifier tid, SumoCode codeLine, string sheetName, string namesp)
        {
            if (tid.LowLimit.Contains(namesp))
            {
                throw new GUIFriendlyException($"System constant or parameter not recognized. ",
                    "@ERROR_SMT_SYSCONSTANT", ExceptionSource.ProcessCode)
                {
                    Data = {
                        [ExDataKey.ProcessUnit] = "systemcode",
                        [ExDataKey.Sheet] = sheetName,
                        [ExDataKey.Row] = codeLine.GetProperty("$row"),
                        [ExDataKey.Column] = "Low limit",
                        [ExDataKey.PropertyValue] = tid.LowLimit
                    }
                };
            }
            if (tid.HighLimit.Contains(namesp))
            {
                throw new GUIFriendlyException($"System constant or parameter not recognized. ",
                    "@ERROR_SMT_SYSCONSTANT", ExceptionSource.ProcessCode)
                {
                    Data = {
                        [ExDataKey.ProcessUnit] = "systemcode",
                        [ExDataKey.Sheet] = sheetName,
                        [ExDataKey.Row] = codeLine.GetProperty("$row"),
                        [ExDataKey.Column] = "High limit",
                        [ExDataKey.PropertyValue] = tid.HighLimit
                    }
                };
            }
        }
        /// <summary>
        /// A half-open `[Begin, End)` slice of `removables` for one block section.
        /// </summary>
        struct AliasInfo
        {

            internal int Begin;
            internal int End;
        }
    }
}
