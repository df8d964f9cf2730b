/*
 * Serializable record of one like on a post: who liked it, when, and minimal user info for that
 * liker.
 */
using System.Runtime.Serialization;
using System;

namespace Fentadex.Model.News
{
    [DataContract]
    public class PostLike
    {
        [DataMember(Order = 1)]
        public string LikerUserId { get; set; }

        [DataMember(Order = 2)]
        public DateTimeOffset Timestamp { get; set; }

        [DataMember(Order = 3)]
        public MinimumUserInfo Liker { get; set; }
    }
}
