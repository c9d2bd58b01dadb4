/*
 * Holds the code parts of one namespace owner: assignment blocks, array tables, if blocks, C++
 * snippets and NR blocks, each in a ParentedList owned by this container. Items reach the
 * namespace through this container, which passes GetNamespace and the container lookups on to its
 * own Parent. FillIntegratedModelCode hands everything to a ModelCodeContainer in a fixed order:
 * assignments, array tables, if blocks, C++ code, then NR blocks. Two helpers look for assignments
 * to equPAR symbols.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20 {
    [ComVisible(false)]
    public class CodeContainer : INamespaceProvider, IModelCodeProvider {
        private ParentedList<CodeArrayTable> _arrayTables;
        private ParentedList<IfBlock> _ifBlocks;
        private ParentedList<NRBlock> _NRBlocks;

        private ParentedList<CppCode> _cppCodes;

        public CodeContainer()
        {
            // AssignmentBlocks has a plain auto-property setter, so a list assigned later keeps
            // its own Parent. The other four setters, by contrast, re-point the new list to this
            // container.
            AssignmentBlocks = new ParentedList<AssignmentBlock>(this);
            _arrayTables = new ParentedList<CodeArrayTable>(this);
            _ifBlocks = new ParentedList<IfBlock>(this);
            _cppCodes = new ParentedList<CppCode>(this);
            _NRBlocks = new ParentedList<NRBlock>(this);
        }

        public ParentedList<AssignmentBlock> AssignmentBlocks { get; set; }

        public ParentedList<CodeArrayTable> ArrayTables
        {
            get
            {
                return _arrayTables;
            }
            set
            {
                _arrayTables = value;
                _arrayTables.Parent = this;
            }
        }

        public ParentedList<IfBlock> IfBlocks
        {
            get
            {
                return _ifBlocks;
            }
            set
            {
                _ifBlocks = value;
                _ifBlocks.Parent = this;
            }
        }

        public ParentedList<NRBlock> NRBlocks
        {
            get
            {
                return _NRBlocks;
            }
            set
            {
                _NRBlocks = value;
                _NRBlocks.Parent = this;
            }
        }

        public ParentedList<CppCode> CppCodes
        {
            get
            {
                return _cppCodes;
            }
            set
            {
                _cppCodes = value;
                _cppCodes.Parent = this;
            }
        }

        #region INamespaceProvider

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace() {
            return this.Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel() {
            return this.Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit() {
            return this.Parent.GetContainerProcessUnit();
        }

        #endregion INamespaceProvider

        #region IModelCodeProvider

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer) {
            foreach (AssignmentBlock assignBlock in AssignmentBlocks)
            {
                assignBlock.FillIntegratedModelCode(ref codeContainer);
            }

            foreach (CodeArrayTable arrayTable in ArrayTables)
            {
                arrayTable.FillIntegratedModelCode(ref codeContainer);
            }

            foreach (IfBlock ifBlock in IfBlocks)
            {
                ifBlock.FillIntegratedModelCode(ref codeContainer);
            }

            foreach (CppCode cppCode in CppCodes)
            {
                // C++ snippets have no fill step of their own; each one is added directly at its
                // own block and section.
                codeContainer.Add(cppCode.CodeLocation.Block, cppCode.CodeLocation.Section, cppCode);
            }

            foreach (NRBlock nr in NRBlocks)
            {
                nr.FillIntegratedModelCode(ref codeContainer);
            }
        }

        #endregion IModelCodeProvider

        internal IEnumerable<ISortableModelCode> GetModelCode(string id) {
            return new List<ISortableModelCode>();
        }

        internal bool ContainsequPAR() {
            // True when some assignment in any block has the symbol "equPAR" exactly.
            return AssignmentBlocks.Any(ab => ab.Assignments.Any(a => a.Symbol.Equals("equPAR")));
        }

        internal IList<string> ContainsPortequPAR() {
            IList<string> result = new List<string>();
            foreach (AssignmentBlock ab in AssignmentBlocks) {
                // Symbols that end in "equPAR" without being exactly it, such as "XequPAR", are
                // mapped to a port by Common.GetPortForequPAR. Each match adds one entry, and
                // duplicates are kept.
                ab.Assignments.Where(a => a.Symbol.EndsWith("equPAR") && !a.Symbol.Equals("equPAR")).ToList().ForEach(x => result.Add(Common.GetPortForequPAR(x.Symbol)));
            }
            return result;
        }
    }
}
