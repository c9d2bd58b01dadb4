/*
 * Holds the parameters of a model or unit as lists grouped by type and group tag, and decides
 * which of them get value assignments in the generated code. FillIntegratedModelCode emits lists
 * in the normal pass, while ApplyModelSpecificAttributeInheritance emits the lists the process
 * unit marks as not inherited, under model-prefixed names. Both read per-model attribute flags
 * from the containing process unit, and ParameterTypeToInheritPar ties each list type to its flag
 * key. The GetParameters overloads flatten the lists for lookups by symbol, group or type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class Parameters : INamespaceProvider, IModelCodeProvider
    {
        public Parameters()
        {
            ParameterEntries = new List<ParentedInfoTypeList<Parameter>>();
        }
        public List<ParentedInfoTypeList<Parameter>> ParameterEntries { get; set; }

        
        /// <summary>
        /// Undef maps to an empty key, so an Undef list counts as inherited only if the attribute
        /// dictionary has an empty-string key set to true.
        /// </summary>
        private static Dictionary<ParameterType, string> ParameterTypeToInheritPar = new Dictionary<ParameterType, string>
        {
            { ParameterType.Undef,           ""                 },
            { ParameterType.Kinetic,         "InheritkinPAR"   },
            { ParameterType.Equilibrium,     "InheritequPAR"   },
            { ParameterType.Stoichiometric,  "InheritstoPAR"   }
        };

        public INamespaceProvider Parent { get; set; }

        public virtual string GetNamespace()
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

        /// <summary>
        /// Expects Parent to be a Model. Applies only when the process unit is reactive or sits
        /// directly in an IntegratedModel; otherwise it returns without adding code.
        /// </summary>
        public void ApplyModelSpecificAttributeInheritance(ModelCodeContainer codeContainer)
        {
            var model = Parent as Model;
            IDictionary<string, bool> inheritParAttributes = null;
            var processUnit = model.GetContainerProcessUnit();
            bool isProcessUnitReactive = processUnit.Reactive();

            if (processUnit.ModelSpecificAttributes.ContainsKey(model.Name))
            {
                inheritParAttributes = processUnit.ModelSpecificAttributes[model.Name];
                // Without attributes for this model, every list is treated as not inherited.
            }
            if(!isProcessUnitReactive && !(processUnit.Parent is IntegratedModel))
            {
                return;
            }

            // For each list that is not inherited, every parameter is written through
            // FillIntegratedModelCodeAsNotInherited; a Stoichiometric list with InheritstoPAR
            // false is one example.
            foreach (var parameterList in ParameterEntries)
            {
                if (inheritParAttributes == null || !IsInherited(inheritParAttributes, parameterList.Type, isProcessUnitReactive))
                {
                    parameterList.ForEach(p => p.FillIntegratedModelCodeAsNotInherited(codeContainer));
                }
            }
        }

        /// <summary>
        /// A missing flag counts as not inherited. Kinetic lists also need a reactive unit, so
        /// InheritkinPAR true on a non-reactive unit still returns false.
        /// </summary>
        private bool IsInherited(IDictionary<string, bool> inheritParAttributes, ParameterType paramType, bool isProcessUnitReactive)
        {
            var attribute = ParameterTypeToInheritPar[paramType];
            if(inheritParAttributes.ContainsKey(attribute))
            {
                if (paramType == ParameterType.Kinetic)
                {
                    return inheritParAttributes[attribute] && isProcessUnitReactive;
                }
                return inheritParAttributes[attribute];
            }
            return false;
        }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            foreach(var parameterList in ParameterEntries)
            {
                // A list is skipped only when Parent is a Model whose process unit is not reactive
                // and the list's group tag contains "Gujer".
                if (!(Parent is Model) || (Parent as Model).ParentProcessUnit.Reactive() || !parameterList.GroupInfo.Contains("Gujer"))
                {
                    {
                        var model = Parent as Model;
                        bool hasInherit = false;
                        // Under a Model, a typed list emits its parameters only when the matching
                        // Inherit flag exists and is false; a missing or true flag emits nothing
                        // here. For example, a Kinetic list with InheritkinPAR true adds no code.
                        if (parameterList.Type == ParameterType.Kinetic && model != null)
                        {
                            hasInherit = true;
                            if (model.GetContainerProcessUnit().ModelSpecificAttributes.ContainsKey(model.Name) &&
                                model.GetContainerProcessUnit().ModelSpecificAttributes[model.Name].ContainsKey("InheritkinPAR") &&
                                !model.GetContainerProcessUnit().ModelSpecificAttributes[model.Name]["InheritkinPAR"])
                            {
                                foreach (var parameter in parameterList)
                                {
                                    parameter.FillIntegratedModelCode(ref codeContainer);
                                }
                            }
                        }
                        if (parameterList.Type == ParameterType.Equilibrium && model != null)
                        {
                            hasInherit = true;
                            if (model.GetContainerProcessUnit().ModelSpecificAttributes.ContainsKey(model.Name) &&
                                model.GetContainerProcessUnit().ModelSpecificAttributes[model.Name].ContainsKey("InheritequPAR") &&
                                !model.GetContainerProcessUnit().ModelSpecificAttributes[model.Name]["InheritequPAR"])
                            {
                                foreach (var parameter in parameterList)
                                {
                                    parameter.FillIntegratedModelCode(ref codeContainer);
                                }
                            }
                        }
                        if (parameterList.Type == ParameterType.Stoichiometric && model != null)
                        {
                            hasInherit = true;
                            if (model.GetContainerProcessUnit().ModelSpecificAttributes.ContainsKey(model.Name) &&
                                model.GetContainerProcessUnit().ModelSpecificAttributes[model.Name].ContainsKey("InheritstoPAR") &&
                                !model.GetContainerProcessUnit().ModelSpecificAttributes[model.Name]["InheritstoPAR"])
                            {
                                foreach (var parameter in parameterList)
                                {
                                    parameter.FillIntegratedModelCode(ref codeContainer);
                                }
                            }
                        }

                        // Undef lists, and every list when Parent is not a Model, always emit all
                        // their parameters.
                        if (!hasInherit)
                        {
                            hasInherit = true;

                            foreach (var parameter in parameterList)
                            {
                                parameter.FillIntegratedModelCode(ref codeContainer);
                            }
                        }
                    }
                }
            }
        }

        internal List<Parameter> GetParameters()
        {
            return ParameterEntries.SelectMany(parameterList => parameterList,
                                               (parameterList, parameter) => parameter)
                                   .ToList();
        }
        /// <summary>
        /// Matches lists whose group tag contains groupInfo as a substring, not only lists whose
        /// tag equals it.
        /// </summary>
        internal List<Parameter> GetParameters(string groupInfo)
        {
            return ParameterEntries.SelectMany(parameterList => parameterList,
                                               (parameterList, parameter) => new { parameterList, parameter })
                                   .Where(a => a.parameterList.GroupInfo.Contains(groupInfo))
                                   .Select(a => a.parameter)
                                   .ToList();
        }
        internal List<Parameter > GetParameters(ParameterType pType)
        {
            return ParameterEntries.SelectMany(parameterList => parameterList,
                                               (parameterList, parameter) => new { parameterList, parameter })
                                   .Where(a => a.parameterList.Type == pType)
                                   .Select(a => a.parameter)
                                   .ToList();
        }

        internal bool ContainsParameter(string symbol)
        {
            return GetParameters().Any(pa => pa.Symbol.Equals(symbol));
        }

        /// <summary>
        /// CPPSymbol lookups compare the full namespaced name, brackets included.
        /// </summary>
        internal bool ContainsParameterCPPSymbol(string cppSymbol)
        {
            return GetParameters().Any(pa => pa.CPPSymbol.Equals(cppSymbol));
        }

        internal Parameter GetParameterCPPSymbol(string cppSymbol)
        {
            return GetParameters().FirstOrDefault(pa => pa.CPPSymbol.Equals(cppSymbol));
        }
    }
}
