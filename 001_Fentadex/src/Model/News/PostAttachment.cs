using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    /// <summary>
    /// A file attached to a post. Order values are protobuf-net tags; keep them fixed.
    /// </summary>
    [DataContract]
    public class PostAttachment
    {
        [DataMember(Order = 1)]
        public string BlobUrl { get; set; }

        [DataMember(Order = 2)]
        public string OriginalFileName { get; set; }

        [DataMember(Order = 3)]
        public string FontAwesomeText { get; set; }

        [DataMember(Order = 4)]
        public string FontAwesomeColor { get; set; }
    }
}
