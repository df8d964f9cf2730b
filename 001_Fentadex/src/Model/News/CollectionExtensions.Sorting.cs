using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Fentadex.Model.News
{
    public static partial class CollectionExtensions
    {
        public static bool HasUserLiked(this ObservableCollection<PostLike> likes, string userId)
        {
            return likes.Any(x => x.LikerUserId == userId);
        }

        /// <summary>
        /// Oldest comment first.
        /// </summary>
        public static void SortByTimestamp(this ObservableCollection<PostComment> comments)
        {
            comments.QuickSort((x, y) => x.Timestamp.CompareTo(y.Timestamp));
        }

        /// <summary>
        /// Sorts the items from left to right inclusive in place around the last item as pivot;
        /// without a comparison the default comparer of T is used. Items already in place are not
        /// touched, so a sorted range raises no change.
        /// </summary>
        static void QuickSort<T>(ObservableCollection<T> collection, int left, int right, Comparison<T> comparison)
        {
            if (left >= right)
            {
                return;
            }

            comparison = comparison ?? Comparer<T>.Default.Compare;
            var pivot = collection[right];
            var store = left;
            for (var i = left; i < right; i++)
            {
                if (comparison(collection[i], pivot) < 0)
                {
                    if (i != store)
                    {
                        Swap(collection, i, store);
                    }
                    store++;
                }
            }

            if (store != right)
            {
                Swap(collection, store, right);
            }

            QuickSort(collection, left, store - 1, comparison);
            QuickSort(collection, store + 1, right, comparison);
        }
    }
}
