/*
 * Compilation outcomes: Succeed is 0, then Failed and Aborted.
 */
namespace Sumo.Translation.Interfaces
{
    internal enum CompilationResult
    {
        Succeed,
        Failed,
        Aborted
    }
}
