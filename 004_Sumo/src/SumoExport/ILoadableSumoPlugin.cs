using System;

namespace Sumo.SumoExport
{
    /// <summary> A class that is of type ILoadableSumoPlugin can be serialized as a DLL and then run<br/>
    /// when you press the start button in Sumo.
    /// </summary>
    public interface ILoadableSumoPlugin
    {
        /// <summary>Sending APIs to the plugin</summary>
        void Initialize(SumoAPI api);
        
        /// <summary>Exceptions from other plugin that can be used for logging</summary>
        void UnhandledException(Exception ex); 
    }
}
