/*
 * Describes a state variable whose properties are kept as named strings, from which phase,
 * particle size, handling and unit are parsed. When its handling is Integrated and its parent
 * provides state variables, it adds one initial-value assignment to the model code. Property names
 * are matched with spaces removed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class StateVariable : StateVariableBase, IModelCodeProvider
    {
        /// <summary>
        /// Keys are stored with spaces removed, so "Particle size" and "Particlesize" refer to the
        /// same entry.
        /// </summary>
        private Dictionary<String, String> svProperties = new Dictionary<String, String>();

        public Phase Phase
        {
            get
            {
                return Common.GetPhaseFromString(GetProperty("Phase"));
            }
        }

        public ParticleSize ParticleSize
        {
            get
            {
                return Common.GetParticleSizeFromString(GetProperty("Particle size"));
            }
        }

        public Handling Handling
        {
            get
            {
                return Common.GetHandlingFromString(GetProperty("Handling"));
            }
        }

        public String Unit
        {
            get
            {
                return this.GetProperty("Unit");
            }
        }

        public void SetProperty(String svPropertyName, String svValue)
        {
            // Null or empty values are ignored, so an existing value is never cleared through this
            // method.
            if ((string.IsNullOrEmpty(svValue))) return;
            this.svProperties[svPropertyName.Replace(" ", "")] = svValue;
        }

        /// <summary>
        /// Hides the base GetProperty and returns "" instead of null for a missing property.
        /// </summary>
        public new String GetProperty(String svPropertyName)
        {
            String value = null;

            if (this.svProperties.TryGetValue(svPropertyName.Replace(" ", ""), out value))
            {
                return value;
            }
            return "";
        }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            var c = CreateDerivativeCode();
            if(c==null)
                return;
            codeContainer.Add("LoadBlock", "obsolate", c);
        }

        /// <summary>
        /// Returns null unless handling is Integrated and the parent provides state variables. The
        /// symbol gets "[]" when any initial dimensions resolve, and the initial value is derived
        /// from the resulting typed identifier.
        /// </summary>
        private ModelCode CreateDerivativeCode()
        {
            if (this.Handling != Handling.Integrated)
                return null;
            if (!(Parent is IProvideStateVariables))
                return null;
            var arrayDimensions = InitialDimensions.Count == 0 ? "" : "[]";
            LeftHandSide lhs = new LeftHandSide(Symbol + arrayDimensions, this, Rules, this, VariableRole.StateVariable, Unit);
            return new ModelCode(lhs, Common.GetInitalValue(lhs.TypedId), new CodeLocation("LoadBlock", "obsolate"), this);
        }
    }
}
