/*
 * Keeps a filtered, sorted and size-limited mirror of another read-only event list, and raises its
 * own add, remove and move events as that mirror changes. A rule object supplies the filter, sort
 * and limit steps, and each refresh runs them in that order over the source and then reconciles
 * the stored list to the result. Add and remove events from the source trigger refreshes. While
 * the source reports a multi-item sync, refreshes are held back, and one refresh runs when the
 * sync ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.FilteredEventLists
{
    [Serializable]
    public class FilteredReadOnlyEventList :
        IReadOnlyEventList,
        IDisposable
    {
        public event EventHandler<object> onObjectAdded;
        public event EventHandler<object> onObjectRemoved;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectAddedAt;
        public event EventHandler<EventArgsMovedObject<object>> onObjectMoved;
        public event EventHandler<EventArgsObjectIndex<object>> onObjectRemovedAt;
        public event EventHandler<bool> onMultipleItemSyncing;

        private IReadOnlyEventList _eventList;
        /// <summary>
        /// Set from the source's sync event. While it is true, add and remove notifications are
        /// ignored, so a whole batch produces a single refresh.
        /// </summary>
        private bool _isSyncing = false;

        private readonly List<object> _filteredList = new List<object>();

        public FilteredEventListRuleObject FilterRule { get; private set; }

        public FilteredReadOnlyEventList() { }

        public FilteredReadOnlyEventList (FilteredEventListRuleObject filterRule, IReadOnlyEventList eventList)
        {
            // The rule must be set first, because assigning the source refreshes at once and that
            // refresh throws when no rule is set.
            UpdateFilterRule(filterRule);
            AssignEventList(eventList);
        }

        public void UpdateFilterRule(FilteredEventListRuleObject filterRule)
        {
            FilterRule = filterRule;
        }

        public void AssignEventList(IReadOnlyEventList eventList)
        {
            // Detaches from any previous source and removes every current item with events, so
            // listeners see the old contents leave before the new ones arrive.
            ClearEventList();

            _eventList = eventList;
            AddListeners();

            UpdateFilteredList();
        }

        public void AddListeners()
        {
            // Only add, remove and sync events are watched. The source's indexed and move events
            // are not subscribed.
            _eventList.onObjectAdded += EventList_onObjectAdded;
            _eventList.onObjectRemoved += EventList_onObjectRemoved;
            _eventList.onMultipleItemSyncing += EventList_onMultipleItemSyncing;
        }

        public void UpdateFilteredList()
        {
            if (FilterRule == null) throw new Exception("Trying to filter list without rule.");
            var filteredList = FilterRule.FilterList(_eventList as IEnumerable<object>);
            filteredList = FilterRule.SortList(filteredList);
            filteredList = FilterRule.LimitList(filteredList);

            MirrorFilteredListToUpdatedList(filteredList.ToList());
        }

        public void Dispose()
        {
            ClearEventList();
        }

        #region List Interface Methods
        /// <summary>
        /// The indexer and Count read the filtered mirror, not the source.
        /// </summary>
        public object this[int index] => _filteredList[index];
        public int Count => _filteredList.Count;
        public IEnumerator GetEnumerator()
        {
            return _filteredList.GetEnumerator();
        }
        public Type GetDataType()
        {
            return _eventList.GetDataType();
        }

        public bool IsSynchronized => false;
        public object SyncRoot => ((ICollection)_filteredList).SyncRoot;
        public void CopyTo(Array array, int index)
        {
            ((ICollection)_filteredList).CopyTo(array, index);
        }
        #endregion

        private void ClearEventList()
        {
            if (_eventList == null) return;

            Clear();

            _eventList.onObjectAdded -= EventList_onObjectAdded;
            _eventList.onObjectRemoved -= EventList_onObjectRemoved;
            _eventList.onMultipleItemSyncing -= EventList_onMultipleItemSyncing;
        }

        #region Filtered List Management Methods
        private void Clear()
        {
            // Iterates over a copy because RemoveFromFilteredList changes _filteredList while the
            // loop runs.
            var oldlist = new List<object>(_filteredList);
            foreach (var removedValue in oldlist)
            {
                RemoveFromFilteredList(removedValue);
            }
        }

        private void RemoveFromFilteredList(object value)
        {
            // IndexOf relies on Equals and finds the first equal entry. The reported index is that
            // entry's position before it is removed.
            var removedIndex = _filteredList.IndexOf(value);
            _filteredList.RemoveAt(removedIndex);
            onObjectRemoved?.Invoke(this, value);
            onObjectRemovedAt?.Invoke(this, new EventArgsObjectIndex<object>(value, removedIndex));
        }

        private void MirrorFilteredListToUpdatedList(List<object> incomingList)
        {
            // First pass drops items that are absent from the incoming list and raises a removal
            // event for each one.
            foreach (var value in _filteredList.Except(incomingList).ToList())
            {
                RemoveFromFilteredList(value);
            }

            // Second pass makes position i hold incomingList[i], either by relocating an existing
            // entry or by inserting a new one. For example, with current [A,B] and incoming [B,C],
            // A is removed, B already sits at 0, and C is inserted at 1 with add events.
            for (int i = 0; i < incomingList.Count; i++)
            {
                var value = incomingList[i];
                var movedValue = true;
                var index = _filteredList.IndexOf(value);

                if (index != i)
                {
                    // Found elsewhere, so the entry is pulled out and reinserted at i, which is
                    // reported as a move from its old index. For example, [A,B] to [B,A] gives B a
                    // move from 1 to 0, and A then already sits at 1. movedValue stays true only
                    // for entries not found.
                    if (index != -1)
                    {
                        movedValue = false;
                        _filteredList.Remove(value);
                    }
                    _filteredList.Insert(i, value);
                    if (movedValue)
                    {
                        onObjectAdded?.Invoke(this, value);
                        onObjectAddedAt?.Invoke(this, new EventArgsObjectIndex<object>(value, i));
                    }
                    else
                    {
                        onObjectMoved?.Invoke(this, new EventArgsMovedObject<object>(value, index, i));
                    }
                }
            }
        }
        #endregion

        #region Event List Listeners
        private void EventList_onMultipleItemSyncing(object sender, bool e)
        {
            // When the flag drops to false, one refresh catches up on every change that was
            // skipped during the batch.
            _isSyncing = e;
            if (!_isSyncing)
            {
                UpdateFilteredList();
            }
        }
        
        private void EventList_onObjectAdded(object sender, object e)
        {
            if (_isSyncing) return;

            UpdateFilteredList();
        }

        private void EventList_onObjectRemoved(object sender, object e)
        {
            if (_isSyncing) return;

            // A removal only triggers a refresh when the removed item is currently in the filtered
            // view.
            if (_filteredList.Contains(e))
            {
                UpdateFilteredList();
            }
        }
        #endregion
    }
}
