/*
 * Logging contract for error and info messages tagged with a module name, plus a NewLine call.
 */
namespace Utl
{
    public interface ISumoLogger
    {
        void LogError(string moduleName, string message);
        void LogInfo(string moduleName, string message);
        void NewLine();
    }
}
