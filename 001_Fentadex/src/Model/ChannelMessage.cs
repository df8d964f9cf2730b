using System;

namespace Fentadex.Model
{
    /// <summary>Represents a message that is transmitted over a SignalR channel.</summary>
    public class ChannelMessage
    {
        /// <summary>Initializes a new instance of the <see cref="ChannelMessage" /> class.</summary>
        public ChannelMessage()
        {
            // Every new message gets a unique id and a UTC emission time by default.
            // Deserialization or callers may overwrite both.
            Id = Guid.NewGuid().ToString();
            Timestamp = DateTimeOffset.UtcNow;
        }

        /// <summary>Gets or sets the message identifier.</summary>
        public string Id { get; set; }

        /// <summary>Gets or sets the correlation identifier that allows linking messages that form a logical group.</summary>
        public string CorrelationId { get; set; }

        /// <summary>Gets or sets the discriminator.</summary>
        public string Discriminator { get; set; }

        /// <summary>Gets or sets the content.</summary>
        public string Content { get; set; }

        /// <summary>Gets or sets the timestamp.</summary>
        /// <value>The time of emission.</value>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>Gets or sets the channel identifier.</summary>
        /// <value>The channel identifier.</value>
        public string ChannelId { get; set; }

        /// <summary>Gets or sets the user identifier.</summary>
        /// <value>The user identifier.</value>
        public string UserId { get; set; }
    }
}
