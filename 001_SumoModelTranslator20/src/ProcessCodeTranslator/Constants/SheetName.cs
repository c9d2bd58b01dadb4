/*
 * Lists the sheet names the translator reads as constants; the process-unit and model variants of
 * Parameters and Components share the same text, so their values alone do not tell them apart.
 */
namespace ProcessCodeTranslator.Constants
{
    public class SheetName
    {
        public const string SystemSettings = "System settings";
        public const string Functions = "Functions";
        public const string Constants = "Constants";
        public const string Sumoconv = "Sumoconv";
        public const string Unit = "Unit";
        public const string Code = "Code";
        public const string Structure = "Structure";
        /// <summary>
        /// Same value as ModelParameters, as ProcessUnitComponents is with ModelComponents.
        /// </summary>
        public const string ProcessUnitParameters = "Parameters";
        public const string ProcessUnitComponents = "Components";
        public const string ModelParameters = "Parameters";
        public const string ModelComponents = "Components";
        public const string Cvar = "Calculated variables";
        public const string EquilibriumMatrix = "pH";
        public const string Species = "Species";
        public const string KineticMatrix = "Model";
    }
}
