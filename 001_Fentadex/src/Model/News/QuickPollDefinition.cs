using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    /// <summary>
    /// The question of a quick poll and its choices. Order values are protobuf-net tags.
    /// </summary>
    [DataContract]
    public class QuickPollDefinition
    {
        [DataMember(Order = 1)]
        public string QuestionText { get; set; }

        [DataMember(Order = 2)]
        public List<QuickPollChoice> Choices { get; set; } = new List<QuickPollChoice>();
    }
}
