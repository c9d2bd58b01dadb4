using Sumo.Logic.Projects;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Represents message in MessageStorage
    /// </summary>
    internal class SumoMessage
    {
        /// <summary>
        /// Message category
        /// </summary>
        public SumoMessageCategory Category { get; private set; }

        /// <summary>
        /// Text of message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Suggestion on what to do when this message is displayed
        /// </summary>
        public string Suggestion { get; private set; }

        /// <summary>
        /// Type of error
        /// </summary>
        public BasicErrorTypes MessageType { get; private set; }

        /// <summary>
        /// Plain immutable record; all values are fixed at construction and nothing here checks
        /// them for null.
        /// </summary>
        public SumoMessage(SumoMessageCategory category, string message, string suggestion,
                           BasicErrorTypes msgtype)
        {
            Category = category;
            Message = message;
            Suggestion = suggestion;
            MessageType = msgtype;
        }
    }
}
