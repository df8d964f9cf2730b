using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Fentadex.Model
{
    /// <summary>
    /// A collection kept in its comparer's order (an item goes after those that compare equal to
    /// it) that reports every change. With trackItemChanges, an item that raises PropertyChanged
    /// and no longer sorts where it stands is moved to its new place; the two-argument form tracks
    /// them too (SurveyQuestion.HandleMove renumbers the choices in list order after a move).
    /// </summary>
    public class ObservableSortedList<T> : ICollection<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<T> items;
        private readonly IComparer<T> comparer;
        private readonly bool trackItemChanges;

        public ObservableSortedList(int capacity, IComparer<T> comparer)
            : this(capacity, comparer, true)
        {
        }

        public ObservableSortedList(int capacity, IComparer<T> comparer, bool trackItemChanges)
        {
            this.items = new List<T>(capacity);
            // A null comparer falls back to Comparer<T>.Default, which throws on the first
            // comparison if T is not comparable.
            this.comparer = comparer ?? Comparer<T>.Default;
            this.trackItemChanges = trackItemChanges;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Count => this.items.Count;

        public bool IsReadOnly => false;

        public T this[int index] => this.items[index];

        public void Add(T item)
        {
            var index = this.Insert(item);
            // Track always detaches before attaching, so an item added twice holds one handler,
            // and removing either copy detaches it.
            this.Track(item, true);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            // Looks the item up by Equals, not by the comparer, so an item that only sorts equal
            // is not removed.
            var index = this.items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            this.items.RemoveAt(index);
            this.Track(item, false);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void Clear()
        {
            // Handlers are detached before the list empties, because the Reset event carries no
            // items to detach later.
            foreach (var item in this.items)
            {
                this.Track(item, false);
            }
            this.items.Clear();
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item) => this.items.Contains(item);

        public int IndexOf(T item) => this.items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => this.items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        // IList, for bindings that take a list (CarouselLayout.ItemsSource): read by index; the order stays the comparer's.
        object IList.this[int index] { get => this.items[index]; set => throw new NotSupportedException(); }
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => ((ICollection)this.items).SyncRoot;
        /// <summary>
        /// IndexOf returns the first equal item, which can differ from where this add went when
        /// duplicates exist.
        /// </summary>
        int IList.Add(object value) { this.Add((T)value); return this.IndexOf((T)value); }
        bool IList.Contains(object value) => value is T item && this.Contains(item);
        int IList.IndexOf(object value) => value is T item ? this.IndexOf(item) : -1;
        void IList.Insert(int index, object value) => throw new NotSupportedException();
        void IList.Remove(object value) { if (value is T item) this.Remove(item); }
        /// <summary>
        /// Removes the first item equal to the one at index, which is a different position when
        /// duplicates exist.
        /// </summary>
        void IList.RemoveAt(int index) => this.Remove(this.items[index]);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)this.items).CopyTo(array, index);

        /// <summary>
        /// Inserts after the last item that sorts before or equal to the new one; returns where.
        /// </summary>
        private int Insert(T item)
        {
            int low = 0, high = this.items.Count;
            while (low < high)
            {
                var middle = (low + high) / 2;
                // Using <= walks past equal items, so a new item lands after its equals: inserting
                // 5 into [3,5,7] gives index 2.
                if (this.comparer.Compare(this.items[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            this.items.Insert(low, item);
            return low;
        }

        private void Track(T item, bool attach)
        {
            var notifying = item as INotifyPropertyChanged;
            if (this.trackItemChanges && notifying != null)
            {
                notifying.PropertyChanged -= this.OnItemPropertyChanged;
                if (attach)
                {
                    notifying.PropertyChanged += this.OnItemPropertyChanged;
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (T)sender;
            var index = this.items.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            var last = this.items.Count - 1;
            // Only the neighbours are checked: an item that still sorts between them, or ties with
            // them, stays put and raises no event.
            if ((index > 0 && this.comparer.Compare(this.items[index - 1], item) > 0) ||
                (index < last && this.comparer.Compare(item, this.items[index + 1]) > 0))
            {
                this.items.RemoveAt(index);
                var newIndex = this.Insert(item);
                // newIndex is found after the RemoveAt, so it is the item's place in the final
                // list, as a Move event needs.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, index));
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Count and Item[] are raised before CollectionChanged on every change, including a
            // Move, which leaves Count as it was.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Count)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            this.CollectionChanged?.Invoke(this, e);
        }
    }
}
