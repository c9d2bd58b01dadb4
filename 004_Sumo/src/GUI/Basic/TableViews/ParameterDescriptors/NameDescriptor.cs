/*
 * Singleton column that identifies a parameter. The cell and the tooltip swap content with the
 * identifier setting: in Symbol mode the cell shows the symbol and the tooltip shows the
 * translated name, otherwise the reverse. Copying always yields the symbol.
 */
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors {
    class NameDescriptor : DescriptorBase<TableViewParameter> {
        public static readonly NameDescriptor Instance = new NameDescriptor();

        private NameDescriptor() {
            ColumnWidth = 150;
        }

        public override string Title {
            get {
                if (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Symbol) {
                    return "@TR_TABLEVIEW_HEADER_SYMBOL";
                } else {
                    return "@TR_TABLEVIEW_HEADER_NAME";
                }

            }
        }

        /// <summary>
        /// In name mode the name is looked up as a translation key, falling back to the name
        /// itself.
        /// </summary>
        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv) {
            if(SumoSettings.GUISettings.VariableIdentifier != SumoSettings.VarIdentifier_e.Symbol) { 
                return LanguageSupport.Instance().TranslateEntryWithDefault(parameter.Name, parameter.Name);
            } else {
                return parameter.Symbol;
            }
        }

        /// <summary>
        /// The tooltip deliberately shows whichever identifier the cell is not showing.
        /// </summary>
        public override string GetToolTip(TableViewParameter parameter) {
            if(SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Symbol) { 
                return LanguageSupport.Instance().TranslateEntryWithDefault(parameter.Name, parameter.Name);
            } else {
                return parameter.Symbol;
            }
        }

        public override string CopyTitle() {
            return "Copy symbol";
        }

        /// <summary>
        /// Whatever the cell displays, the copied text is the symbol.
        /// </summary>
        public override string GetCopyContent(TableViewParameter parameter, IFormatter format, IUnitConverter conv) {
            return parameter.Symbol;
        }

        public override int AutoSizeColumnMinWidth {
            get {
                return 100;
            }
        }

        public override bool Extendable(TableViewParameter parameter) {
            return false;
        }
    }
}
