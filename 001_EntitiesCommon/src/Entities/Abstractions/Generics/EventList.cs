/*
 * Each mutator changes _items while holding _lock, notes the item and index it touched, then
 * releases the lock before raising any event, so handlers run unlocked and may call back into the
 * list. Single changes fire the three add or the three remove events through RaiseAdded and
 * RaiseRemoved. AddRange and Clear wrap their per-item events in onMultipleItemSyncing, true first
 * and false last. The typed events carry T, while the object-typed ones serve callers that see the
 * list only as IReadOnlyEventList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Entities.Abstractions.Events;
using UnityEngine;

namespace Entities.Abstractions.Generics
{
    /// <summary>
    /// A list that raises an event for every item added, removed or moved, so that views and linked lists can
    /// follow it. Changes may come from any thread; enumeration walks a snapshot taken when it starts.
    /// </summary>
    [Serializable]
    public class EventList<T> : IList<T>, IReadOnlyList<T>, IEventList
    {
        // Serialized as Unity does, so that a copied object (Instantiate) gets a copy of the items.
        [SerializeField] private List<T> _items = new List<T>();
        /// <summary>
        /// SyncRoot hands this same object out, so outside code that locks SyncRoot holds up every
        /// member here.
        /// </summary>
        private readonly object _lock = new object();

        public event EventHandler<T> onItemAdded;
        public event EventHandler<T> onItemRemoved;
        public event EventHandler<object> onObjectAdded;
        public event EventHandler<object> onObjectRemoved;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectAddedAt;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectRemovedAt;
        public event EventHandler<EventArgsMovedObject<object>> onObjectMoved;
        public event EventHandler<bool> onMultipleItemSyncing;

        public EventList() { }

        public EventList(IEnumerable<T> items)
        {
            _items.AddRange(items);
        }

        public int Count
        {
            get
            {
                lock (_lock) return _items.Count;
            }
        }

        public bool IsReadOnly => false;
        public bool IsSynchronized => true;
        public object SyncRoot => _lock;

        public T this[int index]
        {
            get
            {
                lock (_lock) return _items[index];
            }
            // A replacement raises no event of its own: listeners see the old value removed at the
            // index and then the new value added at the same index.
            set
            {
                T oldValue;
                lock (_lock)
                {
                    oldValue = _items[index];
                    _items[index] = value;
                }
                RaiseRemoved(oldValue, index);
                RaiseAdded(value, index);
            }
        }

        /// <summary>
        /// The explicit interface indexer returns the item boxed as object, for callers that do not
        /// know T.
        /// </summary>
        object IReadOnlyEventList.this[int index] => this[index];

        public Type GetDataType() => typeof(T);

        public void Add(T item)
        {
            int index;
            lock (_lock)
            {
                _items.Add(item);
                index = _items.Count - 1;
            }
            RaiseAdded(item, index);
        }

        /// <summary>
        /// The input is copied before anything changes, so a lazy sequence is enumerated only once
        /// and an empty one raises no syncing events. Each item goes through Add, which takes the
        /// lock per item and reports its own index. For example, a list of 2 that gets 3 items
        /// raises added events at 2, 3 and 4.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            var toAdd = new List<T>(items);
            if (toAdd.Count == 0) return;

            onMultipleItemSyncing?.Invoke(this, true);
            try
            {
                foreach (var item in toAdd)
                {
                    Add(item);
                }
            }
            finally
            {
                // Because this runs in finally, the closing false is raised even when a handler
                // throws partway through the items.
                onMultipleItemSyncing?.Invoke(this, false);
            }
        }

        public void Insert(int index, T item)
        {
            lock (_lock)
            {
                _items.Insert(index, item);
            }
            RaiseAdded(item, index);
        }

        /// <summary>
        /// A value that is not a T throws InvalidCastException at the cast, before the list
        /// changes.
        /// </summary>
        public void Insert(int index, object value) => Insert(index, (T)value);

        /// <summary>
        /// Only the first equal item is removed, and any duplicates stay in the list.
        /// </summary>
        public bool Remove(T item)
        {
            int index;
            lock (_lock)
            {
                index = _items.IndexOf(item);
                if (index < 0) return false;
                _items.RemoveAt(index);
            }
            RaiseRemoved(item, index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item;
            lock (_lock)
            {
                item = _items[index];
                _items.RemoveAt(index);
            }
            RaiseRemoved(item, index);
        }

        /// <summary>
        /// Items are removed from the end, one per lock, so each reported index is still valid in a
        /// listener that mirrors the list. For example, [a, b, c] raises removed for c at 2, then b
        /// at 1, then a at 0.
        /// </summary>
        public void Clear()
        {
            if (Count == 0) return;

            onMultipleItemSyncing?.Invoke(this, true);
            try
            {
                while (true)
                {
                    T item;
                    int index;
                    lock (_lock)
                    {
                        index = _items.Count - 1;
                        if (index < 0) break;
                        item = _items[index];
                        _items.RemoveAt(index);
                    }
                    RaiseRemoved(item, index);
                }
            }
            finally
            {
                onMultipleItemSyncing?.Invoke(this, false);
            }
        }

        /// <summary>
        /// Moves the item at <paramref name="previousIndex"/> so that it ends up at <paramref name="nextIndex"/>.
        /// </summary>
        public void MoveObject(int previousIndex, int nextIndex)
        {
            // nextIndex counts positions after the removal, so [a, b, c] moved from 0 to 2 becomes
            // [b, c, a]. Equal indices change nothing and raise nothing.
            if (previousIndex == nextIndex) return;

            T item;
            lock (_lock)
            {
                item = _items[previousIndex];
                _items.RemoveAt(previousIndex);
                _items.Insert(nextIndex, item);
            }
            onObjectMoved?.Invoke(this, new EventArgsMovedObject<object>(item, previousIndex, nextIndex));
        }

        public int IndexOf(T item)
        {
            lock (_lock) return _items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            lock (_lock) return _items.Contains(item);
        }

        public bool Exists(Predicate<T> match)
        {
            lock (_lock) return _items.Exists(match);
        }

        public T Find(Predicate<T> match)
        {
            lock (_lock) return _items.Find(match);
        }

        public List<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
        {
            lock (_lock) return _items.ConvertAll(converter);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_lock) _items.CopyTo(array, arrayIndex);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (_lock) ((ICollection)_items).CopyTo(array, index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> snapshot;
            // The copy is made under the lock, so a loop over the list may change it without
            // breaking the enumerator, but it will not see those changes.
            lock (_lock) snapshot = new List<T>(_items);
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void RaiseAdded(T item, int index)
        {
            // Events fire in this order: typed, then object, then indexed. A handler that throws
            // stops the ones after it.
            onItemAdded?.Invoke(this, item);
            onObjectAdded?.Invoke(this, item);
            onObjectAddedAt?.Invoke(this, new EventArgsObjectIndex<object>(item, index));
        }

        private void RaiseRemoved(T item, int index)
        {
            onItemRemoved?.Invoke(this, item);
            onObjectRemoved?.Invoke(this, item);
            onObjectRemovedAt?.Invoke(this, new EventArgsObjectIndex<object>(item, index));
        }
    }
}
