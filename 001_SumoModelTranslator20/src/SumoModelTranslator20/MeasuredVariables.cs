/*
 * Holds the assignment blocks and NR blocks of a measured-variables section and emits their model
 * code. FillIntegratedModelCode writes plain assignment blocks and all NR blocks directly.
 * Kinetic, stoichiometric and equilibrium blocks are written only through InsertModelCode, once
 * per measured assignment that refers to them, as copies specialised by that assignment's rules.
 * GetMeasuredVariables supplies the assignments for that step, and namespace and container queries
 * are passed to Parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SumoModelTranslator20.Interfaces;
using SumoModelTranslator20.Utilities;
using Utl = SumoModelTranslator20.Utilities;

namespace SumoModelTranslator20 {
  /// <summary>
  /// contains:
  /// - assignment blocks for MeasuredVariables section, marked as such,
  ///    modifiable only for Parameters section: modifiable only for parameters that are valid in MeasuredVariables section (like volume)
  /// - nr blocks (by nr entries) for parameters contain also parameters for module's parameter block!
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class MeasuredVariables : INamespaceProvider, IModelCodeProvider {

    /// <summary>
    /// Backing list for NRBlocks; the setter re-parents any list assigned to it to this section.
    /// </summary>
    private ParentedList<NRBlock> _nrBlocks;

    public MeasuredVariables() {
      AssignmentBlocks = new ParentedList<AssignmentBlock>(this);
      _nrBlocks = new ParentedList<NRBlock>(this);
    }

    public ParentedList<NRBlock> NRBlocks
    {
      get
      {
        return _nrBlocks;
      }
      set
      {
        _nrBlocks = value;
        _nrBlocks.Parent = this;
      }
    }

    public CodeLocation CodeLocation { get; set; }

    /// <summary>
    /// Unlike NRBlocks, assigning a new list here doesn't set its Parent.
    /// </summary>
    public ParentedList<AssignmentBlock> AssignmentBlocks { get; set; }


    #region INamespaceProvider members

    public INamespaceProvider Parent { get; set; }
    /// <summary>
    /// All three container queries delegate to Parent, so it must be set before they are called.
    /// </summary>
    public string GetNamespace() {
      return Parent.GetNamespace();
    }

    public IntegratedModel GetContainerIntegratedModel() {
      return Parent.GetContainerIntegratedModel();
    }

    public ProcessUnit GetContainerProcessUnit() {
      return Parent.GetContainerProcessUnit();
    }

    #endregion

    /// <summary>
    /// create internal map of target to parameter and build up model code
    /// </summary>
    public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer) {
      foreach (AssignmentBlock assignmentBlock in AssignmentBlocks) {
        // Kinetic, stoichiometric and equilibrium blocks are skipped here because InsertModelCode
        // writes specialised copies of them instead.
        if(assignmentBlock.Assignments.Type != ParameterType.Kinetic &&
           assignmentBlock.Assignments.Type != ParameterType.Stoichiometric &&
           assignmentBlock.Assignments.Type != ParameterType.Equilibrium) {
          assignmentBlock.FillIntegratedModelCode(ref codeContainer);
        }
      }

      foreach(NRBlock nrb in NRBlocks) {
        nrb.FillIntegratedModelCode(ref codeContainer);
      }
    }

    /// <summary>
    /// Applies the same rules to every assignment block and then to every NR block.
    /// </summary>
    internal void ApplyRules(IList<string> iList) {
      foreach(AssignmentBlock ab in AssignmentBlocks) {
        ab.ApplyRules(iList);
      }

      foreach(NRBlock nrb in NRBlocks) {
        nrb.ApplyRules(iList);
      }
    }

    internal List<SimpleAssignment> GetMeasuredVariables() {
      // Flattens the assignments of all blocks, of every type, into one list.
      var result = from block in AssignmentBlocks
                   from a in block.Assignments
                   select a;
      return result.ToList();
    }

    internal void InsertModelCode(ref ModelCodeContainer codeContainer, SimpleAssignment assignment) {
      // The three marker checks are independent, so a symbol containing several markers emits code
      // for each matching type.
      if (assignment.Symbol.Contains("kinCVAR")) {
        // Each block from GetAssignmentByType holds only assignments that accept rules. It is
        // cloned again, its rules are reset and replaced by the measured assignment's rules, and
        // it is written at that assignment's code location.
        foreach (AssignmentBlock kineticAssignment in GetAssignmentByType(ParameterType.Kinetic)) {
          if (kineticAssignment != null) {
            kineticAssignment.CodeLocation = assignment.CodeLocation;

            if (assignment.Symbol.Contains(".")) {
              AssignmentBlock clone = kineticAssignment.Clone();

              string fullInsertId = Common.GetInsertId(assignment.Symbol);
              clone.ResetRules();
              clone.ApplyRules(assignment.Rules);
              // The insertion string keeps the insert id up to and including its last dot, so
              // "a.b.c" gives "a.b.".
              clone.NamespaceInsertionString = fullInsertId.Substring(
                0,
                fullInsertId.LastIndexOf(".") + 1);

              // dont expand measured variables!
              clone.Assignments.RemoveAll(ass => Common.GetExpansionExempts(assignment.Rules).Contains(ass.Symbol));
              clone.FillIntegratedModelCode(ref codeContainer);
            } else {
              AssignmentBlock clone = kineticAssignment.Clone();
              clone.ResetRules();
              clone.ApplyRules(assignment.Rules);

              // dont expand measured variables!
              clone.Assignments.RemoveAll(ass => Common.GetExpansionExempts(assignment.Rules).Contains(ass.Symbol));
              clone.FillIntegratedModelCode(ref codeContainer);
            }
          }
        }
      }

      if (assignment.Symbol.Contains("equCVAR")) {
        foreach (AssignmentBlock equationAssignment in GetAssignmentByType(ParameterType.Equilibrium)) {
          // Equilibrium blocks without assignments are skipped, and the NR blocks are also moved
          // to the assignment's code location.
          if (equationAssignment != null && equationAssignment.Assignments.Count > 0) {

            equationAssignment.CodeLocation = assignment.CodeLocation;
            NRBlocks.ForEach(b => b.CodeLocation = assignment.CodeLocation);

            // A ".." separates a port's internal name from the rest, so insert id "p1..x" gives
            // port "p1". A port with that internal name must exist on the process unit, and its
            // RenamedTo replaces the equilibrium section name.
            if (assignment.Symbol.Contains("..")) {
              AssignmentBlock clone = equationAssignment.Clone();

              string fullInsertId = Common.GetInsertId(assignment.Symbol);
              clone.ResetRules();
              clone.ApplyRules(assignment.Rules);
              string portInternalName =
                fullInsertId.Substring(
                  0,
                  fullInsertId.LastIndexOf(".."));
              string renamedPort = GetContainerProcessUnit().Ports.FirstOrDefault(pn => pn.InternalName.Equals(portInternalName)).RenamedTo;
              clone.NamespaceInsertionString = portInternalName + "..";
              clone.ReplaceEquSection(renamedPort);

              // dont expand measured variables!
              clone.Assignments.RemoveAll(ass => Common.GetExpansionExempts(assignment.Rules).Contains(ass.Symbol));
              
              clone.FillIntegratedModelCode(ref codeContainer);
            } else {
              AssignmentBlock clone = equationAssignment.Clone();
              clone.ApplyRules(assignment.Rules);
              // Without a port part, the equilibrium section name is replaced by the process
              // unit's C++ name.
              clone.ReplaceEquSection(GetContainerProcessUnit().CPPName);

              // dont expand measured variables!
              clone.Assignments.RemoveAll(ass => Common.GetExpansionExempts(assignment.Rules).Contains(ass.Symbol));
              
              clone.FillIntegratedModelCode(ref codeContainer);
            }
          }
        }
      }
      if (assignment.Symbol.Contains("stoCVAR")) {

        foreach (AssignmentBlock stoichiometricAssignment in GetAssignmentByType(ParameterType.Stoichiometric)) {

          if (stoichiometricAssignment != null) {
            stoichiometricAssignment.CodeLocation = assignment.CodeLocation;

            // Stoichiometric blocks follow the same steps as the kinetic case.
            if (assignment.Symbol.Contains(".")) {
              AssignmentBlock clone = stoichiometricAssignment.Clone();

              string fullInsertId = Common.GetInsertId(assignment.Symbol);
              clone.ResetRules();
              clone.ApplyRules(assignment.Rules);
              clone.NamespaceInsertionString = fullInsertId.Substring(
                0,
                fullInsertId.LastIndexOf(".") + 1);

              // dont expand measured variables!
              clone.Assignments.RemoveAll(ass => Common.GetExpansionExempts(assignment.Rules).Contains(ass.Symbol));
              clone.FillIntegratedModelCode(ref codeContainer);
            } else {
              AssignmentBlock clone = stoichiometricAssignment.Clone();
              clone.ResetRules();
              clone.ApplyRules(assignment.Rules);

              // dont expand measured variables!
              clone.Assignments.RemoveAll(ass => Common.GetExpansionExempts(assignment.Rules).Contains(ass.Symbol));
              clone.FillIntegratedModelCode(ref codeContainer);
            }
          }
        }
      }
    }

    private List<AssignmentBlock> GetAssignmentByType(ParameterType type) {
      List<AssignmentBlock> list = new List<AssignmentBlock>();

      // Each block of the requested type is cloned, and its copy is stripped of assignments that
      // don't accept rules.
      foreach (AssignmentBlock block in AssignmentBlocks.Where(ab => ab.Assignments.Type == type).ToArray()) {
        AssignmentBlock clone = block.Clone();
        clone.Assignments.RemoveAll(a => !a.AcceptsRules());
        list.Add(clone);
      }
      return list;
    }

    internal List<SimpleAssignment> GetMeasuredVariables(ParameterType parameterType) {

      // Collects the entries of all NR blocks; they are added only when equilibrium variables are
      // requested.
      var nrParams = (from nrb in NRBlocks
                      from nr in nrb.NREntries
                      select nr).ToList();

      var result = ((from block in AssignmentBlocks
                     from a in block.Assignments
                     select new { block, a })
                                          .Where(a => a.block.Assignments.Type == parameterType).Select(a => a.a)).ToList();

      if (parameterType == ParameterType.Equilibrium) {
        // For equilibrium, each NR entry is wrapped in a SimpleAssignment that copies its symbol,
        // name, unit, rules and parent, so NR variables are listed alongside the equilibrium
        // assignments.
        result.AddRange(nrParams.Select(nr => new SimpleAssignment(nr.Symbol, "FakeAssignment") { Name = nr.Name, Unit = nr.Unit, Rules = nr.Rules, Parent = nr.Parent }));
      }

      // Both kinds are then filtered down to those that accept rules.
      result.RemoveAll(a => !a.AcceptsRules());
      return result;
    }

    private void CreateAssignmentBlock(AssignmentBlock source) {
      AssignmentBlock clone = source.Clone();
    }
  }
}
