/*
 * Parameters whose namespace gets "Constant__" appended to the inherited one.
 */
namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Constants : Parameters
    {
        public override string GetNamespace()
        {
            return base.GetNamespace() + @"Constant__";
        }
    }
}
