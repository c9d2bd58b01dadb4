/*
 * Two broadcast kinds: Status and StatusTemp.
 */
namespace Sumo.Support.EventArguments
{
    internal enum BroadCastType
    {
        Status,
        StatusTemp
    }
}
