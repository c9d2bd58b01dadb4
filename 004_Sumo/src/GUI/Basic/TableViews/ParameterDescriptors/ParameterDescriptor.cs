/*
 * Singleton with row-level actions on a parameter: resetting it to defaults and choosing its
 * number formatter.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors {
    class ParameterDescriptor : IParameterDescriptor<TableViewParameter> {
        public static readonly ParameterDescriptor Instance = new ParameterDescriptor();

        private ParameterDescriptor() {
        }


        /// <summary>
        /// Resets both the view value and the owning Parameter. Array parameters have their values
        /// rebuilt, their error flag cleared and their view refreshed. The new value reaches the
        /// core only while the model is Initialized; otherwise only local state changes.
        /// </summary>
        public void Reset(SumoCore core, TableViewParameter param) {
            param.Value = param.Default;
            var tag = param.Tag;
            if (param.IsArray) {
                tag.ArrayValues.Clear();
                tag.CreateArrayValues(false);
                tag.Errorous = false;
                tag.View.UpdateArrayValues(tag);
            } else {
                tag.Value = tag.DefaultValue;
            }
            if (core.ModelLoaded == ModelLoadedStatus.Initialized)
                core.CSumo_Command_Send(tag.GetCoreCommand(false));
        }

        public IFormatter Format(TableViewParameter param) {
            // A negative Decimals value yields no formatter at all, instead of one with zero
            // decimals.
            if (param.Decimals < 0) {
                return null;
            }
            return new DecimalFormatter() { Decimals = param.Decimals };
        }
    }
}
