/*
 * Test run stages from waiting on cold start to a readable TSV, plus None and Error.
 */
namespace Sumo.Plugins.Testing
{
    enum TestState
    {
        WaitForColdStart,
        WaitForSteady,
        WaitForSimulationOver,
        WaitForReadableTSV,
        None,
        Error
    }
}
