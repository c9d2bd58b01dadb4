/*
 * Severity kinds Info through Error, plus Main, valued 0 to 4.
 */
namespace Sumo.Logic.Projects
{
    enum BasicErrorTypes
    {
        Info,
        Fix,
        Warning,
        Error,
        Main
    }
}
