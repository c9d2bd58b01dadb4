using SumoModelTranslator20;
using Utl;

namespace ModelCodeSorter {
    /// <summary>
    /// Defines the <see cref="ModelCodeSorterError" />.
    /// </summary>
    public class ModelCodeSorterError : GUIFriendlyException {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelCodeSorterError"/> class.
        /// </summary>
        /// <param name="normalmessage">The normalmessage<see cref="string"/>.</param>
        /// <param name="guimessage">The guimessage<see cref="string"/>.</param>
        /// <param name="exSrc">The exSrc<see cref="ExceptionSource"/>.</param>
        public ModelCodeSorterError(string normalmessage, string guimessage, ExceptionSource exSrc)
            : base(normalmessage, guimessage, exSrc) {
        }
    }
}
