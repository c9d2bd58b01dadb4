/*
 * Six tree selection modes with integer values 0 to 5, from single selection through restricted
 * multi-selection.
 */
namespace TaldeDor.Windows.Controls
{
    enum TreeViewSelectionMode : int
    {
        SingleSelect,
        MultiSelect,
        MultiSelectSameRootBranch,
        MultiSelectSameLevel,
        MultiSelectSameLevelAndRootBranch,
        MultiSelectSameParent
    }
}
