/*
 * Interpolation modes; MaxIT aliases Cubic, the highest value, 2.
 */
namespace Sumo.Logic.Plants
{
    internal enum InterpolationType
    {
        None,
        Linear,
        Cubic,
        MaxIT = Cubic
    }

}
