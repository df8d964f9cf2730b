using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    /// <summary>
    /// How many users picked each choice of a quick poll. Order values are protobuf-net tags.
    /// </summary>
    [DataContract]
    public class QuickPollResults
    {
        [DataMember(Order = 1)]
        public Dictionary<string, int> CountsByChoiceId { get; set; } = new Dictionary<string, int>();
    }
}
