/*
 * Routes an incoming channel message to a Prism event chosen by its discriminator string. It
 * deserializes the content into the payload type for that event and publishes it wrapped in
 * DataEventArgs, so subscribers receive a typed object through the event aggregator.
 */
using System;
using CommonServiceLocator;
using Prism.Events;
using Fentadex.Messages;
using Fentadex.Model;

namespace Fentadex.Services.Channels
{
    public static class ChannelMessagePropagator
    {
        public static void PropagateMessage(ChannelMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            // The aggregator is resolved from the service locator on every call, so the locator
            // must be configured before any message arrives.
            var aggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // A discriminator that matches none of the four cases is ignored: no event is
            // published and no error is raised.
            switch (message.Discriminator)
            {
                case "chat-container-created":
                    // The content is deserialized before Publish runs, so if deserialization
                    // throws, the exception reaches the caller and nothing is published.
                    aggregator.GetEvent<ReceivedChatContainerCreatedEvent>()
                              .Publish(new DataEventArgs<ChatContainerCreated>(Serialization.Deserialize<ChatContainerCreated>(message.Content)));
                    break;
                case "chat-container-updated":
                    aggregator.GetEvent<ReceivedChatContainerUpdatedEvent>()
                        .Publish(new DataEventArgs<ChatContainerUpdated>(Serialization.Deserialize<ChatContainerUpdated>(message.Content)));
                    break;
                case "chat-message-sent":
                    aggregator.GetEvent<ReceivedChatMessageSentEvent>()
                        .Publish(new DataEventArgs<ChatMessageSent>(Serialization.Deserialize<ChatMessageSent>(message.Content)));
                    break;
                case "chat-participant-added":
                    aggregator.GetEvent<ReceivedChatParticipantAddedEvent>()
                              .Publish(new DataEventArgs<ChatParticipantAdded>(Serialization.Deserialize<ChatParticipantAdded>(message.Content)));
                    break;
            }
        }
    }
}
