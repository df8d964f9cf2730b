using System.Runtime.Serialization;
using Prism.Mvvm;

namespace Fentadex.Model.News
{
    /// <summary>
    /// The quick poll of a post as the requesting user sees it. Order values are protobuf-net tags.
    /// </summary>
    [DataContract]
    public class QuickPollContext : BindableBase
    {
        bool hasUserResponded;
        QuickPollResults results;

        [DataMember(Order = 1)]
        public QuickPollDefinition Definition { get; set; }

        [DataMember(Order = 2)]
        public bool HasUserResponded
        {
            get { return hasUserResponded; }
            set { SetProperty(ref hasUserResponded, value); }
        }

        [DataMember(Order = 3)]
        public QuickPollResults Results
        {
            get { return results; }
            set { SetProperty(ref results, value); }
        }
    }
}
