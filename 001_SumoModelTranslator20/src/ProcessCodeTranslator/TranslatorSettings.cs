/*
 * Groups the objects a translator works with: root unit, mediator, model source, functions,
 * constants and parameters. Because this is a struct, copies share the same lists and
 * dictionaries.
 */
using System.Collections.Generic;
using ProcessCodeReader;
using ProcessCodeLexer;
using SumoModelTranslator20;

namespace ProcessCodeTranslator
{
    public struct TranslatorSettings
    {
        public ProcessUnit Root;
        public SMTMediator Mediator;
        public ExpansionSource ModelController;
        public List<FunctionDefinition> Functions;
        public IList<CPPFunction> PureFunctions;
        public IList<SumoCode> Constants;
        public IList<SumoCode> SysParameters; 
        public HashSet<string> ModifiedParameters; // copy from enumerable
        public Dictionary<string, List<FunctionDefinition>> ModelFunctions;

    }
}
