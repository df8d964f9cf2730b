/*
 * Bindable chat message that stores per-user read times as one serialized string property.
 * GetReadTimestamps and SetReadTimestamps deserialize and reserialize the whole dictionary on each
 * call. SetReadTimestampForUser and HasUserRead are built on those two methods. A new message
 * starts with a GUID id, a UTC timestamp and the serialized empty map.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;

namespace Fentadex.Model
{
    public class ChatMessage : BindableBase
    {
        private string id;
        private string chatContainerId;
        private string userId;
        private string content;
        private DateTimeOffset timestamp;
        /// <summary>
        /// Serialized dictionary from user id to read time; use the methods below rather than
        /// editing it directly.
        /// </summary>
        private string readTimestamps;

        public ChatMessage()
        {
            Id = Guid.NewGuid().ToString();
            Timestamp = DateTimeOffset.UtcNow;
            ReadTimestamps = EmptyReadTimestampsValue;
        }

        public string Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }

        public string Content
        {
            get { return content; }
            set { SetProperty(ref content, value); }
        }

        public DateTimeOffset Timestamp
        {
            get { return timestamp; }
            set { SetProperty(ref timestamp, value); }
        }

        public string ReadTimestamps
        {
            get { return readTimestamps; }
            set { SetProperty(ref readTimestamps, value); }
        }

        public string ChatContainerId
        {
            get { return chatContainerId; }
            set { SetProperty(ref chatContainerId, value); }
        }

        public string UserId
        {
            get { return userId; }
            set { SetProperty(ref userId, value); }
        }

        /// <summary>
        /// Raises a notification without changing the value, so bindings re-read Timestamp even
        /// when it is unchanged.
        /// </summary>
        public void RaiseTimestampChanged()
        {
            this.OnPropertyChanged(nameof(Timestamp));
        }

        public void SetReadTimestamps(IDictionary<string, DateTimeOffset> timestamps)
        {
            if (timestamps == null)
            {
                throw new ArgumentNullException("timestamps");
            }
            // Copies into a concrete Dictionary before serializing, which is the same type
            // GetReadTimestamps deserializes to.
            this.ReadTimestamps = Serialization.Serialize(new Dictionary<string, DateTimeOffset>(timestamps));
        }

        public IDictionary<string, DateTimeOffset> GetReadTimestamps()
        {
            // A null string yields an empty dictionary; otherwise each call returns a newly
            // deserialized dictionary, so edits to it are lost unless passed back to
            // SetReadTimestamps.
            return this.ReadTimestamps != null ? Serialization.Deserialize<Dictionary<string, DateTimeOffset>>(this.ReadTimestamps) : new Dictionary<string, DateTimeOffset>();
        }

        public bool SetReadTimestampForUser(string userId, DateTimeOffset timestamp)
        {
            if (userId == null)
            {
                throw new ArgumentNullException("userId");
            }
            // Returns true only for a user with no prior entry; for an existing user the time is
            // overwritten and false is returned, so calling twice for "u1" gives true then false.
            var hasAdded = false;
            var timestamps = GetReadTimestamps();
            if (!timestamps.ContainsKey(userId))
            {
                timestamps.Add(userId, timestamp);
                hasAdded = true;
            }
            else
            {
                timestamps[userId] = timestamp;
            }
            SetReadTimestamps(timestamps);
            return hasAdded;
        }

        public bool HasUserRead(string userId)
        {
            if (userId == null)
            {
                throw new ArgumentNullException("userId");
            }
            var timestamps = GetReadTimestamps();
            // Only the presence of an entry matters; the stored time is not compared to anything.
            return timestamps.ContainsKey(userId);
        }

        /// <summary>
        /// Static, so the empty map is serialized once per type and is ready before any constructor
        /// uses it.
        /// </summary>
        private static readonly string EmptyReadTimestampsValue = Serialization.Serialize(new Dictionary<string, DateTimeOffset>());
    }
}
