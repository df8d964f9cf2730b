using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Prism.Mvvm;

namespace Fentadex.Model.News
{
    /// <summary>
    /// A post of a news feed. Order values are protobuf-net tags; keep them fixed.
    /// </summary>
    [DataContract]
    public class Post : BindableBase
    {
        /// <summary>
        /// Only these fields raise PropertyChanged through SetProperty; the auto-properties change
        /// without notice, so bound views miss those changes.
        /// </summary>
        string titleWithMarkup;
        string contentWithMarkup;
        int numberOfLikes;
        int numberOfComments;
        QuickPollContext quickPoll;

        [DataMember(Order = 1)]
        public string PostKey { get; set; }

        [DataMember(Order = 2)]
        public string NewsFeedId { get; set; }

        [DataMember(Order = 3)]
        public PostType PostType { get; set; }

        [DataMember(Order = 4)]
        public string TitleWithMarkup
        {
            get { return titleWithMarkup; }
            set { SetProperty(ref titleWithMarkup, value); }
        }

        [DataMember(Order = 5)]
        public string ContentWithMarkup
        {
            get { return contentWithMarkup; }
            set { SetProperty(ref contentWithMarkup, value); }
        }

        [DataMember(Order = 6)]
        public DateTimeOffset PublishedOn { get; set; }

        [DataMember(Order = 7)]
        public DateTimeOffset DoNotSendBefore { get; set; }

        [DataMember(Order = 8)]
        public MinimumUserInfo PublishingUser { get; set; }

        /// <summary>
        /// Stored apart from Likes.Count; changing either one leaves the other as it was.
        /// </summary>
        [DataMember(Order = 9)]
        public int NumberOfLikes
        {
            get { return numberOfLikes; }
            set { SetProperty(ref numberOfLikes, value); }
        }

        [DataMember(Order = 10)]
        public int NumberOfComments
        {
            get { return numberOfComments; }
            set { SetProperty(ref numberOfComments, value); }
        }

        /// <summary>
        /// Collections start empty rather than null, so code can enumerate them even when nothing
        /// assigns them.
        /// </summary>
        [DataMember(Order = 11)]
        public List<string> ImageFileNames { get; set; } = new List<string>();

        /// <summary>
        /// Adds and removes inside Likes or Comments notify views, but assigning a new collection
        /// through the setter raises nothing.
        /// </summary>
        [DataMember(Order = 12)]
        public ObservableCollection<PostLike> Likes { get; set; } = new ObservableCollection<PostLike>();

        [DataMember(Order = 13)]
        public ObservableCollection<PostComment> Comments { get; set; } = new ObservableCollection<PostComment>();

        [DataMember(Order = 14)]
        public List<PostAttachment> Attachments { get; set; } = new List<PostAttachment>();

        [DataMember(Order = 15)]
        public List<PostLink> Links { get; set; } = new List<PostLink>();

        [DataMember(Order = 16)]
        public QuickPollContext QuickPoll
        {
            get { return quickPoll; }
            set { SetProperty(ref quickPoll, value); }
        }
    }
}
