/*
 * OPC UA session contract: connect to a server URL with a start time, disconnect, check mandatory
 * tags, load and save mappings, each reporting through IError, and map display values or data
 * types to integers.
 */
using System;
using SumoOpc;

namespace Sumo.Plugins.OpcUa
{
    interface IOpc
    {
        string ProjectDirectory { get; }
        string OldFileName { get; set; }
        BrowseInfo BrowseInfo { get; }

        IError Connect(string serverUrl, DateTime startTime);

        void Disconnect();

        void ClearDialog();

        IError CheckMandatoryTags();

        IError LoadMappings();

        IError SaveMappings();

        int FindIOType(string displayValue);

        int FindSumoType(string displayValue);

        int FindOpcType(DataType dataType);
    }
}
