using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    /// <summary>
    /// A web link shown under a post. Order values are protobuf-net tags; keep them fixed.
    /// </summary>
    [DataContract]
    public class PostLink
    {
        [DataMember(Order = 1)]
        public string Url { get; set; }

        [DataMember(Order = 2)]
        public string ImageUrl { get; set; }

        [DataMember(Order = 3)]
        public string Title { get; set; }

        [DataMember(Order = 4)]
        public string Description { get; set; }
    }
}
