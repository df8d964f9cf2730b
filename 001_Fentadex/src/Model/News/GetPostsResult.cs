using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    /// <summary>
    /// A page of posts, newest first; NextPostKey is null when no older posts remain. Order values
    /// are protobuf-net tags.
    /// </summary>
    [DataContract]
    public class GetPostsResult
    {
        [DataMember(Order = 1)]
        public PostCollection Posts { get; set; } = new PostCollection();

        [DataMember(Order = 2)]
        public string NextPostKey { get; set; }
    }
}
