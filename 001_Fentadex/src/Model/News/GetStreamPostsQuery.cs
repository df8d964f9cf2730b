using System;
using System.Runtime.Serialization;

namespace Fentadex.Model.News
{
    /// <summary>
    /// Asks for up to Count posts published before Boundary. Order values are protobuf-net tags.
    /// </summary>
    [DataContract]
    public class GetStreamPostsQuery : IObjectWithRequestingUserId
    {
        [DataMember(Order = 1)]
        public DateTimeOffset Boundary { get; set; }

        [DataMember(Order = 2)]
        public int Count { get; set; }

        [DataMember(Order = 3)]
        public string RequestingUserId { get; set; }
    }
}
