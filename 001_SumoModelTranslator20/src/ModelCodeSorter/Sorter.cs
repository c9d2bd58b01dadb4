/*
 * Orders model equations so each code runs after the values it reads. ModelCodeSort folds DataComm
 * and Dynamic codes into Integrated. Then, for each section of every block with sorter settings,
 * it builds a graph of ModelCodeSorter nodes from the equations, function names and known blocks,
 * links them in Connect and runs SortBlockRec. That sweep repeatedly emits ready nodes; when none
 * are ready it picks a loop breaker and sorts its dependencies as a nested AlgebraicLoop section,
 * recording a LoopSection. Nested blocks are sorted through SortInnerGraph as they are emitted,
 * and FillResults writes the order back, splitting Integrated codes by dT need.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SumoModelTranslator20;
using SumoModelTranslator20.Interfaces;
using SumoModelTranslator20.Utilities;
using ProcessCodeReader;
using ProcessCodeTranslator.SMT;


namespace ModelCodeSorter
{
    /// <summary>
    /// Holds state shared by all methods of one run: the loop counter, the function nodes and the
    /// loop sections. ModelCodeSort sets modelCode before any other method uses it for cancellation
    /// checks or loop settings.
    /// </summary>
    [ComVisible(false)]
    public class Sorter
    {
        /// <summary>
        /// Number used for the next loop section without a configured name. SortBlockRec increments
        /// it on every entry that has a breaker, and InitSorter does not reset it.
        /// </summary>
        private int _loopsection = 1;
        /// <summary>
        /// Suffix for the synthetic '#n' names given to equations without LHS, so each such
        /// equation gets a distinct graph key.
        /// </summary>
        private int _missingLhsCounter;
        /// <summary>
        /// Function nodes by C++ name, rebuilt by InitFuncSort and added to every section graph so
        /// that function names read by equations resolve as RHS symbols.
        /// </summary>
        private Dictionary<string, ModelCodeSorter> _funcsort = new Dictionary<string, ModelCodeSorter>();
        /// <summary>
        /// Loop sections by id, filled by SortBlockRec and returned from ModelCodeSort;
        /// SortBlockRec also reads it to link a nested loop to the section named in
        /// codeloc.Section.
        /// </summary>
        private Dictionary<string, LoopSection> _loopsections = new Dictionary<string, LoopSection>();

        /// <summary>
        /// The container being sorted; ModelCodeSort assigns it at its start, and the other methods
        /// read it for the cancellation flag and the loop configuration.
        /// </summary>
        private ModelCodeContainer modelCode;

        /// <summary>
        /// Sorts the codes inside a nested block in place. NoSort blocks are left unchanged.
        /// IfBlock blocks are validated branch by branch, and each branch is sorted recursively.
        /// Sort blocks get their own local graph, and its order replaces mcb.ModelCodes.
        /// </summary>
        private void SortInnerGraph(ModelCodeBlock mcb, bool calcSVDt, ModelCodeSorter caller)
        {
            SorterSettings.Log("Sorting inner block: " + mcb.ToString() + " (" + mcb.SortingMode + ")", 2);
            
            if (mcb.SortingMode ==  SortingMode.NoSort)
                return;

            // LhsSymbol holds the block's own LHS symbols; every if branch must define exactly
            // this set.
            HashSet<string> LhsSymbol = new HashSet<string>();
            HashSet<string> LhsSymbolTemp = new HashSet<string>(); ;
            
            // own variables
            var olhsid = mcb.GetLHSIdentifiers();
            
            foreach (TypedIdentifier lhsid in olhsid)
            {
                LhsSymbol.Add(lhsid.ScalarCPPSymbol);
            }

            if ( mcb.SortingMode == SortingMode.IfBlock )
            {
                SorterSettings.Log("If block found.", 1);
                // lv is the branch index and cl the last index. With cl = 2 the keywords must be
                // if, else if, else; a single branch (cl == 0) has no else and is rejected at
                // once.
                int lv = 0;
                int cl = mcb.ModelCodes.Count - 1;
                if (cl == 0)
                {
                    ModelCodeSorterError ex = new ModelCodeSorterError("An if block should end with else. Rules may filter rows in process code.", "@ERROR_SORTER_IFBLOCK_MISSING_ELSE", Utl.ExceptionSource.ProcessCode);
                    ex.Data[Utl.ExDataKey.Row] = mcb.UserInfo == null ? "?" : mcb.UserInfo.GetProperty("$row");
                    ex.Data[Utl.ExDataKey.Code] = mcb.ToString();
                    throw ex;
                }

                foreach (ModelCodeBlock sur in mcb.ModelCodes)
                {
                    if (lv == 0)
                    {
                        if ((sur.CodeSurrounder as IfSubBlockSurrounder).KeyWord != "if")
                        {
                            ModelCodeSorterError ex = new ModelCodeSorterError("An if block should start with if. Rules may filter rows in process code.", "@ERROR_SORTER_IFBLOCK_MISSING_IF", Utl.ExceptionSource.ProcessCode);
                            ex.Data[Utl.ExDataKey.Row] = mcb.UserInfo == null ? "?" : mcb.UserInfo.GetProperty("$row");
                            ex.Data[Utl.ExDataKey.Code] = sur.ToString();
                            throw ex;
                        }
                    }
                    else if (lv == cl)
                    {
                        if ((sur.CodeSurrounder as IfSubBlockSurrounder).KeyWord != "else")
                        {
                            ModelCodeSorterError ex = new ModelCodeSorterError("An if block should end with else. Rules may filter rows in process code.", "@ERROR_SORTER_IFBLOCK_MISSING_ELSE", Utl.ExceptionSource.ProcessCode);
                            ex.Data[Utl.ExDataKey.Row] = mcb.UserInfo == null ? "?" : mcb.UserInfo.GetProperty("$row");
                            ex.Data[Utl.ExDataKey.Code] = sur.ToString();
                            throw ex;
                        }
                    }
                    else
                    {
                        if ((sur.CodeSurrounder as IfSubBlockSurrounder).KeyWord != "else if")
                        {
                            ModelCodeSorterError ex = new ModelCodeSorterError("An else if is expected between if and else. Rules may filter rows in process code.", "@ERROR_SORTER_IFBLOCK_MISSING_ELSEIF", Utl.ExceptionSource.ProcessCode);
                            ex.Data[Utl.ExDataKey.Row] = mcb.UserInfo == null ? "?" : mcb.UserInfo.GetProperty("$row");
                            ex.Data[Utl.ExDataKey.Code] = sur.ToString();
                            throw ex;
                        }
                    }
                    

                    if (modelCode.IntegratedModel.IsXmlGenerationCanceled) return;

                    // The count check and the intersection check together demand the same set. For
                    // block LHS {a, b}, a branch with {a, c} passes the count (2), but its
                    // intersection {a} has one element, so it fails. A branch with {a, b, c} fails
                    // the count.
                    if (sur.GetLHSIdentifiers().Count() != LhsSymbol.Count)
                    {
                        ModelCodeSorterError ex = new ModelCodeSorterError("Every case should have the same lefthandside in an if block (count mismatch). Rules may filter rows in process code.",
                            "@ERROR_SORTER_IFBLOCK_COUNT", Utl.ExceptionSource.ProcessCode);
                        ex.Data[Utl.ExDataKey.Code] = sur.ToString();
                        throw ex;
                    }

                    LhsSymbolTemp.Clear();
                    foreach (TypedIdentifier lhsid in sur.GetLHSIdentifiers())
                    {
                        LhsSymbolTemp.Add(lhsid.ScalarCPPSymbol);
                    }

                    if(LhsSymbolTemp.Intersect(LhsSymbol).Count() != LhsSymbol.Count)
                    {
                        ModelCodeSorterError ex = new ModelCodeSorterError("Every case should have the same lefthandside in an if block. Rules may filter rows in process code.", "@ERROR_SORTER_IFBLOCK", Utl.ExceptionSource.ProcessCode);
                        ex.Data[Utl.ExDataKey.Code] = sur.ToString();

                        throw ex;
                    }
                    
                    // Each branch is sorted on its own with the same caller, so a state-variable
                    // dependency found in any branch is reported to the same node.
                    SortInnerGraph(sur, calcSVDt, caller);

                    lv++;
                }
            }
            else if ( mcb.SortingMode == SortingMode.Sort )
            {
                // One placeholder node with NeedSort false stands for every symbol that the block
                // reads but does not define. Connect counts in-edges only from nodes that need
                // sorting, so these inputs never hold an inner equation back.
                var inner = new ModelCodeSorter { NeedSort = false };
                var ninner = new Dictionary<string, ModelCodeSorter>();
                var lninner = new Dictionary<string, ModelCodeSorter>();

                var equations = new List<ModelCodeSorter>();

                var match = false;
                foreach (Identifier identifier in mcb.GetRHSIdentifiers())
                {
                    match = false;
                    foreach(TypedIdentifier tid in olhsid)
                    {
                        if (tid.ScalarCPPSymbol == identifier.ScalarCPPSymbol)
                        {
                            match = true;
                            break;
                        }
                    }
                    // Only RHS symbols outside the block's own LHS become placeholders; the
                    // block's own symbols resolve to the inner equations added next.
                    if (!match)
                    {
                        ninner[identifier.ScalarCPPSymbol] = inner;
                        lninner[identifier.ScalarCPPSymbol.ToLower()] = inner;
                    }
                }
                // If an inner equation defines a symbol already mapped to the placeholder,
                // AddEquationsToGraph throws the same-lefthandside error.
                AddEquationsToGraph(mcb.ModelCodes, ninner, lninner, equations);
                Connect(ninner);
                
                var res = new List<ModelCodeSorter>();
                // With codeloc null and no breaker, SortBlockRec takes the location of the first
                // inner equation, so inner codes keep their block's location; an empty block
                // raises the empty-block error there.
                SortBlockRec(equations, res, null, null, calcSVDt, caller);
                
                // The block's codes are replaced by the sorted order, which can include call nodes
                // for algebraic loops found inside the block.
                mcb.ModelCodes.Clear();
                foreach (var equation in res)
                {
                    mcb.ModelCodes.Add(equation.Code);
                }
            }
        }

        // converts ModelCode to ModelCodeSorter
        // puts ModelCodeSorters into: List, graph (Symbol to MCS), lgraph (lowered Symbol to MCS)
        private void AddEquationsToGraph(IEnumerable<ISortableModelCode> equations, IDictionary<string, ModelCodeSorter> graph,
            IDictionary<string, ModelCodeSorter> lgraph, ICollection<ModelCodeSorter> inblock)
        {
            foreach (ISortableModelCode smp in equations)
            {
                // Codes that read either marker symbol checked by MemoryGarbage are rejected here,
                // while CreateKnownBlock merely skips them.
                if (MemoryGarbage(smp))
                {
                    throw new ModelCodeSorterError("Memory garbage in a block that needs to be sorted: " + smp.ToString(), "@ERROR_SORTER_MEMORYGARBAGE", Utl.ExceptionSource.ProcessCode)
                    {
                        Data = { {Utl.ExDataKey.Code, smp.ToString()} }
                    };
                }
                
                List<TypedIdentifier> lhsids = smp.GetLHSIdentifiers().ToList();
                // An equation without LHS still becomes a node under a synthetic name ('#0', '#1',
                // …), so it is still ordered after its inputs; the name exists only in the graph.
                if (lhsids.Count == 0)
                {
                    lhsids.Add(new TypedIdentifier("#" + _missingLhsCounter++, null, null, VariableRole.Algebraic, ""));
                    SorterSettings.Log(string.Format("Missing LHS identifier in code block: {0}, code location: {1}", smp, smp.CodeLocation.Block), 1);
                }
                // One node per equation, named after its first LHS symbol and registered under
                // every LHS symbol. inblock therefore receives the node once per symbol, and the
                // Finished check in NextStep keeps it from being emitted twice.
                var mcs = new ModelCodeSorter(smp, lhsids[0].ScalarCPPSymbol);

                foreach (TypedIdentifier lhsid in lhsids)
                {
                    // A second definition of a symbol in the same graph is an error. When both
                    // codes are ModelCode, the error carries both rows as 'row1 - row2' and the
                    // sheet and process unit of the newer code.
                    if (graph.ContainsKey(lhsid.ScalarCPPSymbol))
                    {
                        ModelCodeSorterError ex = new ModelCodeSorterError("Two equations with the same lefthandside in the same block", "@ERROR_SORTER_SAMELEFT", Utl.ExceptionSource.ProcessCode);
                        ex.Data[Utl.ExDataKey.Symbol] = lhsid.ScalarCPPSymbol;
                        ex.Data[Utl.ExDataKey.Code] = smp.ToString();
                        ex.Data[Utl.ExDataKey.CodeAlternative] = graph[lhsid.ScalarCPPSymbol].Code.ToString();

                        var asModelCode = smp as ModelCode;
                        var asModelCodeAlt = graph[lhsid.ScalarCPPSymbol].Code as ModelCode;
                        if (asModelCode != null && asModelCodeAlt != null)
                        {
                            SumoCode sumoCode = asModelCode.UserInfo;
                            SumoCode sumoCodeAlt = asModelCodeAlt.UserInfo;

                            ex.Data[Utl.ExDataKey.Row] = sumoCode.GetProperty("$row") + " - " + sumoCodeAlt.GetProperty("$row");
                            ex.Data[Utl.ExDataKey.Sheet] = sumoCode.GetProperty("$sheet");
                            ex.Data[Utl.ExDataKey.ProcessUnit] = sumoCode.GetProperty("$pu");
                        }
                        throw ex;
                    }

                    var llid = lhsid.ScalarCPPSymbol.ToLower();

                    graph.Add(lhsid.ScalarCPPSymbol, mcs);
                    // The lower-cased map uses assignment, not Add, so when lower-casing makes two
                    // symbols equal, the last node wins instead of throwing.
                    lgraph[llid] = mcs;
                    inblock.Add(mcs);
                }
            }
        }

        /// <summary>
        /// Adds every function node after the equations, so a function name that is also an
        /// equation's LHS throws instead of replacing the equation.
        /// </summary>
        private void AddFunctionsToGraph(Dictionary<string, ModelCodeSorter> graph, Dictionary<string, ModelCodeSorter> lgraph)
        {
            foreach (KeyValuePair<string, ModelCodeSorter> kvp in _funcsort)
            {
                var llid = kvp.Key.ToLower();
                if (graph.ContainsKey(kvp.Key))
                {
                    throw new ModelCodeSorterError("Function name used as a variable", "@ERROR_SORTER_FUNCTIONASVARIABLE", Utl.ExceptionSource.ProcessCode)
                    {
                        Data = { {Utl.ExDataKey.Symbol, kvp.Key} }
                    };
                }
                graph.Add(kvp.Key, kvp.Value);
                lgraph[llid] = kvp.Value;
            }
        }
        
        // converts the symbols in code to objects of ModelCodeSorter,
        // puts them in doubly-linked graph (but not calculated blocks!!!)
        private void Connect(Dictionary<string, ModelCodeSorter> graph)
        {
            // Known-block and function nodes are reused across sections through the data cache and
            // _funcsort, so Reset runs on every node before this graph's edges are added.
            foreach (ModelCodeSorter mcs in graph.Values)
            {
                mcs.Reset();
            }

            foreach (var mcs in graph.Values)
            {
                // Nodes with NeedSort false get no input edges and act only as sources.
                if (!mcs.NeedSort) continue;

                IList<Identifier> rhsids = mcs.Code.GetRHSIdentifiers();
                IList<TypedIdentifier> lhsids = mcs.Code.GetLHSIdentifiers();

                foreach (Identifier rhsId in rhsids)
                {
                    if (modelCode.IntegratedModel.IsXmlGenerationCanceled) return;
                    // Every RHS symbol must resolve to an equation, function or known symbol of
                    // this graph; otherwise the error carries the symbol, the code and, when
                    // available, its row, sheet and process unit.
                    if (!graph.ContainsKey(rhsId.ScalarCPPSymbol))
                    {
                        ModelCodeSorterError ex = new ModelCodeSorterError(string.Format("Variable not found: {0} in model equation: {1}", rhsId.ScalarCPPSymbol, mcs.Code.ToString()), 
                            "@ERROR_SORTER_VARIABLENOTFOUND", Utl.ExceptionSource.ProcessCode);
                        ex.Data[Utl.ExDataKey.Symbol] = rhsId.ScalarCPPSymbol;
                        ex.Data[Utl.ExDataKey.Code] = mcs.Code.ToString();

                        var smc = mcs.Code as ModelCode;
                        if (smc != null && smc.UserInfo != null)
                        {
                            SumoCode info = smc.UserInfo;
                            ex.Data[Utl.ExDataKey.Row] = info.GetProperty("$row");
                            ex.Data[Utl.ExDataKey.Sheet] = info.GetProperty("$sheet");
                            ex.Data[Utl.ExDataKey.ProcessUnit] = info.GetProperty("$pu");
                        }
                        throw ex;
                    }
                    // A symbol that the same equation reads and writes (x = x + 1) adds no edge,
                    // so the equation forms no cycle with itself. A symbol read twice adds two
                    // edges and two in-counts, which the DecIn call per Out entry in NextStep
                    // balances.
                    if (lhsids.FirstOrDefault(lhsId => lhsId.ScalarCPPSymbol == rhsId.ScalarCPPSymbol) == null)
                    {
                        var child = graph[rhsId.ScalarCPPSymbol];
                        mcs.Inp.Add(child);
                        child.Out.Add(mcs);
                        if (child.NeedSort) mcs.IncIn();
                    }
                }
            }
        }

        // select all ready from inblock, put them in result, decrease too, 
        // if breaker ready, return null
        private List<ModelCodeSorter> NextStep(List<ModelCodeSorter> inblock, List<ModelCodeSorter> result, ModelCodeSorter breaker, CodeLocation codeloc, bool calcSVDt, ModelCodeSorter caller)
        {
            List<ModelCodeSorter> newblock;
            // A null return tells SortBlockRec that the current loop section is complete because
            // its breaker has become ready.
            if (breaker != null && breaker.Ready()) return null;

            newblock = new List<ModelCodeSorter>();

            // DecIn runs during this pass, so a node later in the list is checked after its
            // just-emitted inputs have updated it. List order therefore affects how many passes a
            // chain needs, not the resulting order of dependencies.
            for (int i = 0; i < inblock.Count; i++)
            {
                var mcs = inblock[i];
                // Finished nodes and nodes that are not ready are carried into newblock;
                // CleanUpFinished removes the finished ones later.
                if (mcs.Ready() && !mcs.Finished)
                {
                    mcs.Caller = caller;
                    mcs.Finished = true;
                    
                    // A node depends on a state variable if any of its inputs does. The flag is
                    // passed to the caller (a loop call node or null at the top level), so the
                    // dependency shows outside the loop.
                    if (calcSVDt)
                    {
                        foreach (var inp in mcs.Inp)
                        {
                            if (inp.DependsOnSV)
                            {
                                mcs.DependsOnSV = true;
                                break;
                            }
                        }
                        if (mcs.DependsOnSV) if (caller != null) caller.DependsOnSV = true;
                    }

                    // Nodes without NeedSort are marked finished but never written to the result,
                    // and they decrement nothing, since their dependents never counted them.
                    if (mcs.NeedSort)
                    {
                        // Emitted codes take the current section location; inside a loop this is
                        // the AlgebraicLoop section.
                        mcs.Code.CodeLocation = codeloc;
                        result.Add(mcs);

                        if (mcs.Code is ModelCodeBlock)
                        {
                            // An inner block is sorted at the moment it is emitted, with the same
                            // caller, so flags from inside it reach the same node.
                            SortInnerGraph((ModelCodeBlock)(mcs.Code), calcSVDt, caller);
                        }

                        foreach (var ot in mcs.Out)
                        {
                            ot.DecIn();
                        }
                    }
                } 
                else
                {
                    newblock.Add(mcs);
                }
            }
            return newblock;
        }
        
        /// <summary>
        /// Drops finished nodes, both those emitted in earlier passes and loop breakers, before a
        /// new breaker is chosen.
        /// </summary>
        private static List<ModelCodeSorter> CleanUpFinished(IEnumerable<ModelCodeSorter> tocleanup)
        {
            return tocleanup.Where(mcs => !mcs.Finished).ToList();
        }

        // inblock is a collection of all initialized MCSs
        // result is where all ordered MCSs go
        // if breaker is not null, it has been a loopbreaker
        // codeloc is location of the beginning of the dependence-free component
        // caller is the caller
        private void SortBlockRec(List<ModelCodeSorter> inblock, List<ModelCodeSorter> result, ModelCodeSorter breaker, CodeLocation codeloc, bool calcSVDt, ModelCodeSorter caller)
        {
            // A top-level call without a location takes the location of its first node; recursive
            // calls from this method always pass a location.
            if (codeloc == null)
            {
                if (breaker == null)
                {
                    if (!inblock.Any())
                    {
                        throw new ModelCodeSorterError("Empty code block, please check your if blocks or Arrays. Rules may filter out needed rows.", "@ERROR_SORTER_CODEBLOCK_EMPTY", Utl.ExceptionSource.ProcessCode);
                    }
                    codeloc = inblock[0].Code.CodeLocation;
                } 
                else 
                {
                    codeloc = new CodeLocation("AlgebraicLoop", _loopsection.ToString());
                }
            }
                
            // Each nested sort bumps the counter, so the id the caller took ('1') is used up and
            // the next loop found gets '2'.
            if (breaker != null) _loopsection++;

            List<ModelCodeSorter> newblock = NextStep(inblock, result, breaker, codeloc, calcSVDt, caller);
            // newlength is the number of nodes removed from inblock in this pass, or -1 when the
            // breaker has become ready.
            int newlength = (newblock == null) ? -1 : inblock.Count - newblock.Count;
            inblock = newblock;
                
            while (newlength != -1)
            {
                if (modelCode.IntegratedModel.IsXmlGenerationCanceled) return;

                // No progress while unfinished nodes remain means every remaining node waits on a
                // cycle, e.g. x reads y, y reads x, z reads x. A breaker is chosen, marked
                // finished and its outputs decremented, so its dependents can proceed as if its
                // value were known.
                if (newlength == 0)
                {
                    inblock = CleanUpFinished(inblock);
                    if (inblock.Count == 0) break;
                    // inblock2 holds the breaker and the unfinished nodes it transitively reads,
                    // as collected by Dependencies; this subset is sorted as a separate loop
                    // section.
                    var ret = SelectLoopBreaker(inblock);
                    var mcs = ret.Item1;
                    var inblock2 = ret.Item2;
                    
                    mcs.Finished = true;
                    mcs.Out.ForEach(mcs2 => mcs2.DecIn());

                    AlgebraicLoopConfiguration.ConfigurationData config = modelCode.GetLoopConfig(mcs.Code);
                    string id = _loopsection.ToString();
                    // A configured section name becomes the loop id unless another loop already
                    // uses that name; otherwise the counter value is used.
                    if (!string.IsNullOrEmpty(config.SectionName) && !_loopsections.ContainsKey(config.SectionName))
                    {
                        id = config.SectionName;
                    }
                    // A call node takes the breaker's place in the outer result:
                    // 'call_AlgebraicLoop_<id>()' inside a loop, 'call_AlgebraicLoop_<id>_ode()'
                    // at the top of a section. The breaker and the codes emitted in the recursion
                    // get this node as their caller.
                    ModelCodeSorter parent = new ModelCodeSorter((codeloc.Block == "AlgebraicLoop" ? ("call_AlgebraicLoop_" + id + "()") : ("call_AlgebraicLoop_" + id + "_ode()")), codeloc, mcs) { NeedSort = true, Caller = caller };
                    mcs.Caller = parent;
                    result.Add(parent);
                    // Marks where this loop's codes begin in result, so the state-variable flag
                    // can be applied to all of them afterwards.
                    int resultLength = result.Count;
                    
                    _loopsections[id] = new LoopSection();
                    _loopsections[id].Init(config);
                    _loopsections[id].LoopID = id;
                    _loopsections[id].LoopBreaker = mcs.Code;
                    // A loop found inside another loop records the enclosing section as its parent
                    // and is added to AllInheritantLoops of every ancestor up the ParentLoop
                    // chain.
                    if (codeloc.Block == "AlgebraicLoop")
                    {
                        _loopsections[id].ParentLoop = _loopsections[codeloc.Section];
                        _loopsections[codeloc.Section].ChildLoops.Add(_loopsections[id]);
                        for (LoopSection loop = _loopsections[codeloc.Section]; loop != null; loop = loop.ParentLoop)
                        {
                            loop.AllInheritantLoops.Add(_loopsections[id]);
                        }
                    }
                    else
                    {
                        _loopsections[id].ParentLoop = null;
                    }

                    // The recursion returns once the breaker is ready and then appends the breaker
                    // itself as the last code of the loop section.
                    SortBlockRec(inblock2, result, mcs, new CodeLocation("AlgebraicLoop", id), calcSVDt, parent);

                    // If anything inside the loop reads a state variable, the breaker, the outer
                    // caller and every code added to result since resultLength are marked as well.
                    if (parent.DependsOnSV)
                    {
                        mcs.DependsOnSV = true;
                        if (caller != null) caller.DependsOnSV = true;
                        for (int i = resultLength; i < result.Count; i++)
                        {
                            result[i].DependsOnSV = true;
                        }
                    }
                }
                // The outer sweep resumes; the breaker's dependents were unblocked by its DecIn
                // calls above.
                newblock = NextStep(inblock, result, breaker, codeloc, calcSVDt, caller);
                newlength = (newblock == null) ? -1 : inblock.Count - newblock.Count;
                inblock = newblock;
            }
            
            // The breaker closes its own section, so its code is placed after every code ordered
            // inside the loop.
            if (breaker != null)
            {
                breaker.Code.CodeLocation = codeloc;
                result.Add(breaker);
            }
        }
        
        // breadth-first searches the next maxcalc backwards and puts them in deps
        // if more than maxcalc then it will break after maxcalc is exeeded
        // returns the number of ModelCodeSorters found
        private int Dependencies(List<ModelCodeSorter> deps, ModelCodeSorter breaker, int maxcalc)
        {
            // Tag is the visited mark and must be 0 on every node between calls; TouchedNodes lets
            // the marks be cleared afterwards without walking the whole graph.
            var Q = new Queue<ModelCodeSorter>(32);
            var TouchedNodes = new List<ModelCodeSorter>(64);
            
            // clear deps list
            deps.Clear();

            breaker.Tag = 1; // means breaker is visited

            Q.Enqueue(breaker);
            TouchedNodes.Add(breaker);
            while (Q.Count > 0)
            {
                ModelCodeSorter current = Q.Dequeue();
                deps.Add(current);
                int cnt = current.Inp.Count;
                for (int i = 0; i < cnt; i++)
                {
                    var next = current.Inp[i];
                    // Finished nodes are already computed and are not part of the loop being
                    // opened.
                    if ((next.Tag != 0) || next.Finished) continue;
                    next.Tag = 1;
                    Q.Enqueue(next);
                    TouchedNodes.Add(next);
                }
                // The limit is checked after each dequeue, so a search that exceeds it stops at
                // maxcalc + 1 nodes. With maxcalc 4 it stops at 5, which is enough for
                // SelectLoopBreaker to reject the candidate.
                if (deps.Count > maxcalc) break;
            }
            // mark all visited nodes as unvisited
            for (int i = 0; i < TouchedNodes.Count; i++)
            {
                TouchedNodes[i].Tag = 0;
            }
            return deps.Count;
        }
        
        // determines whether the mcs is a preferred loopbreaker
        private bool IsPreferredLoopBreaker(ModelCodeSorter mcs)
        {
            return modelCode.IsPreferredLoopBreaker(mcs.Code);
        }
        
        // selects the candidate with the fewest dependencies,
        // on equal count a preferred loopbreaker replaces the previous choice
        // returns the selected mcs, and the list of its dependencies
        private Tuple<ModelCodeSorter, List<ModelCodeSorter>> SelectLoopBreaker(List<ModelCodeSorter> inblock)
        {
            var oldTouchedList = new List<ModelCodeSorter>();
            // steps starts at inblock.Count + 1 and then holds the best count so far, which also
            // caps each following search.
            int steps = inblock.Count + 1;
            ModelCodeSorter left = null;
            List<ModelCodeSorter> depslist = new List<ModelCodeSorter>();

            foreach (ModelCodeSorter mcs in inblock)
            {
                //if unfinished && canbeloopbreaker && doesn't contain XTSS
                if (!mcs.Ready() && !mcs.Finished && mcs.Code.CanBeLoopbreaker && !mcs.Code.GetLHSIdentifiers().First().CPPSymbol.Contains("XTSS"))
                {
                    int newsteps = Dependencies(depslist, mcs, steps);
                    if (newsteps > steps) continue;
                    
                    // Example: candidates with 3, 2 and 2 dependencies. The second replaces the
                    // first (2 < 3); the third replaces the second only if it is a preferred loop
                    // breaker.
                    if (IsPreferredLoopBreaker(mcs) || newsteps != steps) 
                    {
                        // The lists are swapped rather than copied: the best candidate's
                        // dependencies stay in oldTouchedList, and the other list is reused as
                        // scratch for the next search.
                        var swaptmp = oldTouchedList;
                        oldTouchedList = depslist;
                        depslist = swaptmp;
                        steps = newsteps;
                        left = mcs;
                    }
                }
            }

            // No eligible candidate among the blocked nodes means the cycle cannot be opened.
            if (left == null)
            {
                throw new ModelCodeSorterError("Cannot start loop", "@ERROR_SORTER_CANNOTSTARTLOOP", Utl.ExceptionSource.ProcessCode);
            }
            return Tuple.Create(left, oldTouchedList);
        }

        // Creates dictionary(symbol -> MCS(finished)) for the codes of a known block
        // mcs will be the MCS the code is put to, symbol its lhsid
        private Dictionary<string, ModelCodeSorter> CreateKnownBlock(string blockname, ModelCodeContainer code)
        {
            SorterSettings.Log("CreateKnownBlock(" + blockname + ")", 1);
            Dictionary<string, ModelCodeSorter> graph = new Dictionary<string, ModelCodeSorter>();
            // A missing block only logs a warning and yields an empty map, so sections that list
            // it as known simply gain no symbols.
            if (!code.ModelCodeCont.ContainsKey(blockname))
            {
                SorterSettings.Log("SORTER WARNING: You don't have " + blockname + " block.", 1);
                return graph;
            }

            foreach (KeyValuePair<string, List<ISortableModelCode>> kvp in code.ModelCodeCont[blockname])
            {
                foreach (ISortableModelCode smp in kvp.Value)
                {
                    // Unlike AddEquationsToGraph, codes marked by MemoryGarbage and codes without
                    // LHS are skipped here without an error.
                    if (MemoryGarbage(smp))
                        continue;

                    IList<TypedIdentifier> lhsids = smp.GetLHSIdentifiers();

                    if (lhsids.Count == 0)
                    {
                        continue;
                    }

                    // Nodes are marked Finished, so Dependencies and SelectLoopBreaker never treat
                    // them as part of a loop. Every LHS symbol maps to the same node, and later
                    // codes overwrite earlier ones.
                    ModelCodeSorter mcs = new ModelCodeSorter(smp, lhsids[0].ScalarCPPSymbol, false);
                    mcs.Finished = true;
                    foreach (Identifier lhsid in lhsids)
                    {
                        graph[lhsid.ScalarCPPSymbol] = mcs;
                    }
                }
            }
            return graph;
        }
        
        private bool MemoryGarbage(ISortableModelCode mc)
        {
            // True when any RHS identifier is one of the two Sumo__Big symbols; the codes' LHS are
            // not checked.
            foreach (Identifier rhsid in mc.GetRHSIdentifiers())
            {
                if (rhsid.ScalarCPPSymbol == "Sumo__BigReal")
                    return true;

                if (rhsid.ScalarCPPSymbol == "Sumo__BigInteger")
                    return true;
            }
            return false;
        }

        // sorts the codes of all sortable blocks
        public Dictionary<string, LoopSection> ModelCodeSort(ModelCodeContainer code, SystemSettings systemSetting)
        {
            // Must come first, because Connect, SortBlockRec and SortInnerGraph read modelCode.
            modelCode = code;
            if (modelCode.IntegratedModel.IsXmlGenerationCanceled)
            {
                return new Dictionary<string, LoopSection>();
            }

            SorterSettings.Log("ModelCodeSort() called", 1);

            InitSorter(systemSetting);
            
            // asserting existence of the 4 necessary blocks
            code.EnsureExistance("Integrated", "1");
            code.EnsureExistance("DataIn", "1");
            code.EnsureExistance("DataComm", "1");
            code.EnsureExistance("Dynamic", "1");

            // Cache of known-block graphs shared by all sections, built once per block name on
            // first use.
            var data = new Dictionary<string, Dictionary<string, ModelCodeSorter>>();

            Dictionary<string, ModelCodeSorter> ngraph = new Dictionary<string, ModelCodeSorter>();
            Dictionary<string, ModelCodeSorter> lngraph = new Dictionary<string, ModelCodeSorter>();

            //Moving ModelCodes from Comm and Dynamic to Integrated blocks
            foreach (KeyValuePair<string, List<ISortableModelCode>> kvp in code.ModelCodeCont["DataComm"])
            {
                foreach (ISortableModelCode smp in kvp.Value)
                {
                    // Moved codes are relocated to Integrated section 1 so they are sorted with
                    // the integrated codes. FillResults later moves those not needed for dT to
                    // DataComm and some of the others to DataIn.
                    smp.CodeLocation = new CodeLocation("Integrated", "1");
                    code.ModelCodeCont["Integrated"]["1"].Add(smp);
                }
            }
            // Both source blocks are emptied so their codes are not sorted twice.
            code.ModelCodeCont["DataComm"].Clear();

            foreach (KeyValuePair<string, List<ISortableModelCode>> kvp in code.ModelCodeCont["Dynamic"])
            {
                foreach (ISortableModelCode smp in kvp.Value)
                {
                    smp.CodeLocation = new CodeLocation("Integrated", "1");
                    code.ModelCodeCont["Integrated"]["1"].Add(smp);
                }
            }
            code.ModelCodeCont["Dynamic"].Clear();

            // The block list and each section map are copied before iterating because FillResults
            // adds blocks and sections to the container while this loop runs.
            foreach (var key in code.ModelCodeCont.ToList())
            {
                // Only blocks with sorter settings are sorted; all other blocks keep their code
                // order.
                if (SorterSettings.Get(key.Key) == null) continue;

                foreach (var sec in new Dictionary<string, List<ISortableModelCode>>(key.Value))
                {
                    if (modelCode.IntegratedModel.IsXmlGenerationCanceled)
                    {
                        return new Dictionary<string, LoopSection>();
                    }

                    List<ModelCodeSorter> inblock = new List<ModelCodeSorter>();

                    // The graphs are reused but emptied for each section, so each section is
                    // sorted on its own, apart from the shared function and known nodes.
                    ngraph.Clear();
                    lngraph.Clear();

                    AddEquationsToGraph(sec.Value, ngraph, lngraph, inblock);
                    AddFunctionsToGraph(ngraph, lngraph);
                    
                    foreach (string knownBlocknames in SorterSettings.Get(key.Key).Known)
                    {
                        if (!data.ContainsKey(knownBlocknames))
                        {
                            data[knownBlocknames] = CreateKnownBlock(knownBlocknames, code);
                        }
                        foreach (var datapair in data[knownBlocknames])
                        {
                            // Known symbols are added only where no equation of this section
                            // defines them, so local definitions take precedence.
                            if (!ngraph.ContainsKey(datapair.Key))
                                ngraph[datapair.Key] = datapair.Value;
                        }    
                    }

                    Connect(ngraph);
                    
                    List<ModelCodeSorter> result = new List<ModelCodeSorter>();
                    // Only the Integrated block tracks state-variable and dT dependencies.
                    SortBlockRec(inblock, result, null, new CodeLocation(key.Key, sec.Key), key.Key == "Integrated", null);

                    // The section is emptied and refilled by FillResults, which may also route
                    // codes to other blocks and sections.
                    code.ModelCodeCont[key.Key][sec.Key].Clear();
                    FillResults(code, result, key.Key == "Integrated");
                }
            }
            
            SorterSettings.Log("Sorter finished", 1);
            
            return _loopsections;
        }

        private void InitSorter(SystemSettings systemSetting)
        {
            // Clears sorter settings, loop sections and function nodes before each run; the loop
            // and missing-LHS counters are not reset here.
            SorterSettings.Init();
            _loopsections.Clear();
            InitFuncSort(systemSetting);
        }

        private void InitFuncSort(SystemSettings systemSetting)
        {
            _funcsort.Clear();
            foreach (FunctionDefinition def in systemSetting.FunctionDefinitions.Values)
            {
                // One function node per definition and per C++ function; a C++ function with the
                // same name as a definition replaces that definition's node.
                _funcsort[def.CPPSymbol] = new ModelCodeSorter(def.CPPSymbol);
            }
            systemSetting.CPPFunctions.ForEach(cppFn => _funcsort[cppFn.CPPName] = new ModelCodeSorter(cppFn.CPPName));
        }
        
        // put all ModelCode instances in their places
        // also defining, that some part of the code requires dT to be calculated,
        // so that other could be put into DataIn block
        private void FillResults(ModelCodeContainer code, List<ModelCodeSorter> data, bool calcSVdt)
        {
            // The backward walk visits consumers before the codes they read, since sorted order
            // puts inputs first, so a RequiredForDt flag reaches inputs before they are visited.
            // Example: sorted [a, b, d], d reads b, b reads a. If d is flagged, visiting d flags b
            // and visiting b flags a; b and a then move to DataIn unless they are dT codes or
            // depend on a state variable.
            if (calcSVdt)
            {
                // backpropagate information on required for dT
                for (int i = data.Count - 1; i >= 0; i--)
                {
                    var mcs = data[i];
                    
                    // backpropagate information
                    if (mcs.Caller != null)
                    {
                        // Loop codes come after their call node in the result, so during the
                        // backward walk they append their inputs to the call node before it is
                        // visited, and it passes flags on to them.
                        mcs.Caller.Inp.AddRange(mcs.Inp);
                    }

                    if (mcs.RequiredForDt) // if required for dT
                    {
                        // knowledge spreading
                        foreach (var inp in mcs.Inp)
                        {
                            inp.RequiredForDt = true;
                        }
                        if (mcs.Caller != null) mcs.Caller.RequiredForDt = true;

                        // Only codes still in Integrated move; codes placed in AlgebraicLoop
                        // sections keep their location.
                        if (!mcs.IsDt && !mcs.DependsOnSV && mcs.Code.CodeLocation.Block == "Integrated")
                        {
                            mcs.Code.CodeLocation = new CodeLocation("DataIn", "1");
                        }
                    }
                    else
                    {
                        // not required to calculate dt
                        if (mcs.Code.CodeLocation.Block == "Integrated") // not loop stuff
                        {
                            mcs.Code.CodeLocation = new CodeLocation("DataComm", "1");
                        }
                    }
                }
            }
            
            foreach (var mcs in data)
            {
                // Missing blocks and sections, such as each new AlgebraicLoop section, are created
                // on demand.
                if (!code.ModelCodeCont.ContainsKey(mcs.Code.CodeLocation.Block))
                {
                    code.ModelCodeCont[mcs.Code.CodeLocation.Block] = new Dictionary<string, List<ISortableModelCode>>();
                }

                if (!code.ModelCodeCont[mcs.Code.CodeLocation.Block].ContainsKey(mcs.Code.CodeLocation.Section))
                {
                    code.ModelCodeCont[mcs.Code.CodeLocation.Block][mcs.Code.CodeLocation.Section] = new List<ISortableModelCode>();
                }

                // sanity check - sorted codes are put into non-sortable blocks ?!?
                if (mcs.Code.CodeLocation.Block != "AlgebraicLoop" && mcs.Code.CodeLocation.Block != "DataComm" && mcs.Code.CodeLocation.Block != "DataIn" && SorterSettings.Get(mcs.Code.CodeLocation.Block) == null)
                {
                    throw new Exception("Writing to unsortable block. This is a bug, please report it.");
                }

                // Codes are appended in sorted order, so each target section keeps the order
                // found.
                code.ModelCodeCont[mcs.Code.CodeLocation.Block][mcs.Code.CodeLocation.Section].Add(mcs.Code);
            }
        }
    }
}
