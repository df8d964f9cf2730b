/*
 * Publishes chat events to other clients through a SignalR hub proxy. Each of the five methods
 * checks its arguments and awaits HubConnectionFactory.GetProxyAsync(). It then invokes the hub's
 * "AddMessage" method with a ChannelMessage envelope. The envelope carries the container's
 * ChannelId, a Discriminator string naming the event, and a serialized event payload in Content.
 * The class holds no state, so callers may use the methods in any order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Fentadex.Messages;
using Fentadex.Model;
using Fentadex.Services.Http;

namespace Fentadex.Services.ChatContainers
{
    public static class ChatChannelMessageSender
    {
        /// <summary>
        /// Announces that a user joined the container, sending only the container and user ids.
        /// </summary>
        public static async Task SendChatParticipantAddedAsync(BindableChatContainer context, MinimumUserInfo user)
        {
            // Only the parameters are checked; context.Container and user.Id are read without
            // checks, so a null Container throws NullReferenceException instead.
            if (context == null) throw new ArgumentNullException("context");
            if (user == null) throw new ArgumentNullException("user");

            // A proxy is requested on every call, and the invoke waits until it resolves.
            var proxy = await HubConnectionFactory.GetProxyAsync();

            // Discriminator must match the type serialized into Content, so change the two
            // together.
            await proxy.Invoke("AddMessage", new ChannelMessage
            {
                CorrelationId = context.Container.Id,
                Discriminator = "chat-participant-added",
                Content = Serialization.Serialize(new ChatParticipantAdded
                {
                    ContainerId = context.Container.Id,
                    UserId = user.Id
                }),
                ChannelId = context.Container.ChannelId
            });
        }

        /// <summary>
        /// Announces a new container with its owner and starting participants.
        /// </summary>
        public static async Task SendChatContainerCreatedAsync(BindableChatContainer context)
        {
            if (context == null) throw new ArgumentNullException("context");

            var proxy = await HubConnectionFactory.GetProxyAsync();

            await proxy.Invoke("AddMessage", new ChannelMessage
            {
                CorrelationId = context.Container.Id,
                Discriminator = "chat-container-created",
                Content = Serialization.Serialize(new ChatContainerCreated
                {
                    Id = context.Container.Id,
                    UserId = context.Container.OwnerId,
                    ParticipatingUserIds = context.ParticipatingUsers.Select(x => x.Id).ToArray(),
                    Timestamp = DateTimeOffset.UtcNow,
                    ChannelId = context.Container.ChannelId
                }),
                ChannelId = context.Container.ChannelId
            });
        }

        /// <summary>
        /// Relays a chat message, taking the message's own Timestamp and its author's id from
        /// ChatMessageWithUser.
        /// </summary>
        public static async Task SendChatMessageSentAsync(BindableChatContainer context, ChatMessageWithUser message)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (message == null) throw new ArgumentNullException("message");

            var proxy = await HubConnectionFactory.GetProxyAsync();

            await proxy.Invoke("AddMessage", new ChannelMessage
            {
                CorrelationId = context.Container.Id,
                Discriminator = "chat-message-sent",
                Content = Serialization.Serialize(new ChatMessageSent
                {
                    Id = message.Message.Id,
                    ContainerId = context.Container.Id,
                    Content = message.Message.Content,
                    Timestamp = message.Message.Timestamp,
                    UserId = message.User.Id
                }),
                ChannelId = context.Container.ChannelId
            });
        }

        /// <summary>
        /// Marks one message as read. The payload carries only the message id.
        /// </summary>
        public static async Task SendChatMessageReadAsync(BindableChatContainer context, ChatMessageWithUser message)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (message == null) throw new ArgumentNullException("message");

            var proxy = await HubConnectionFactory.GetProxyAsync();

            // CorrelationId is the message id here, while the other events use the container id.
            await proxy.Invoke("AddMessage", new ChannelMessage
            {
                CorrelationId = message.Message.Id,
                Discriminator = "chat-message-read",
                Content = Serialization.Serialize(new ChatMessageRead {Id = message.Message.Id}),
                Timestamp = DateTimeOffset.UtcNow,
                ChannelId = context.Container.ChannelId
            });
        }

        /// <summary>
        /// Announces container deletion, with the container id as both correlation and payload id.
        /// </summary>
        public static async Task SendChatContainerDeletedAsync(BindableChatContainer context)
        {
            if (context == null) throw new ArgumentNullException("context");

            var proxy = await HubConnectionFactory.GetProxyAsync();

            await proxy.Invoke("AddMessage", new ChannelMessage
            {
                CorrelationId = context.Container.Id,
                Discriminator = "chat-container-deleted",
                Content = Serialization.Serialize(new ChatContainerDeleted {Id = context.Container.Id}),
                Timestamp = DateTimeOffset.UtcNow,
                ChannelId = context.Container.ChannelId
            });
        }
    }
}
