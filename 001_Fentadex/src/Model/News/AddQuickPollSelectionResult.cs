/*
 * Data-contract wrapper whose only serialized member holds quick poll results.
 */
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    [DataContract]
    public class AddQuickPollSelectionResult
    {
        [DataMember(Order = 1)]
        public QuickPollResults Results { get; set; }
    }
}
