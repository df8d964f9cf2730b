/*
 * Data-contract command recording one user's like on a post in a given news feed, with its time,
 * the requesting user's id and a correlation id.
 */
using System;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    [DataContract]
    public class AddLikeCommand : IObjectWithRequestingUserId
    {
        [DataMember(Order = 1)]
        public string LikerUserId { get; set; }

        [DataMember(Order = 2)]
        public string PostKey { get; set; }

        [DataMember(Order = 3)]
        public string NewsFeedId { get; set; }

        [DataMember(Order = 4)]
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// A new GUID string is generated for each instance.
        /// </summary>
        [DataMember(Order = 5)]
        public string CorrelationId { get; set; } = Guid.NewGuid().ToString();

        [DataMember(Order = 6)]
        public string RequestingUserId { get; set; }
    }
}
