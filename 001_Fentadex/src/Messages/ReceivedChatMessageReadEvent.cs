/*
 * Prism pub/sub event announcing a read chat message, identified only by a string Id that starts
 * null.
 */
using Prism.Events;

namespace Fentadex.Messages
{	
	public class ReceivedChatMessageReadEvent : PubSubEvent<DataEventArgs<ChatMessageRead>>
	{
        public ReceivedChatMessageReadEvent()
        {
        }
	}

    public class ChatMessageRead
    {
        public ChatMessageRead()
        {
            
        }

        public string Id { get; set; }
    }
}
