/*
 * An EventList that mirrors one other EventList item for item, at the same indices. LinkTo drops
 * any previous link and content, copies the source's current items, then follows its add, remove
 * and move events. UnLinkAndClear empties the mirror and stops following.
 */
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models
{
    public class LinkedEventList<T> : EventList<T>
    {
        EventList<T> _listToLink;

        public void LinkTo(EventList<T> ListToLink)
        {
            UnLinkAndClear();
            // Copying before subscribing keeps both lists aligned, so the index-based inserts,
            // removals and moves raised by the source apply at the same positions here.
            AddRange(ListToLink);
            _listToLink = ListToLink;
                                               
            _listToLink.onObjectAddedAt += ListToLink_onObjectAddedAt;
            _listToLink.onObjectRemovedAt += ListToLink_onObjectRemovedAt;
            _listToLink.onObjectMoved += ListToLink_onObjectMoved;
        }

        public void UnLinkAndClear()
        {
            Clear();
            if (_listToLink != null)
            {
                _listToLink.onObjectAddedAt -= ListToLink_onObjectAddedAt;
                _listToLink.onObjectRemovedAt -= ListToLink_onObjectRemovedAt;
                _listToLink.onObjectMoved -= ListToLink_onObjectMoved;
                _listToLink = null;
            }
        }

        private void ListToLink_onObjectRemovedAt(object sender, EventArgsObjectIndex<object> e)
        {
            RemoveAt(e.index);
        }

        private void ListToLink_onObjectAddedAt(object sender, EventArgsObjectIndex<object> e)
        {
            Insert(e.index, e.value);
        }

        private void ListToLink_onObjectMoved(object sender, EventArgsMovedObject<object> e)
        {
            MoveObject(e.previousIndex, e.nextIndex);
        }
    }
}
