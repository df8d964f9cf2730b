/*
 * Prism pub/sub event reporting a user added to a chat container.
 */
using Prism.Events;
using System;

namespace Fentadex.Messages
{	
	public class ReceivedChatParticipantAddedEvent : PubSubEvent<DataEventArgs<ChatParticipantAdded>>
	{
        public ReceivedChatParticipantAddedEvent()
        {
        }
	}

    public class ChatParticipantAdded
    {
        public ChatParticipantAdded()
        {
            // Timestamp defaults to the moment this payload is constructed, in UTC, unless a
            // caller sets it.
            Timestamp = DateTimeOffset.UtcNow;
        }

        public string ContainerId { get; set; }

        public string UserId { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }
}
