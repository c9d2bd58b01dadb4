/*
 * Logging contract that takes one message string per Log call.
 */
namespace Utl
{
    public interface IFileLogger
    {
        void Log(string message);
    }
}
