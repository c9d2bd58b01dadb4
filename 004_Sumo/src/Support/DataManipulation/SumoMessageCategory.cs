/*
 * Six message categories, Initialization through QuickHelp.
 */
namespace Sumo.Support.DataManipulation
{
    internal enum SumoMessageCategory
    {
        Initialization,
        ProjectIssues,
        ModelBuilding,
        CoreMessages,
        Other,
        QuickHelp
    }
}
