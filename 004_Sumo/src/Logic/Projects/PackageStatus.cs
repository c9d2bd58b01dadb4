/*
 * Packaging progress: Packing is 0, then Succeeded and Failed.
 */
namespace Sumo.Logic.Projects
{
    internal enum PackageStatus
    {
        Packing,
        Succeeded,
        Failed,
    }
}
