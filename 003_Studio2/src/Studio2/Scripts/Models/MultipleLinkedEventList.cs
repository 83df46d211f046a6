/*
 * An EventList holding the combined items of several source lists. Adding a source copies its
 * items in and follows its item added and removed events. Removing a source takes its items back
 * out and stops following it. onLinkedListAdded and onLinkedListRemoved fire after the set of
 * sources has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models
{
    public class MultipleLinkedEventList<T> : EventList<T>
    {
        private readonly List<IEventList> linkedLists = new List<IEventList>();
        public EventHandler<IEventList> onLinkedListAdded;
        public EventHandler<IEventList> onLinkedListRemoved;

        public virtual void AddLinkedList(EventList<T> listToLink)
        {
            // A source that is already linked is ignored, so its items are never copied in twice.
            if (linkedLists.Contains(listToLink))
            {
                return;
            }

            linkedLists.Add(listToLink);

            AddRange(listToLink);

            listToLink.onItemAdded += ListToLink_onItemAdded;
            listToLink.onItemRemoved += ListToLink_onItemRemoved;

            onLinkedListAdded?.Invoke(this, listToLink);
        }

        public virtual void AddLinkedList<G>(EventList<G> listToLink) where G : T
        {
            if (linkedLists.Contains(listToLink))
            {
                return;
            }

            linkedLists.Add(listToLink);

            // Each item of the G list is cast to T through object, which holds because G is T or
            // derives from it.
            AddRange(listToLink.ConvertAll(x => (T)(object)x));

            listToLink.onItemAdded += (s, e) => ListToLink_onItemAdded(s, e);
            listToLink.onItemRemoved += (s, e) => ListToLink_onItemRemoved(s, e);

            onLinkedListAdded?.Invoke(this, listToLink);
        }

        public virtual void RemoveLinkedList(EventList<T> listToUnlink)
        {
            if (!linkedLists.Contains(listToUnlink))
            {
                return;
            }

            linkedLists.Remove(listToUnlink);

            //Undo if done when adding this device
            foreach (var item in listToUnlink)
            {
                // Only items still present are removed, so items already dropped through
                // onItemRemoved are skipped.
                if (Contains(item))
                {
                    Remove(item);
                }
            }

            listToUnlink.onItemAdded -= ListToLink_onItemAdded;
            listToUnlink.onItemRemoved -= ListToLink_onItemRemoved;

            onLinkedListRemoved?.Invoke(this, listToUnlink);
        }

        public virtual void RemoveAllAndClear()
        {
            // Iterates over a copy because RemoveLinkedList removes from linkedLists during the
            // loop. Sources that are not EventList<T>, such as lists of a derived item type, are
            // only dropped from the set and reported.
            foreach (var item in linkedLists.ToList())
            {
                var list = item as EventList<T>;
                if (list != null)
                {
                    RemoveLinkedList(list);
                }
                else
                {
                    linkedLists.Remove(item);
                    onLinkedListRemoved?.Invoke(this, item);
                }
            }

            // Drops any items left, including those copied from sources that were only dropped
            // from the set.
            Clear();
        }
        
        private void ListToLink_onItemAdded(object sender, T addedItem)
        {
            Add(addedItem);
        }

        private void ListToLink_onItemRemoved(object sender, T removedItem)
        {
            Remove(removedItem);
        }
    }
}
