/*
 * Checks the list views built on EventList. FilteredReadOnlyEventList applies a rule's filter,
 * sort and limit to a live source and reports its changes. LinkedEventList mirrors one source
 * until it is unlinked, and MultipleLinkedEventList combines several sources. The index events
 * that EventList itself raises are checked too. Views are checked both by reading them and by
 * replaying their events into a plain list.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Events;
using Entities.Abstractions.Generics;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using Xunit;

namespace Studio2.Tests.Core
{
    // Job C5 (list views): the first commit's FilteredReadOnlyEventList, LinkedEventList and MultipleLinkedEventList
    // over live event lists.
    public class LinkedListViewsTests
    {
        private class Scene
        {
            public string Name;
            public int Edits;
            public bool IsSample;
            public override string ToString() => Name;
        }

        // Non-sample scenes, most edited first, at most three.
        private class MostEditedScenesRule : FilteredEventListRule<Scene>
        {
            /// <summary>
            /// Sample scenes are dropped whatever their edit count, so "sample" with 9 edits never
            /// appears.
            /// </summary>
            public override IEnumerable<Scene> FilterList(IEnumerable<Scene> listToFilter) => listToFilter.Where(s => !s.IsSample);
            public override IEnumerable<Scene> SortList(IEnumerable<Scene> listToSort) => listToSort.OrderByDescending(s => s.Edits);
            public override IEnumerable<Scene> LimitList(IEnumerable<Scene> listToLimit) => listToLimit.Take(3);
        }

        private static Scene S(string name, int edits, bool isSample = false) => new Scene { Name = name, Edits = edits, IsSample = isSample };

        /// <summary>
        /// Takes objects because the filtered list is untyped; each item is cast back to Scene.
        /// </summary>
        private static string Names(IEnumerable<object> list) => string.Join(",", list.Cast<Scene>().Select(s => s.Name));

        [Fact]
        public void FilteredList_FiltersSortsAndLimitsTheLiveSource()
        {
            var source = new EventList<Scene> { S("a", 1), S("sample", 9, true), S("b", 5) };
            var filtered = new FilteredReadOnlyEventList(new MostEditedScenesRule(), source);
            var view = new List<object>();
            // Replays the filtered list's events into view, so the last assertion checks that the
            // events agree with the list's contents.
            filtered.onObjectAddedAt += (s, e) => view.Insert(e.index, e.value);
            filtered.onObjectMoved += (s, e) => { view.RemoveAt(e.previousIndex); view.Insert(e.nextIndex, e.value); };
            // onObjectRemoved passes the removed item itself, so it is removed from view by value.
            filtered.onObjectRemoved += (s, e) => view.Remove(e);
            view.AddRange(filtered.Cast<object>());

            Assert.Equal("b,a", Names(filtered.Cast<object>()));

            var c = S("c", 3);
            source.Add(c);
            source.Add(S("d", 7));
            // With a(1), b(5), c(3) and d(7), the top three are d, b, c, and a falls outside the
            // limit.
            Assert.Equal("d,b,c", Names(filtered.Cast<object>()));
            Assert.Equal(typeof(Scene), filtered.GetDataType());

            source.Remove(c);
            // Removing c lets a back into the top three.
            Assert.Equal("d,b,a", Names(filtered.Cast<object>()));
            Assert.Equal(Names(filtered.Cast<object>()), Names(view));
        }

        [Fact]
        public void FilteredList_RefiltersOnceWhenABulkChangeEnds()
        {
            var source = new EventList<Scene> { S("a", 1) };
            var filtered = new FilteredReadOnlyEventList(new MostEditedScenesRule(), source);
            var changes = 0;
            filtered.onObjectAddedAt += (s, e) => changes++;
            filtered.onObjectRemoved += (s, e) => changes++;

            // Going from [a] to w, z, y takes three additions and one removal, which makes four
            // events and not one per added source item.
            source.AddRange(new[] { S("x", 2), S("y", 3), S("z", 4), S("w", 5) });
            Assert.Equal("w,z,y", Names(filtered.Cast<object>()));
            Assert.Equal(4, changes);

            source.Clear();
            Assert.Empty(filtered);
        }

        [Fact]
        public void LinkedList_MirrorsInsertsRemovalsAndMovesUntilUnlinked()
        {
            var source = new EventList<string> { "a", "b" };
            var linked = new LinkedEventList<string>();
            linked.LinkTo(source);

            source.Insert(1, "x");
            source.Add("c");
            // Trace: a,b, then x inserted at 1 gives a,x,b; adding c gives a,x,b,c; moving index 0
            // to 3 gives x,b,c,a; removing index 0 gives b,c,a.
            source.MoveObject(0, 3);
            source.RemoveAt(0);
            Assert.Equal(new[] { "b", "c", "a" }, linked.ToArray());
            Assert.Equal(source.ToArray(), linked.ToArray());

            // After unlinking, later changes to the source no longer reach this list.
            linked.UnLinkAndClear();
            source.Add("d");
            Assert.Empty(linked);
        }

        [Fact]
        public void MultipleLinkedList_KeepsTheUnionOfItsSources()
        {
            var suits = new EventList<string> { "suit1" };
            var gloves = new EventList<string> { "gloveL", "gloveR" };
            var all = new MultipleLinkedEventList<string>();
            IEventList addedList = null;
            all.onLinkedListAdded += (s, l) => addedList = l;

            all.AddLinkedList(suits);
            all.AddLinkedList(gloves);
            // Linking gloves a second time does not duplicate its entries, so Count stays 3.
            all.AddLinkedList(gloves);
            Assert.Same(gloves, addedList);
            Assert.Equal(3, all.Count);

            suits.Add("suit2");
            gloves.Remove("gloveL");
            // New items go to the end of the union, so suit2 follows gloveR, not suit1.
            Assert.Equal(new[] { "suit1", "gloveR", "suit2" }, all.ToArray());

            all.RemoveLinkedList(suits);
            suits.Add("suit3");
            // Removing a source drops its items and stops following it, so suit3 never appears.
            Assert.Equal(new[] { "gloveR" }, all.ToArray());
        }

        [Fact]
        public void EventList_ReportsIndexesOfAddsRemovesAndMoves()
        {
            var list = new EventList<string> { "a", "b", "c" };
            var log = new List<string>();
            list.onObjectAddedAt += (s, e) => log.Add($"+{e.value}@{e.index}");
            list.onObjectRemovedAt += (s, e) => log.Add($"-{e.value}@{e.index}");
            list.onObjectMoved += (s, e) => log.Add($"{e.value}:{e.previousIndex}>{e.nextIndex}");

            list.Insert(0, "z");
            list.Remove("b");
            list.MoveObject(0, 2);
            Assert.False(list.Remove("missing"));

            // Trace: z inserted at 0 gives z,a,b,c; b is removed at index 2, giving z,a,c; z moves
            // from 0 to 2, giving a,c,z; the failed Remove logs nothing.
            Assert.Equal(new[] { "+z@0", "-b@2", "z:0>2" }, log);
            Assert.Equal(new[] { "a", "c", "z" }, list.ToArray());
        }
    }
}
