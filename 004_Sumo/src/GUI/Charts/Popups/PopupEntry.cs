/*
 * Holds one drawn popup row: its label, formatted value, unit, vertical extent, engine variable
 * name and decimals.
 */
namespace Sumo.GUI.Charts.Popups {
    class PopupEntry {
        public string Name { get; set; }
        public string FullValue { get; set; }
        public string Unit { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
        public string SumoName { get; set; }
        public int Decimals { get; set; }
    }
}
