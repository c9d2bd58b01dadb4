/*
 * Defines event payloads derived from SumoEvent for the translation phases. Expansion and
 * namespacing events carry a process unit and the Sumo code produced for it, one of them also
 * naming its sheet. Progress events carry a total and a current count, with empty subclasses that
 * tell the model-code, aliasing and XML phases apart.
 */
using System.Collections.Generic;

namespace ProcessCodeTranslator.Events
{
    public class ExpansionEvent : SumoEvent
    {
        public string SheetName { get; set; }
        public ProcessUnit Expandable { get; set; }
        public IEnumerable<ProcessCodeReader.SumoCode> Expansion { get; set; }
    }

    public class FullExpansionEvent : SumoEvent
    {
        public ProcessUnit Expandable { get; set; }
        public IEnumerable<ProcessCodeReader.SumoCode> Expansion { get; set; }
        
    }
    public class ModelCodeCreateEvent : SumoEvent
    {
        
    }

    public class AliasingEvent : SumoEvent
    {

    }

    public class XmlEvent : SumoEvent
    {
    }

    public class NamespacingEvent : SumoEvent
    {
        public string SheetName { get; set; }
        public ProcessUnit Expandable { get; set; }
        public IEnumerable<ProcessCodeReader.SumoCode> Expansion { get; set; }

    }

    public class ProgressEvent : SumoEvent
    {
        /// <summary>
        /// Nothing here checks that Progress stays between zero and TotalCount.
        /// </summary>
        public int TotalCount
        {
            get; set;
        }
        
        public int Progress
        {
            get;set;
        }

    }

    public class ModelCodeProgressEvent : ProgressEvent
    {
    }

    public class AliasingProgressEvent : ProgressEvent
    {
    }

    public class XmlProgressEvent : ProgressEvent
    {
    }
}
