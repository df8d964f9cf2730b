/*
 * Data-contract result giving a scheduled post's key, its publish time and a news feed id.
 */
using System;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    [DataContract]
    public class ScheduleTargetablePostResult
    {
        [DataMember(Order = 1)]
        public string PostKey { get; set; }

        [DataMember(Order = 2)]
        public DateTimeOffset PublishedOn { get; set; }

        [DataMember(Order = 3)]
        public string NewsFeedId { get; set; }
    }
}
