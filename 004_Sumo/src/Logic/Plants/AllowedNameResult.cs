/*
 * Valid is 0; the other nine members name distinct name-check outcomes.
 */
namespace Sumo.Logic.Plants
{
    internal enum AllowedNameResult
    {
        Valid, SameAsPrev, StartsWithSpecial, InvalidCharacter, NoNameGiven, ProcUnitName, PipeName, ConnectorName, ModelName, Keyword
    }
}
