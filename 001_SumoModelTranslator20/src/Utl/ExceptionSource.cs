/*
 * Labels the source of an exception with explicit values 0 through 3.
 */
namespace Utl
{
    public enum ExceptionSource
    {
        ProcessCode = 0,
        Sumo = 1,
        External = 2,
        GUI = 3
    }
}
