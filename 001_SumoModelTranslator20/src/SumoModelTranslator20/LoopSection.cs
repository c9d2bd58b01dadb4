/*
 * Holds one loop in a parent and child hierarchy, together with the code that breaks the loop and
 * the breaker's value and range.
 */
using System.Collections.Generic;
using SumoModelTranslator20.Interfaces;
using static SumoModelTranslator20.Utilities.AlgebraicLoopConfiguration;

namespace SumoModelTranslator20 {
  [System.Runtime.InteropServices.ComVisible(false)]
  public class LoopSection {
    public LoopSection() {
      ChildLoops = new List<LoopSection>();
      AllInheritantLoops = new List<LoopSection>();
      // These defaults apply when no configuration section is given: a named default value and the
      // range 0 to 1e+30.
      LoopBreakerValue = "Sumo__LoopBreakerDefault";
      LoopBreakerMinValue = "0";
      LoopBreakerMaxValue = "1e+30";
    }

    public string LoopID { get; set; }

    public LoopSection ParentLoop { get; set; }

    public IList<LoopSection> ChildLoops { get; private set; }

    public ISortableModelCode LoopBreaker { get; set; }

    public IList<LoopSection> AllInheritantLoops { get; private set; }

    public bool UserDefined { get; set; }

    public string Target { get; set; }

    public string LoopBreakerValue { get; set; }

    public string LoopBreakerMinValue { get; set; }

    public string LoopBreakerMaxValue { get; set; }

    public void Init(ConfigurationData loopConfig) {
      // A configuration with a non-null SectionName marks the loop as user defined and replaces
      // target, value, minimum and maximum. Otherwise the defaults stay and Target is left
      // untouched.
      UserDefined = loopConfig.SectionName != null;
      if (UserDefined) {
        Target = loopConfig.Target;
        LoopBreakerValue = loopConfig.Value;
        LoopBreakerMinValue = loopConfig.Minimum;
        LoopBreakerMaxValue = loopConfig.Maximum;
      }
    }
  }
}
