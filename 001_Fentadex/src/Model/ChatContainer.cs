/*
 * Bindable chat container record in which every property raises a change notification through
 * SetProperty. A new instance gets a fresh GUID string id and a UTC creation time. Type, owner,
 * channel and last message stay at their defaults until assigned.
 */
using System;
using CommonServiceLocator;
using Prism.Mvvm;

namespace Fentadex.Model
{
    public class ChatContainer : BindableBase
    {
        private string id;
        private ChatContainerType type;
        private DateTimeOffset timestamp;
        private string lastMessageId;
        private string ownerId;
        private string channelId;

        /// <summary>
        /// Both defaults are ordinary property sets, so callers can overwrite them after
        /// construction.
        /// </summary>
        public ChatContainer()
        {
            Id = Guid.NewGuid().ToString();
            Timestamp = DateTimeOffset.UtcNow;
        }

        public string Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }

        public ChatContainerType Type
        {
            get { return type; }
            set { SetProperty(ref type, value); }
        }

        public DateTimeOffset Timestamp
        {
            get { return timestamp; }
            set { SetProperty(ref timestamp, value); }
        }

        public string LastMessageId
        {
            get { return lastMessageId; }
            set { SetProperty(ref lastMessageId, value); }
        }

        public string OwnerId
        {
            get { return ownerId; }
            set { SetProperty(ref ownerId, value); }
        }

        public string ChannelId
        {
            get { return channelId; }
            set { SetProperty(ref channelId, value); }
        }
    }
}
