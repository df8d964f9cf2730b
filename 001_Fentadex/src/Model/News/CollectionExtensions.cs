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

        static void Swap<T>(ObservableCollection<T> collection, int left, int right)
        {
            // Each indexer set raises its own change notification.
            var temp = collection[right];
            collection[right] = collection[left];
            collection[left] = temp;
        }
    }
}
