using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Fentadex.Model.News
{
    public static partial class CollectionExtensions
    {
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Predicate<T> predicate)
        {
            // Walks backwards, so RemoveAt shifts only indices already visited.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (predicate(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }
        }

        public static void QuickSort<T>(this ObservableCollection<T> collection, Comparison<T> comparison = null)
        {
            // Sorts the whole range in place; an empty collection passes bounds 0 and -1.
            QuickSort(collection, 0, collection.Count - 1, comparison);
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

        static void Swap<T>(ObservableCollection<T> collection, int left, int right)
        {
            // Each indexer set raises its own change notification.
            var temp = collection[right];
            collection[right] = collection[left];
            collection[left] = temp;
        }
    }
}
