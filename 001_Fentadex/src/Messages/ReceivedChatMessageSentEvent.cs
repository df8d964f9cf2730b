/*
 * Prism pub/sub event carrying a sent chat message: its container, text content, sender and
 * timestamp.
 */
using Prism.Events;
using System;

namespace Fentadex.Messages
{	
	public class ReceivedChatMessageSentEvent : PubSubEvent<DataEventArgs<ChatMessageSent>>
	{
        public ReceivedChatMessageSentEvent()
        {
        }
	}

    public class ChatMessageSent
    {
        public ChatMessageSent()
        {
            // Each payload gets a fresh GUID string as its Id; callers may replace it.
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public string ContainerId { get; set; }

        public string Content { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public string UserId { get; set; }
    }
}
