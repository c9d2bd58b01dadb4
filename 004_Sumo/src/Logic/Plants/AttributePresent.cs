/*
 * Where an attribute is present, or not, plus True and False.
 */
namespace Sumo.Logic.Plants
{
    internal enum AttributePresent
    {
        NotPresent,
        AsAttribute,
        InAttributeGroup,
        InGUIGroup,
        GlobalAttribute,
        True,
        False
    }
}
