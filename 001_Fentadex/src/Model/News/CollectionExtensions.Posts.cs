using System.Collections.ObjectModel;
using System.Linq;

namespace Fentadex.Model.News
{
    public static partial class CollectionExtensions
    {
        public static bool HasUserLiked(this ObservableCollection<PostLike> likes, string userId)
        {
            // String equality, so a null userId matches any like whose LikerUserId is also null.
            return likes.Any(x => x.LikerUserId == userId);
        }

        /// <summary>
        /// Oldest comment first.
        /// </summary>
        public static void SortByTimestamp(this ObservableCollection<PostComment> comments)
        {
            comments.QuickSort((x, y) => x.Timestamp.CompareTo(y.Timestamp));
        }
    }
}
