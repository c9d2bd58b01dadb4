/*
 * Supplies fixed identifiers for application-data and registry locations; both methods return the
 * same string.
 */
namespace Sumo.SumoExport
{
    public static class Versioning
    {
        public static string GetAppDataVersion()
        {
            return "Sumo21";
        }

        public static string GetRegistryVersion()
        {
            return "Sumo21";
        }
    }
}
