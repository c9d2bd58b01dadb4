/*
 * Converts values between a native unit and other units, lists the units reachable from a native
 * one, and holds a current unit system among UnitSystems, exposing a CurrentUnitSystemChanged
 * event.
 */
using System.Collections.Generic;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Conversion
{
    interface IUnitConverter
    {
        List<string> GetAvailableConversions(string nativeUnit);
        /// <summary>
        /// Both directions take the native unit explicitly as the reference; the other unit is the
        /// source or the target.
        /// </summary>
        double ToNative(double value, string sourceUnit, string nativeUnit);
        double FromNative(double value, string targetUnit, string nativeUnit);

        List<string> UnitSystems { get; }
        string CurrentUnitSystem { get; set; }
        Event CurrentUnitSystemChanged { get; }

        string GetCurrentUnitForInCodeUnit(string nativeunit);
        bool CanConvert(string nativeunit, string tounit);
    }
}
