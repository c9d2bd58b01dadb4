/*
 * Enumerates data keys numbered in order from File = 0.
 */
namespace Utl
{
    public enum ExDataKey
    {
        File = 0,
        Sheet,
        Row,
        Column,
        ProcessUnit,
        Model,
        ParentProcessUnit,
        PropertyName,
        PropertyValue,
        PropertyPart,
        Symbol,
        Code,
        CodeAlternative,
        Items,
        Count,
        CurrentPrefix,
        Block,
        Section,
        ExceptionMessage,
        PlantInstance,
        FilePath_Output,
        Title,
        /// <summary>
        /// Max is 22, one past Title, so it equals the number of keys before it.
        /// </summary>
        Max
    }
}
