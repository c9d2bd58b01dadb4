/*
 * Holds a group of generated code items together with the target names they belong to. Both lists
 * start empty.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20 {
    [ComVisible(false)]
    public class SolverConfiguration {
        public List<ISortableModelCode> Codes;
        public List<string> Targets;
        public SolverConfiguration() {
            Codes = new List<ISortableModelCode>();
            Targets = new List<string>();
        }
    }
}
