/*
 * Data-contract command removing a user's like from a post in a news feed; it matches the add-like
 * command but carries no timestamp, and each instance gets a new GUID correlation id.
 */
using System;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    [DataContract]
    public class RemoveLikeCommand : IObjectWithRequestingUserId
    {
        [DataMember(Order = 1)]
        public string LikerUserId { get; set; }

        [DataMember(Order = 2)]
        public string PostKey { get; set; }

        [DataMember(Order = 3)]
        public string NewsFeedId { get; set; }

        [DataMember(Order = 4)]
        public string CorrelationId { get; set; } = Guid.NewGuid().ToString();

        [DataMember(Order = 5)]
        public string RequestingUserId { get; set; }
    }
}
