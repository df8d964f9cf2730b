using System;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    /// <summary>
    /// Order values are protobuf-net tags; keep them fixed.
    /// </summary>
    [DataContract]
    public class PostComment
    {
        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public string ContentWithMarkup { get; set; }

        /// <summary>
        /// SortByTimestamp puts the oldest first; DateTimeOffset compares instants, so offsets do
        /// not change the order.
        /// </summary>
        [DataMember(Order = 3)]
        public DateTimeOffset Timestamp { get; set; }

        [DataMember(Order = 4)]
        public MinimumUserInfo Commenter { get; set; }
    }
}
