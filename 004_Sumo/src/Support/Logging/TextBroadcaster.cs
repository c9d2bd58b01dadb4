/*
 * Publishes messages to subscribers through two static events. Broadcast with an object id, a type
 * and text raises Broadcasting. Broadcast with a SumoMessage logs the message at Debug level and
 * then raises BroadcastingMsg.
 */
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;

namespace Sumo.Support.Logging
{
    static class TextBroadcaster
    {
        public static Event<TextBroadcasterArgs> Broadcasting = new Event<TextBroadcasterArgs>(true);
        public static Event<MessageBroadcasterArgs> BroadcastingMsg = new Event<MessageBroadcasterArgs>(true);

        public static void Broadcast(object sender, object objectID, BroadCastType type, string message)
        {
            Broadcasting.Invoke(sender, new TextBroadcasterArgs(objectID, type, message));
        }

        public static void Broadcast(object sender, SumoMessage msg)
        {
            // The log entry is written before any subscriber is called.
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "Broadcast message: {0} {1} {2} {3}", msg.Category, msg.MessageType, msg.Message, msg.Suggestion);
            BroadcastingMsg.Invoke(sender, new MessageBroadcasterArgs(msg));
        }
    }
}
