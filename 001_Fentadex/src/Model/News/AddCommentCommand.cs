/*
 * Serializable command carrying a new comment's author, ids, marked-up content and timestamp, plus
 * the requesting user's id, with DataMember orders fixing the member order in the data contract.
 */
using System;
using System.Runtime.Serialization;
using Fentadex.Model.News;

namespace Fentadex.Model.News
{
    [DataContract]
    public class AddCommentCommand : IObjectWithRequestingUserId
    {
        [DataMember(Order = 1)]
        public string CommenterUserId { get; set; }

        [DataMember(Order = 2)]
        public string CommentId { get; set; }

        [DataMember(Order = 3)]
        public string PostKey { get; set; }

        [DataMember(Order = 4)]
        public string NewsFeedId { get; set; }

        [DataMember(Order = 5)]
        public string ContentWithMarkup { get; set; }

        [DataMember(Order = 6)]
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Unless it is set explicitly, each new command starts with its own freshly generated GUID
        /// string.
        /// </summary>
        [DataMember(Order = 7)]
        public string CorrelationId { get; set; } = Guid.NewGuid().ToString();

        [DataMember(Order = 8)]
        public string RequestingUserId { get; set; }
    }
}
