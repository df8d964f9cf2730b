/*
 * Prism pub/sub event carrying a newly created chat container: its creator, participants,
 * timestamp and channel.
 */
using Prism.Events;
using System;

namespace Fentadex.Messages
{	
	public class ReceivedChatContainerCreatedEvent : PubSubEvent<DataEventArgs<ChatContainerCreated>>
	{
        public ReceivedChatContainerCreatedEvent()
        {
        }
	}

    public class ChatContainerCreated
    {
        public ChatContainerCreated()
        {
            // A new GUID string becomes the Id unless a caller overwrites it.
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public string UserId { get; set; }

        public string[] ParticipatingUserIds { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public string ChannelId { get; set; }
    }
}
