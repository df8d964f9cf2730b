/*
 * Prism pub/sub event whose payload pairs an updated chat container with its latest message; both
 * properties start null until set.
 */
using Prism.Events;
using Fentadex.Model;

namespace Fentadex.Messages
{	
	public class ReceivedChatContainerUpdatedEvent : PubSubEvent<DataEventArgs<ChatContainerUpdated>>
	{
        public ReceivedChatContainerUpdatedEvent()
        {
        }
	}

    public class ChatContainerUpdated
    {
        public ChatContainerUpdated()
        {
        }

        public ChatContainer Container { get; set; }

        public ChatMessage LastMessage { get; set; }
    }
}
