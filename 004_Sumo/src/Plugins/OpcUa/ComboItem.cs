/*
 * Holds an integer value together with the text shown for it.
 */
namespace Sumo.Plugins.OpcUa
{
    sealed class ComboItem
    {
        public int Value { get; set; }
        public string DisplayName { get; set; }
    }
}
