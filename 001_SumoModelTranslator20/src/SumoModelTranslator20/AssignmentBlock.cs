/*
 * Groups SimpleAssignments that share one CodeLocation and passes namespace queries up to its
 * Parent. Setting NamespaceInsertionString pushes the value down to the assignments, and
 * FillIntegratedModelCode lets each assignment add itself to the model code container. Before
 * that, it prefixes Event-block sections with the C++ form of the namespace. ApplyRules and
 * ResetRules edit the rule list of every assignment. Clone builds a copy with cloned assignments,
 * each re-parented to the copy.
 */
using ModelCodeSorter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;
using static SumoModelTranslator20.Common;

namespace SumoModelTranslator20 {
    [ComVisible (false)]
    public class AssignmentBlock : INamespaceProvider, IModelCodeProvider {
        private string _namespaceInsertionString;

        public AssignmentBlock() {
            Assignments = new ParentedInfoTypeList<SimpleAssignment>(this);
        }

        public CodeLocation CodeLocation { get; set; }

        public ParentedInfoTypeList<SimpleAssignment> Assignments { get; set; }

        public string NamespaceInsertionString
        {
            get
            {
                return _namespaceInsertionString;
            }
            set
            {
                _namespaceInsertionString = value;
                // Only assignments already in the list receive the value; assignments added after
                // this setter runs keep what they had.
                foreach (SimpleAssignment assignment in Assignments)
                {
                    assignment.NamespaceInsertionString = _namespaceInsertionString;
                }
            }
        }

        public void ReplaceEquSection(string section) {
            // A trailing dot is dropped, so section "Unit1." gives location Equilibrium/Unit1. An
            // empty or null section becomes "1" through the CodeLocation constructor.
            CodeLocation = new CodeLocation("Equilibrium", section.TrimEnd('.'));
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
            if (CodeLocation != null && CodeLocation.Block == "Event") {
                // The section is rewritten on the CodeLocation object itself, which Clone shares
                // with its copies, so every block holding that object sees the prefixed section.
                CodeLocation.Section = StringToCPP(this.GetNamespace() + CodeLocation.Section);
            }
            foreach (SimpleAssignment assignment in Assignments)
            {
                assignment.FillIntegratedModelCode(ref codeContainer);
            }
        }

        #endregion IModelCodeProvider

        internal void ApplyRules(IList<string> iList) {
            foreach (SimpleAssignment sa in Assignments)
            {
                sa.Rules.AddRange(iList);
                // Distinct keeps the first occurrence of each rule, so applying the same list
                // twice adds nothing new.
                sa.Rules = sa.Rules.Distinct().ToList();
            }
        }

        internal void ResetRules() {
            foreach (SimpleAssignment sa in Assignments) {
                sa.Rules.Clear();
            }
        }

        public AssignmentBlock Clone() {
            AssignmentBlock clone = new AssignmentBlock()
            {
                Parent = this.Parent,
                Assignments = { GroupInfo = this.Assignments.GroupInfo },
                CodeLocation = this.CodeLocation,
            };
            // The check reads the clone's location, and the new location is assigned to the
            // clone only, so this instance keeps its own.
            if (clone.CodeLocation != null && clone.CodeLocation.Block == "Equilibrium" && clone.CodeLocation.Section == "1") {
                // Keeps the last segment of the namespace: "Plant.Unit1." trims to "Plant.Unit1",
                // the last dot is at 5, and removing 6 characters leaves "Unit1". With no dot, or
                // a dot only at index 0, the trimmed text is used whole.
                string substr = this.GetNamespace().TrimEnd('.');
                if (substr.LastIndexOf('.') > 0) {
                    substr = substr.Remove(0, substr.LastIndexOf('.') + 1);
                }
                clone.CodeLocation = new CodeLocation("Equilibrium", substr);
            }
            // Each assignment is cloned one by one and then re-parented to the clone. This way
            // namespace lookups from the copies go through the clone, which shares the original's
            // Parent.
            clone.Assignments.AddRange(Assignments.Select(a => a.Clone()));
            foreach (SimpleAssignment assignment in clone.Assignments) {
                assignment.Parent = clone;
            }
            return clone;
        }
    }
}
