using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Fentadex.Model.News
{
    /// <summary>
    /// Post type.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
    [DataContract]
    public enum PostType
    {
        /// <summary>
        /// The user news.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
        [EnumMember]
        User = 0, 

        /// <summary>
        /// The news flash.
        /// </summary>
        [EnumMember]
        NewsFlash = 1, 

        /// <summary>
        /// The quick poll.
        /// </summary>
        [EnumMember]
        QuickPoll,
    }
}
