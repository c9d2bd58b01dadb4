/*
 * FullInit aliases Initialize, so both equal 0 and compare equal.
 */
namespace Sumo.Logic.Plants
{
    internal enum SCSType { Initialize, ColdStart, FullInit = Initialize }
}
