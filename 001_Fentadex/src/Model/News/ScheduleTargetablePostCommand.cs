/*
 * Data-contract command describing a post to schedule across a set of news feeds: marked-up title
 * and content, publish time, a do-not-send-before time, type, images, attachments, links, a push
 * flag, a legacy id and a quick poll definition left null unless set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    [DataContract]
    public class ScheduleTargetablePostCommand : IObjectWithRequestingUserId
    {
        [DataMember(Order = 1)]
        public string CorrelationId { get; set; } = Guid.NewGuid().ToString();

        [DataMember(Order = 2)]
        public string RequestingUserId { get; set; }

        [DataMember(Order = 3)]
        public string TitleWithMarkup { get; set; }

        [DataMember(Order = 4)]
        public string ContentWithMarkup { get; set; }

        [DataMember(Order = 5)]
        public DateTimeOffset PublishedOn { get; set; }

        /// <summary>
        /// Because this is a HashSet, adding the same feed id twice keeps one entry; it starts
        /// empty rather than null.
        /// </summary>
        [DataMember(Order = 6)]
        public HashSet<string> TargetedNewsFeedIds { get; set; } = new HashSet<string>();

        [DataMember(Order = 7)]
        public DateTimeOffset DoNotSendBefore { get; set; }

        [DataMember(Order = 8)]
        public string PostType { get; set; }

        /// <summary>
        /// Like the feed id set, these lists start empty on construction, so callers can add to
        /// them directly.
        /// </summary>
        [DataMember(Order = 9)]
        public List<string> ImageFileNames { get; set; } = new List<string>();

        [DataMember(Order = 10)]
        public List<PostAttachment> Attachments { get; set; } = new List<PostAttachment>();

        [DataMember(Order = 11)]
        public List<PostLink> Links { get; set; } = new List<PostLink>();

        [DataMember(Order = 12)]
        public bool SendPushNotification { get; set; }

        [DataMember(Order = 13)]
        public QuickPollDefinition QuickPollDefinition { get; set; }

        [DataMember(Order = 14)]
        public string LegacyId { get; set; }
    }
}
