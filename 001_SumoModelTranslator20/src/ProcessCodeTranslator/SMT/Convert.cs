/*
 * Turns grouped SumoCode records into model code entries in the plant's model code container and
 * returns how many lines it emitted. ToModelCode walks each group, collects its records by table
 * name and then by their $info text. extract_multi_codelocations parses that text into the shared
 * codeLocs buffer, and convert_code_lines then emits the table once per location, choosing a
 * handler by the table's $type: arrays, if blocks, C++ code, unsorted blocks, solver configuration
 * or plain lines. The local functions share container, codeLocs, codeLinesByTableName and
 * codeLineCount, so codeLocs must be filled before each convert_code_lines call.
 */
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using SumoModelTranslator20;
using SumoModelTranslator20.Interfaces;
using SumoModelTranslator20.Utilities;
using Utl;
using ProcessCodeLexer;
using ProcessCodeTranslator.SMT;

namespace ProcessCodeTranslator.SMT
{
    /// <summary>
    /// Holds only ToModelCode; its helpers are local functions so they can share its variables
    /// without passing them around.
    /// </summary>
    internal static class Convert
    {
        #region conversion

        /// <summary>
        /// Buffer of parsed code locations where entry k pairs Blocks[k] with Sections[k]; only the
        /// first Count entries are valid for the $info text last parsed.
        /// </summary>
        private struct CodeLocations
        {
            public string[] Blocks;
            public string[] Sections;
            public int Count;
        }   // struct CodeLocations 

        internal static int ToModelCode(GroupedList<SumoCode> sumoCode, IntegratedModel plant)
        {
            var container = plant.ModelCodeContainer;
            var codeLinesByTableName = new Dictionary<string, List<SumoCode>>();
            // One buffer is allocated per call and reused for every table; its arrays hold at most
            // 10 locations, and extract_multi_codelocations resets Count before each fill.
            var codeLocs = new CodeLocations { Blocks = new string[10], Sections = new string[10] };
            // Grows by a table's line count for each code location it is emitted to, so a 3-line
            // table with 2 locations adds 6.
            int codeLineCount = 0;

            // Reorders the sub-blocks of a partial if block root into one chain: the first
            // sub-block stays as the leading if, each later "if" sub-block is renamed to "else
            // if", and only the first else is kept. Example: children [if A, else, if B, else]
            // become [if A, else if B, else]. Each further else must assign the same left-hand
            // names and right-hand texts as the first, compared as concatenated strings, or a
            // GUIFriendlyException is thrown. Children that are not ModelCodeBlocks are not put
            // back after the clear.
            void merge_partial_ifblocks(ModelCodeBlock partials_)
            {
                ISortableModelCode first = null;
                ISortableModelCode first_else = null;
                List<ISortableModelCode> first_else_ifs = new List<ISortableModelCode> ();


                string first_else_lhs = "";
                string first_else_rhs = "";

                // Only ModelCodeBlock children are visited; each is expected to carry an
                // IfSubBlockSurrounder whose KeyWord tells a branch start from an else.
                foreach (var mcb in partials_.ModelCodes.OfType<ModelCodeBlock>())
                {
                    var surr = mcb.CodeSurrounder as IfSubBlockSurrounder;
                    if (first == null)
                    {
                        first = mcb;
                    }
                    else if (surr.KeyWord == "if")
                    {
                        surr.KeyWord = "else if";
                        first_else_ifs.Add(mcb);
                    }
                    else
                    { // else

                        // The first else becomes the reference: its assignments are flattened into
                        // one LHS string and one RHS string for comparison with later else
                        // branches.
                        if (first_else == null)
                        {
                            first_else = mcb;
                            // get else text
                            foreach (ModelCode code in (first_else as ModelCodeBlock).ModelCodes.OfType<ModelCode>())
                            {
                                first_else_lhs += code.LeftHandSide.TypedId.CPPVariableName;
                                first_else_rhs += code.RightHandSide.RightHandSideString;
                            }
                        }
                        else
                        {
                            var temp_mcb = mcb;
                            string current_lhs = "";
                            string current_rhs = "";
                            foreach (ModelCode code in temp_mcb.ModelCodes.OfType<ModelCode>())
                            {
                                current_lhs += code.LeftHandSide.TypedId.CPPVariableName;
                                current_rhs += code.RightHandSide.RightHandSideString;
                            }
                            // Matching else branches are dropped without notice because the first
                            // one is re-added; only a difference in names or expressions fails the
                            // conversion.
                            if (first_else_lhs != current_lhs || first_else_rhs != current_rhs)
                            {
                                throw new GUIFriendlyException("Partial if blocks should have the same else branches.", "@ERROR_SMT_UNKNOWNTABLETYPE", ExceptionSource.ProcessCode);
                            }
                        }
                    }
                }
                // The root is rebuilt in if, else-if, else order; if no else sub-block was seen,
                // first_else is null and no else entry is added.
                partials_.ModelCodes.Clear();
                partials_.ModelCodes.Add(first);

                foreach (var mcb in first_else_ifs)
                {
                    partials_.ModelCodes.Add(mcb);
                }

                if (first_else != null)
                {
                    partials_.ModelCodes.Add(first_else);
                }
            }


            // Takes the section name from the $ns namespace: the text between the second "__" and
            // the last two characters. For "Plant__Unit__Pipe2__" the second "__" starts at 11, so
            // the result is the 5 characters "Pipe2"; for "Plant__Unit__", which ends right after
            // that marker, the result is "1".
            string extract_Equ_section(SumoCode cl)
            {
                string raw = cl.GetProperty("$ns");
                int topskip = "__".Length;
                int startix = raw.IndexOf("__");
                // The search starts past the first marker, so startix lands on the second "__".
                startix = raw.IndexOf("__", startix + topskip);
                return (raw.Length == startix + topskip)
                    ? "1"
                    : raw.Substring(startix + topskip, raw.Length - startix - 2 * topskip); ;
            }


            // Adjusts a line's section by block and type. Equilibrium takes $pipe, or $pu when no
            // pipe is set. Event returns at once with the plantwide namespace prefix, or $ns when
            // that prefix is empty, put before the section. For any other block, a
            // SolverConfiguration line takes its section from Symbol with array notation
            // characters trimmed, unless its Rule has a part starting with "Section", in which
            // case $ns plus the regex match from that part is used.
            string decorate_section(SumoCode cl, string block_, string section_)
            {
                if (block_ == "Equilibrium")
                {
                    var pu = cl.GetProperty("$pu");
                    var pipe = cl.GetProperty("$pipe");
                    section_ = string.IsNullOrEmpty(pipe) ? pu : pipe; // for stiffness identifier
                }
                else if (block_ == "Event") // for event it can be namespace prefixed.
                {
                    var prefix = cl.GetProperty(ProcessCodeTranslator.Constants.Translation.PlantwideNamespace);
                    // Returning here means Event lines never reach the SolverConfiguration
                    // handling below.
                    if (!string.IsNullOrEmpty(prefix)) return  prefix + section_;
                    return cl.GetProperty("$ns") + section_;
                }
    
                // for algebraic loop config, section comes from Symbol, or from the Section argument of the Rule when given
                if (cl.GetProperty("$type") == "SolverConfiguration")
                {
                    section_ =  cl.GetProperty("Symbol").Trim(ProcessCodeLexer.Constants.Expansion.ArrayNotationChars);
                    var rule = cl.GetProperty("Rule");
                    if (!string.IsNullOrEmpty(rule))
                    {
                        var r = new Rule(rule, null, null);
                        var positionArg = r.Parts.FirstOrDefault(p => p.StartsWith("Section"));
                        if (!string.IsNullOrEmpty(positionArg))
                        {
                            section_ = cl.GetProperty("$ns") + SourceCodeExtension.RegexArg.Match(positionArg).Value;
                        }
                    }
                }
                return section_;
            }

            // Returns an EventCall model code when the line's Rule text contains "Call" anywhere,
            // and null otherwise; callers take null as the signal to build ordinary model code.
            ISortableModelCode to_event_call(SumoCode code_line, string block_, string section_)
            {
                var rule = code_line.GetProperty("Rule");
                if (!string.IsNullOrEmpty(rule) && rule.Contains("Call"))
                {
                    return new EventCall
                    {
                        Symbol = code_line.GetProperty("Symbol"),
                        Expression = code_line.GetProperty("Expression"),
                        Block = block_,
                        Section = section_
                    }.ToModelCode();
                }
                return null;
            }

            // Fills codeLocs from a table's $info text. With "Codelocation(" present, entries end
            // at ';' or ')', and inside an entry a ',' separates block from section; an entry
            // without a comma gets section "1". Example: "Codelocation(Equilibrium, 2; Event)"
            // gives (Equilibrium, 2) and (Event, 1). Without that marker, including for empty
            // info, the single location LoadBlock/setvalues is used.
            void extract_multi_codelocations(string tableInfo)
            {
                codeLocs.Count = 0;
                if (tableInfo.Contains("Codelocation("))
                {
                    string block = null;
                    int len = tableInfo.Length;
                    int i, bi = 0;
                    // Block text starts after the first '(' in the string; each ';' or ')' then
                    // moves the start past itself for the next entry.
                    int sec_start = tableInfo.IndexOf('(') + 1;

                    for (i = 0; i < len; i++)
                    {
                        string cur_sec = "1";              
                        char cur_char = tableInfo[i];
                        // A comma ends the block name and marks where the section text begins.
                        if (cur_char == ',')
                        {
                            bi = i + 1;
                            block = tableInfo.Substring(sec_start, i - sec_start).Trim();
                        }
                        else if (cur_char == ';' || cur_char == ')')
                        {
                            // bi above zero means a comma was seen in this entry, so the text
                            // after it is the section; bi is reset for the next entry.
                            if (bi > 0)
                            {
                                cur_sec = tableInfo.Substring(bi, i - bi).Trim();
                                bi = 0;
                            }
                            else
                            {
                                block = tableInfo.Substring(sec_start, i - sec_start).Trim();
                            }
                            if (block != null)
                            {
                                codeLocs.Blocks[codeLocs.Count] = block;
                                codeLocs.Sections[codeLocs.Count] = cur_sec;
                                codeLocs.Count++;
                            }
                            // Resetting after every separator keeps the next entry from reusing
                            // this entry's block.
                            sec_start = i + 1;
                            block = null;
                        }
                    }
                }
                else
                {
                    // Count was just reset to 0, so this is the only entry.
                    codeLocs.Blocks[codeLocs.Count] = "LoadBlock";
                    codeLocs.Sections[codeLocs.Count] = "setvalues";
                    codeLocs.Count++;
                }

            }

            // Appends a line to its table's list, creating the list the first time a name is seen.
            void add_table_codeline(string key, SumoCode codeLine)
            {
                if (!codeLinesByTableName.ContainsKey(key))
                {
                    codeLinesByTableName[key] = new List<SumoCode>();
                }
                codeLinesByTableName[key].Add(codeLine);
            }

            // For a line with $role "dim", registers its Symbol as a dimension on the integrated
            // model and returns true. The value is Default, or Expression when Default is empty.
            // Other lines are left alone and return false.
            bool add_dimension(SumoCode cl)
            {
                if (cl.GetProperty("$role") == "dim")
                {
                    var def = cl.GetProperty("Default");
                    if (string.IsNullOrEmpty(def))
                    {
                        def = cl.GetProperty("Expression");
                    }
                    container.IntegratedModel.AddDimension(cl.GetProperty("Symbol"), def);
                    return true; 
                }
                return false;
            }
                
            // Builds one model code for a line: an event call when the Rule asks for one,
            // otherwise regular model code. In Equilibrium the decorated pipe or process unit
            // section survives only for event calls, because regular code replaces it with the
            // section from extract_Equ_section.
            ISortableModelCode create_one_modelcode(SumoCode cl, string block, string section)
            {
                section = decorate_section(cl, block, section);
                ISortableModelCode m_code = to_event_call(cl, block, section);
                if (m_code ==  null)
                {
                    if (block == "Equilibrium") section = extract_Equ_section(cl);
                    m_code = cl.ToModelCode(block, section);
                }

                // add_dimension runs first in the condition, so dimension lines are registered
                // even when the result is not a ModelCode; ModelCode results are also marked as
                // parameter role.
                if (add_dimension(cl) && m_code is ModelCode)
                {
                    (m_code as ModelCode).IsParamRole = true;
                }
                return m_code;
            }



            // Emits one table, already grouped by $info, once for each location in codeLocs. The
            // first line's $type decides the handling for every line, and a null type is handled
            // the same way as an unknown one.
            void convert_code_lines(List<SumoCode> codeLines)
            {
                // codeLines is never empty here, since a list is only created when a line is added
                // to it.
                string tableType = codeLines[0].GetProperty("$type");

                for (int i = 0; i < codeLocs.Count; i++)
                {
                    // Counted once per location, before the handler is chosen, whatever the table
                    // type.
                    codeLineCount = codeLineCount + codeLines.Count;

                    string block_ = codeLocs.Blocks[i];
                    string section_ = codeLocs.Sections[i];
                    if (tableType != null)
                    {
                        switch (tableType)
                        {
                            case "Array":
                                {
                                    foreach (SumoCode cl in codeLines)
                                    {
                                        // Array lines skip create_one_modelcode, so no event call
                                        // or dimension handling applies; only the section is
                                        // decorated.
                                        string positionDecorated = decorate_section(cl, block_, section_);
                                        container.Add(cl.ToArrayModelCode(block_, positionDecorated));
                                    }
                                    break;
                                }
                                case "Partial if block":
                                {
                                    // A partial if block is built like an if block, then its
                                    // top-level branches are merged into a single if / else-if /
                                    // else chain.
                                    var root = process_ifblock(codeLines, block_, section_);
                                    merge_partial_ifblocks(root);
                                    break;
                                }
                                case "if block":
                                {
                                    process_ifblock(codeLines, block_, section_);
                                    break;
                                }
                            case "C++ Code":
                                {
                                        process_cpp_code(codeLines, block_, section_);
                                        break;
                                }
                            case "Unsorted":
                                {
                                    // Each line goes through create_one_modelcode, so event calls
                                    // and dimensions are handled, and the results are collected in
                                    // input order into one block at this location.
                                    List<ISortableModelCode> code_ls = new List<ISortableModelCode>();
                                    foreach (var kv in codeLines)
                                    {
                                        code_ls.Add(create_one_modelcode(kv,block_, section_ ));
                                    }
                                    var mcb = new ModelCodeBlock(code_ls, null, new EmptyParent(null))
                                        {
                                            CodeLocation = new CodeLocation(block_, section_),
                                            SortingMode = SortingMode.NoSort
                                        };

                                    container.Add(mcb);

                                    break;
                                    }
                            case "SolverConfiguration":
                                {

                                    foreach (var kv in codeLines)
                                    {
                                        // The model code gets the undecorated section, while the
                                        // algebraic loop configuration gets the decorated one from
                                        // Symbol or Rule, so the two can differ for the same line.
                                        ISortableModelCode s_code = kv.ToModelCode(block_, section_);
                                        container.Add(s_code);
                                        add_dimension(kv);
                                        string positionDecorated = decorate_section(kv, block_, section_);

                                        container.AddAlgebraicLoopConfig(
                                            s_code, 
                                            new AlgebraicLoopConfiguration.ConfigurationData
                                            {
                                                SectionName = positionDecorated,
                                                Target = kv.GetAlgebraicLoopTarget(),
                                                Value = kv.GetProperty("Value"),
                                                Minimum = kv.GetProperty("Minimum"),
                                                Maximum = kv.GetProperty("Maximum")
                                            });
                                    }
                                    break;
                                }
                            default:
                                {
                                    process_default(codeLines, block_, section_);
                                        break;
                                }
                        }
                          
                    }
                    else
                    {
                        process_default(codeLines, block_, section_);
                    }
                }
            }

            // Converts lines one at a time. Newton-Raphson lines are only accepted in Equilibrium;
            // other types go through create_one_modelcode.
            void process_default(List<SumoCode> codeLines, string block, string section)
            {
                foreach (var cl in codeLines)
                {
                    if (cl.GetProperty("$type") == "Newton-Raphson")
                    {
                        if (block == "Equilibrium")
                        {
                            List<ISortableModelCode> zerotimeSection = null;
                            {
                                Dictionary<string, List<ISortableModelCode>> zeroTimeBlock;
                                // Looks up the existing ZeroTime block and its section "1"; when
                                // either is missing, zerotimeSection stays null and no match is
                                // searched.
                                if (container.ModelCodeCont.TryGetValue("ZeroTime", out zeroTimeBlock))
                                {
                                    zeroTimeBlock.TryGetValue("1", out zerotimeSection);
                                }
                            }

                            // The Newton-Raphson entry is placed at ZeroTime section "1", not at
                            // Equilibrium, and is tied to Equilibrium only through the solver
                            // configuration below.
                            ISortableModelCode root = cl.ToModelCode("ZeroTime", "1");
                            string symbol = root.GetLHSsymbol();
                            if (!string.IsNullOrEmpty(symbol))
                            {
                                // A ZeroTime entry with the same left-hand symbol gives its
                                // right-hand side to the new entry, so the value already assigned
                                // there carries over.
                                ISortableModelCode hit = zerotimeSection?.FirstOrDefault(pf => pf.GetLHSsymbol() == symbol);
                                if (hit != null)
                                {
                                    if (root is ModelCode)
                                    {
                                        (root as ModelCode).RightHandSide = new RightHandSide(((hit as ModelCode).RightHandSide.CPPRightHandSide));
                                    }
                                    else if (!string.IsNullOrEmpty(cl.GetProperty("$[]")))
                                    {
                                        // For a block root, copying happens only when the line's
                                        // $[] property is set, and only the first child of each
                                        // block is used.
                                        var ba = (ModelCode)(root as ModelCodeBlock).ModelCodes.First();
                                        var hitta = (ModelCode)((hit as ModelCodeBlock).ModelCodes.First());
                                        ba.RightHandSide = new RightHandSide(hitta.RightHandSide.CPPRightHandSide);
                                    }
                                    // The matched entry is removed even when no right-hand side
                                    // was copied, so it no longer appears in the ZeroTime section.
                                    zerotimeSection.Remove(hit);    // remove from ZeroTime
                                }
                            }
                            container.Add(root);

                            // The solver configuration is keyed by Equilibrium and the section
                            // taken from $ns, for example "Pipe2" for "Plant__Unit__Pipe2__".
                            section = extract_Equ_section(cl);
                            container.AddToSolverConfiguration(block, section, root, cl.GetAlgebraicLoopTarget());
                        }
                        else
                        {
                            // A Newton-Raphson line outside Equilibrium is reported as an unknown
                            // table type, with the type name stored in the exception data.
                            throw new GUIFriendlyException("Unknown table type ", "@ERROR_SMT_UNKNOWNTABLETYPE", ExceptionSource.ProcessCode)
                            {
                                Data = { [ExDataKey.Code] = "Newton-Raphson" }
                            };
                        }
                    }
                    else
                    {
                        container.Add(create_one_modelcode(cl, block, section));
                    }
                }
            }

            // Builds a nested if structure from lines in order and adds its root to the container.
            // A line with a non-empty property whose name contains "Operator" opens a sub-block;
            // other lines go into the sub-block opened most recently. IfSubBlockSurrounder levels
            // decide nesting: a deeper level adds an unconditioned wrapper block inside the
            // current sub-block, so each sub-block's parent is either the root or such a wrapper.
            ModelCodeBlock process_ifblock(List<SumoCode> codeLines, string block, string section)
            {
                // For Event, the section is prefixed once with the $ns of the first line whose
                // Rule contains "Call", so every code line in the block shares that section.
                if (block == "Event")
                {
                    foreach (var code in codeLines)
                    {
                        string rule = code.GetProperty("Rule");
                        if (!string.IsNullOrEmpty(rule) && rule.Contains("Call"))
                        {
                            section = code.GetProperty("$ns") + section;
                            break;
                        }
                    }
                }
                ModelCodeBlock currentContainer = new ModelCodeBlock(new List<ISortableModelCode>(), null, new EmptyParent(null)) 
                    { CodeLocation = new CodeLocation(block, section) };
                ModelCodeBlock parentContainer = currentContainer;
                parentContainer.SortingMode = SortingMode.IfBlock;
                foreach (SumoCode cl in codeLines)
                {
                    // The first property name containing "Operator" that has a value marks a
                    // branch line; that name and value, plus Condition, build the surrounder.
                    var hit = cl.PropertyNames.FirstOrDefault(pn => pn.Contains("Operator") && !string.IsNullOrEmpty(cl.GetProperty(pn)));
                    if (hit != null)    // if block, if block could be empty.
                    {
                        IfSubBlockSurrounder surr = new IfSubBlockSurrounder(hit, cl.GetProperty(hit), cl.GetProperty("Condition"));
                        EmptyParent mp = new EmptyParent(cl.GetProperty("$ns"));
                        var subrootContainer = new ModelCodeBlock(new List<ISortableModelCode>(), surr, mp);
                        // Only the root and wrapper blocks lack a surrounder while the loop runs,
                        // so the new sub-block goes straight under the current container.
                        if (currentContainer.CodeSurrounder == null)
                        {
                            subrootContainer.Parent = currentContainer;
                        }
                        else if (surr.Level == currentContainer.CodeSurrounder.Level)
                        {
                            subrootContainer.Parent = currentContainer.Parent;
                        }
                        else if (surr.Level > currentContainer.CodeSurrounder.Level)
                        {
                            // A wrapper holds the branches of one deeper level, and its parent is
                            // the sub-block that encloses them.
                            var subContainerFake = new ModelCodeBlock(new List<ISortableModelCode>(), null, currentContainer) { CodeLocation = new CodeLocation(block, section) };
                            subContainerFake.SortingMode = SortingMode.IfBlock;
                            currentContainer.ModelCodes.Add(subContainerFake);
                            currentContainer = subContainerFake;
                            subrootContainer.Parent = currentContainer;
                        }
                        else
                        {
                            // Each Parent.Parent step goes from a sub-block through its wrapper to
                            // the enclosing sub-block, one level up. Example: with the current
                            // sub-block at level 3 and the new one at level 1, two steps reach the
                            // level-1 sub-block, and the new block joins that block's parent as a
                            // sibling.
                            ModelCodeBlock upPointer = currentContainer;
                            for (int i = currentContainer.CodeSurrounder.Level - surr.Level; i > 0; i-- )
                            {
                                upPointer = upPointer.Parent.Parent as ModelCodeBlock;
                            }
                            subrootContainer.Parent = upPointer.Parent;
                        }
                        (subrootContainer.Parent as ModelCodeBlock).ModelCodes.Add(subrootContainer);
                        // The new sub-block becomes current, so the code lines and level
                        // comparisons that follow use it.
                        currentContainer = subrootContainer;
                    }
                    else
                    {
                        ISortableModelCode event_call = to_event_call(cl, block, section);
                        if (event_call == null)
                        {
                            event_call = cl.ToModelCode(block, section);
                        }
                        currentContainer.ModelCodes.Add(event_call);
                    }
                }

                // The root's surrounder is set only after the loop; setting it earlier would send
                // the first sub-block past the null-surrounder branch above.
                parentContainer.CodeSurrounder = new IfBlockSurrounder();
                // The first line is kept as UserInfo; it is null when codeLines is empty.
                parentContainer.UserInfo = codeLines.FirstOrDefault();
                container.Add(parentContainer);
                return parentContainer;
            }

            // Joins each line's Expression into one C++ code text at the location. Declared Inputs
            // and Outputs are registered as typed identifiers, with the role taken from the line
            // or, when it is undefined, from the block.
            void process_cpp_code(List<SumoCode> codeLines, string block, string section)
            {
                var root = new CppCode();
                root.CodeLocation = new CodeLocation(block, section);

                string plantwide_nsp = "";
                // The builder comes from a cache and is handed back by GetStringAndRelease below,
                // so it must not be used after that call.
                var builder = SumoStringBuilderCache.Acquire(16);
                foreach (var code in codeLines)
                {
                    builder.AppendLine(code.GetProperty("Expression"));
                    string inputText = code.GetProperty("Inputs");
                    if (!string.IsNullOrEmpty(inputText))
                    {
                        Rule rule = new Rule(code.GetProperty("Rule"), null, null);
                        var variableRole = code.GetVariableRole();
                        if  (variableRole == VariableRole.Undefined)
                        {
                            variableRole = SumoCodeExtension.GetVariableRoleByBlock(block);
                        }
                        // Overwritten for each input or output, so the $ns of the last such line
                        // is the one put into the code text below.
                        plantwide_nsp = code.GetProperty("$ns");
                        root.AddInput(new TypedIdentifier(inputText, rule.Parts.ToList(), new EmptyParent(plantwide_nsp),
                            variableRole, code.GetProperty("Unit")));
                    }
                    string outputText = code.GetProperty("Outputs");
                    if (!string.IsNullOrEmpty(outputText))
                    {
                        Rule rule = new Rule(code.GetProperty("Rule"), null, null);
                        var variableRole = code.GetVariableRole();
                        if (variableRole == VariableRole.Undefined)
                        {
                            variableRole = SumoCodeExtension.GetVariableRoleByBlock(block);
                        }
                        plantwide_nsp = code.GetProperty("$ns");
                        root.AddOutput(new TypedIdentifier(outputText, rule.Parts.ToList(), new EmptyParent(plantwide_nsp),
                             variableRole, code.GetProperty("Unit")));
                    }
                }

                string code_text = SumoStringBuilderCache.GetStringAndRelease(builder);
                // Each "NAMESPACE__" in the code text is replaced by that namespace; with no
                // inputs or outputs it is replaced by the empty string.
                code_text = code_text.Replace("NAMESPACE__", plantwide_nsp);
                root.Code = code_text;
                container.Add(root);
            }
            


            // Table names of the current group in first-seen order; lines with OverwrittenParam
            // set are skipped and so never start a table.
            List<string> tableNameNotOverwrittenParameterTable = new List<string>();
            foreach (string ns in sumoCode.GroupNames)
            {
                // Cancelling returns 0 instead of the partial count and leaves the remaining
                // groups unconverted.
                if (plant.IsXmlGenerationCanceled) return 0;

                var unitRecords = sumoCode.GetRange(ns);
                try
                {
                    tableNameNotOverwrittenParameterTable.Clear();
                    foreach (SumoCode v in unitRecords)
                    {
                        if (string.IsNullOrEmpty(v.GetProperty(ProcessCodeTranslator.Constants.Translation.OverwrittenParam)))
                        {
                            string tableName = v.GetProperty("$name");
                            if (string.IsNullOrEmpty(tableName))
                            {
                                tableName = v.GetProperty("$ns");
                            }

                            // ContainsKey is checked before the add below, so each name enters the
                            // ordering list once.
                            if (!codeLinesByTableName.ContainsKey(tableName))
                            {
                                tableNameNotOverwrittenParameterTable.Add(tableName);
                            }
                            add_table_codeline(tableName, v);
                        }
                    }

                    // convert tables one by one
                    foreach (var tableName in tableNameNotOverwrittenParameterTable)
                    {
                        var codeLines = codeLinesByTableName[tableName];
                        if (codeLines.Any())
                        {
                            // A table's lines are split by their $info text so that lines with
                            // different code locations are emitted separately; a missing $info
                            // counts as "".
                            var otherInfosGroupedCodeLines = new Dictionary<string, List<SumoCode>>();

                            foreach (var cl in codeLines)
                            {
                                string info = cl.GetProperty("$info") ?? "";

                                if (!otherInfosGroupedCodeLines.ContainsKey(info))
                                    otherInfosGroupedCodeLines[info] = new List<SumoCode>();

                                otherInfosGroupedCodeLines[info].Add(cl);
                            }

                            foreach (var info in otherInfosGroupedCodeLines.Keys)
                            {
                                // extract_multi_codelocations must run right before
                                // convert_code_lines, because both use the shared codeLocs buffer.
                                extract_multi_codelocations(info);
                                convert_code_lines(otherInfosGroupedCodeLines[info]);
                            }
                        }
                    }

                }
                catch (GUIFriendlyException ge)
                {
                    // Tags the exception with the current group name, then rethrows it with its
                    // original stack trace.
                    ge.Data[ExDataKey.ProcessUnit] = ns;
                    throw;
                }

                // Cleared after each group, so equal table names in different groups are converted
                // separately.
                codeLinesByTableName.Clear();
                // update progress of the subtask "converting code"
                EventAggregator.Instance.Publish(new ProcessCodeTranslator.Events.ModelCodeCreateEvent());
            }

            // The sum over all tables of line count times location count.
            return codeLineCount;
        }

        #endregion conversion
    }


    /// <summary>
    /// Namespace provider for the blocks built here; a null or empty namespace becomes "Sumo__",
    /// and no integrated model or process unit is linked.
    /// </summary>
    internal class EmptyParent : INamespaceProvider
    {
        readonly string nameSpace;
        public EmptyParent(string nameSpace)
        {
            this.nameSpace = (string.IsNullOrEmpty(nameSpace)) ? "Sumo__" : nameSpace;
        }
        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return nameSpace;
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return null; ;
        }

        public SumoModelTranslator20.ProcessUnit GetContainerProcessUnit()
        {
            return null; ;
        }
    }   // class EmptyParent


    /// <summary>
    /// Holds the parts of a line whose Rule contains "Call" and turns them into a FunctionCall
    /// wrapping an assignment.
    /// </summary>
    internal class EventCall
    {
        internal EventCall()
        {
        }

        public string Symbol { get; set; }

        public string Expression { get; set; }

        public string Block { get; set; }

        public string Section { get; set; }

        /// <summary>
        /// Builds a SimpleAssignment of Symbol to Expression inside an AssignmentBlock at
        /// Block/Section, then wraps it in a FunctionCall named "call_Event_" plus Symbol. The
        /// right-hand side is passed as the single argument unless it is empty. Example: Symbol
        /// "Pump" with Expression "x__Now" gives call_Event_Pump with no argument, because the
        /// expression is dropped.
        /// </summary>
        internal ISortableModelCode ToModelCode()
        {
            string _expression = Expression.EndsWith("__Now") ? "" : Expression;
            AssignmentBlock mcb = new AssignmentBlock() { CodeLocation = new CodeLocation(Block, Section), Parent = new EmptyParent(null) };
            var lhs =  ForLoopSurrounder.ZeroIndexCorrection(Symbol);
            var rhs =  ForLoopSurrounder.ZeroIndexCorrection(_expression);
            SimpleAssignment mc = new SimpleAssignment(lhs, rhs);
            mc.Parent = mcb;
            var functionName = "call_Event_" + Symbol;
            return new FunctionCall(mc, functionName,
                        string.IsNullOrEmpty(rhs) ? new string[] { } : new string[] { rhs })
            { CodeLocation = mcb.CodeLocation };
        }

    }   // class EventCall

}
