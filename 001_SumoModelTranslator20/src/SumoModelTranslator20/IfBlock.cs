/*
 * Converts a flat, table-like list of if entries, each carrying a Level, into nested code blocks
 * and adds them to the container as one block at this block's location. Each entry's assignments
 * or array code rows become a code block. That block is nested inside the block of the most recent
 * entry one level higher; entries without such an entry become roots. When the output is written,
 * this block writes marker comments and each entry writes its operator, condition and braces
 * around its code.
 */
using System;
using System.Collections.Generic;
using SumoModelTranslator20.Interfaces;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class IfBlock : INamespaceProvider, IModelCodeProvider, ICodeSurrounder, ICodeNestingId, IGroupInfoProvider
    {
        public IfBlock()
        {
            NestingId = string.Empty;
            GroupInfo = string.Empty;
            IfBlockEntries = new ParentedList<IfBlockEntry>(this);
        }

        public string Description { get; set; }

        public CodeLocation CodeLocation { get; set; }

        public ParentedList<IfBlockEntry> IfBlockEntries { get; set; }

        /// <summary>
        /// Requires CodeLocation to be set. RuleBase maps to ExpertKnowledge, DataComm and Final
        /// map to Algebraic, and any other block maps to SystemState.
        /// </summary>
        private VariableRole VarTypeFromCodeLocation()
        {
            switch (CodeLocation.Block)
            {
                case "RuleBase":
                    return VariableRole.ExpertKnowledge;
                case "DataComm":
                case "Final":
                    return VariableRole.Algebraic;
            }
            return VariableRole.SystemState;
        }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            var varType = VarTypeFromCodeLocation();
            var ifNodes = BuildIfNodeTree(varType);
            IList<ISortableModelCode> codes = new List<ISortableModelCode>();
            foreach (var node in ifNodes)
            {
                // Each root's codes go into a fresh block tied to its entry, so that entry
                // surrounds them when the code is written.
                var newNode = new ModelCodeBlock(node.CodeBlock.ModelCodes, node.Entry, node.Entry)
                {
                    CodeLocation = CodeLocation
                };
                codes.Add(newNode);
            }

            var mcBlock = new ModelCodeBlock(codes, this, this)
            {
                CodeLocation = CodeLocation
            };
            codeContainer.Add(CodeLocation.Block, CodeLocation.Section, mcBlock);
        }

        /// <summary>
        /// This function converts one table based if block to a tree based if block.
        /// </summary>
        private List<IfNode> BuildIfNodeTree(VariableRole varType)
        {
            // Example: levels 1, 2, 2, 1 make A a root, put B and C inside A, and make D a root. A
            // level-3 entry directly after a level-1 entry becomes a root, because no level-2
            // group exists yet.
            var rootNodes = new List<IfNode>();

            var entryGroupsByLevel = new Dictionary<int, List<IfNode>>();

            foreach (var entry in IfBlockEntries)
            {
                List<IfNode> entryGroup = null;
                // Leaves entryGroup null when no entry one level up has been seen yet.
                entryGroupsByLevel.TryGetValue(entry.Level - 1, out entryGroup);
                // The most recent entry one level up becomes the parent.
                var parentNode = entryGroup?.Last();

                if (!entryGroupsByLevel.Keys.Contains(entry.Level))
                {
                    entryGroupsByLevel[entry.Level] = new List<IfNode>();
                }

                var currentNode = new IfNode { Entry = entry, CodeBlock = ToModelCodeBlock(entry, varType) };

                if (parentNode == null)
                {
                    rootNodes.Add(currentNode);
                }
                else
                {
                    // The child's block is appended after the parent's own codes, so a nested
                    // branch is written after the parent's assignments.
                    parentNode.CodeBlock.ModelCodes.Add(currentNode.CodeBlock);
                }

                entryGroupsByLevel[entry.Level].Add(currentNode);

            }
            return rootNodes;
        }

        private ModelCodeBlock ToModelCodeBlock(IfBlockEntry entry, VariableRole varType)
        {
            IList<ISortableModelCode> modelCodes = new List<ISortableModelCode>();
            // Plain assignments take precedence; array rows are used only when there are none, and
            // with neither the block is empty.
            if (entry.ConditionalCodes.Any())
            {
                // Every assignment gets the variable role derived from this block's location.
                modelCodes = entry.ConditionalCodes
                    .Select(asign => new ModelCode(new LeftHandSide(asign.Symbol, asign, asign.Rules, asign, varType, asign.Unit),
                        asign.Expression,
                        new CodeLocation(CodeLocation.Block, CodeLocation.Section),
                        this))
                    .ToList<ISortableModelCode>();
            }
            else if (entry.ConditionalArrayCodes.Any())
            {
                modelCodes = CreateArrayModelCodes(entry);
            }

            return new ModelCodeBlock(modelCodes, entry, entry) { CodeLocation = CodeLocation };
        }

        /// <summary>
        /// Builds code array tables from the entry's array rows through ExcelParser, fills them
        /// into a temporary container, and reads back the codes stored at this block's location.
        /// </summary>
        private IList<ISortableModelCode> CreateArrayModelCodes(IfBlockEntry ifBlockEntry)
        {
            var creationContext = new ExcelParser.TableEntityCreateContext();
            creationContext.EntityCodeLocation = new CodeLocation(CodeLocation.Block, CodeLocation.Section);
            creationContext.Parent = this;
            creationContext.EntityRows = ifBlockEntry.ConditionalArrayCodes;
            var modelCodeCont = new ModelCodeContainer(ExcelParser.PlantInstance);
            var arrayTables = ExcelParser.CreateCodeArrayTables(creationContext);
            foreach (var arrayTable in arrayTables)
            {
                arrayTable.FillIntegratedModelCode(ref modelCodeCont);
            }
            return modelCodeCont.ModelCodeCont[CodeLocation.Block][CodeLocation.Section].ToList();
        }

        #region INamespaceProvider Members

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }

        #endregion

        public int Level { get; private set; }

        #region ICodeSurrounder Members

        /// <summary>
        /// Returns a new empty list on every call, so the if block never adds loops.
        /// </summary>
        public IList<LoopExpression> LoopExpressions { get { return new List<LoopExpression>(); } }

        public bool CreateLoopExpressions()
        {
            return true;
        }

        // Surrounded code is written without extra indentation.
        public string Indent() => "";
        public string IndentBody() => "";

        /// <summary>
        /// Wraps the code in "// if block start" and "// if block end" comment lines.
        /// </summary>
        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            strBuilder.Append("// if block start");
            strBuilder.Append("\n");
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append("// if block end");
            strBuilder.Append("\n");
        }

        #endregion

        public string GroupInfo { get; set; }
        public string NestingId { get; set; }
    }
}
