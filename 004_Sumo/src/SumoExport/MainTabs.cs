namespace Sumo.SumoExport
{
    /// <summary>Defines the currently active GUI module.</summary>
    public enum MainTabs
    {
        /// <summary>
        /// The GUI module that is active.
        /// </summary>
        Configure,
        ModelSetup,
        PlantWide,
        InputConstants,
        InputDynamics,
        OutputSetup,
        Simulate,
        Welcome
    }
}
