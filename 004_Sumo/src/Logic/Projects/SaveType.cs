/*
 * Four save kinds, Debug being the default value 0.
 */
namespace Sumo.Logic.Projects
{
    internal enum SaveType { Debug, Normal, Email, Full };
}
