/*
 * Data-contract command choosing an option in a post's quick poll within a news feed; unlike the
 * like and comment commands it carries no timestamp.
 */
using System;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    [DataContract]
    public class AddQuickPollSelectionCommand : IObjectWithRequestingUserId
    {
        [DataMember(Order = 1)]
        public string NewsFeedId { get; set; }

        [DataMember(Order = 2)]
        public string PostKey { get; set; }

        [DataMember(Order = 3)]
        public string ChoiceId { get; set; }

        [DataMember(Order = 4)]
        public string CorrelationId { get; set; } = Guid.NewGuid().ToString();

        [DataMember(Order = 5)]
        public string RequestingUserId { get; set; }
    }
}
