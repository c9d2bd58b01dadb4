/*
 * State bound to an OPC UA view: connection and mapping-error flags, start time, time device name,
 * combo lists for IO, Sumo and OPC types, and input and output mappings.
 */
using System;
using System.Collections.Generic;

namespace Sumo.Plugins.OpcUa
{
    interface IOpcDatabinding
    {
        bool IsConnected { get; }

        bool IsDisconnected { get; }

        bool HasMappingError { get; }

        DateTime StartTime { get; }

        string TimeDeviceName { get; set; }

        IReadOnlyList<ComboItem> IOTypes { get; }

        IReadOnlyList<ComboItem> SumoTypes { get; }

        IReadOnlyList<ComboItem> OpcTypes { get; }

        List<VariableMapping> OutputMappings { get; }

        List<VariableMapping> InputMappings { get; }
    }
}
