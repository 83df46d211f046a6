/*
 * Coordinates key selection and dragging across all graph entries created by the base instancer.
 * Each entry's selection and drag events are hooked on creation and unhooked on destruction, and
 * the handlers fan each action out to every entry. Dragging a key in one graph therefore moves the
 * selected keys of all graphs together, and selecting a single key clears the other graphs'
 * selections. A shared list of selected keys decides whether Bezier handles are shown: only when
 * at most one key is selected anywhere.
 */
using System;
using System.Collections.Generic;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.GraphView;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public class GraphElementsManager : EntryGenericInstancer<GraphInterfaceEntry>
    {
        public event EventHandler<GraphInterfaceEntry> onGraphEntryAdded;
        public event EventHandler<GraphInterfaceEntry> onGraphEntryRemoved;

        /// <summary>
        /// Holds the selected keys of every entry, kept in step by the added and removed events;
        /// handle visibility is derived from its count.
        /// </summary>
        List<GraphKey> totalSelectedKeys = new List<GraphKey>();
        /// <summary>
        /// Starts true to match an empty selection, so with zero or one key
        /// UpdateBezierHandleVisibility changes nothing.
        /// </summary>
        bool globalBezierHandleVisibilityState = true;
        
        protected override void OnEntryToBeCreated(GraphInterfaceEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            
            entry.onSelectSingleKeyInThisEntry += NewEntry_onSelectSingleKeyInThisEntry;
            entry.onSelectedKeyAdded += Entry_onSelectedKeyAdded;
            entry.onSelectedKeyRemoved += Entry_onSelectedKeyRemoved;
            entry.onKeyStartDragging += Entry_onKeyStartDragging;
            entry.onKeyDragging += Entry_onKeyDragging;
            entry.onKeyEndDragging += Entry_onKeyEndDragging;
            
            onGraphEntryAdded?.Invoke(this, entry);
        }

        void UpdateBezierHandleVisibility()
        {
            // Example: two selected keys give 2 <= 1, which is false, so handles are hidden on all
            // entries; removing one key brings the count to 1 and shows them again.
            bool newSharedStatus = totalSelectedKeys.Count <= 1;
            
            // update on state change or we will have pacman handle interactions resetting
            if (newSharedStatus != globalBezierHandleVisibilityState)
            {
                globalBezierHandleVisibilityState = newSharedStatus;
                foreach (var graphEntry in entries)
                {
                    graphEntry.SetBezierHandleVisibility(globalBezierHandleVisibilityState);
                }
            }
        }

        protected override void OnEntryToBeDestroyed(GraphInterfaceEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            
            // Deselecting while the handlers are still attached lets any removal events it raises
            // reach totalSelectedKeys.
            entry.DeselectAllKeys();
            
            entry.onSelectSingleKeyInThisEntry -= NewEntry_onSelectSingleKeyInThisEntry;
            entry.onSelectedKeyAdded -= Entry_onSelectedKeyAdded;
            entry.onSelectedKeyRemoved -= Entry_onSelectedKeyRemoved;

            entry.onKeyStartDragging -= Entry_onKeyStartDragging;
            entry.onKeyDragging -= Entry_onKeyDragging;
            entry.onKeyEndDragging -= Entry_onKeyEndDragging;
            
            onGraphEntryRemoved?.Invoke(this, entry);
        }

        public void DeleteSelectedKeys()
        {
            foreach (var graphEntry in entries)
            {
                graphEntry.DeleteSelectedKeys();
            }
        }

        /// <summary>
        /// Every entry, the sender included, is told to start, move and end dragging, so the event
        /// args from one entry drive the selected keys of all entries.
        /// </summary>
        void Entry_onKeyStartDragging(object sender, GraphKeyDragEventArgs e)
        {
            foreach (var graphEntry in entries)
            {
                graphEntry.CommandStartKeyDragging();
            }
        }
        
        void Entry_onKeyDragging(object sender, GraphKeyDragEventArgs e)
        {
            foreach (var graphEntry in entries)
            {
                graphEntry.MoveSelectedKeys(e);
            }
        }

        void Entry_onKeyEndDragging(object sender, GraphKeyDragEventArgs e)
        {
            foreach (var graphEntry in entries)
            {
                graphEntry.CommandEndKeyDragging();
            }
        }

        void Entry_onSelectedKeyAdded(object sender, GraphKey e)
        {
            totalSelectedKeys.Add(e);
            UpdateBezierHandleVisibility();
        }

        void Entry_onSelectedKeyRemoved(object sender, GraphKey e)
        {
            // List.Remove takes out only the first equal key and does nothing if the key is
            // absent.
            totalSelectedKeys.Remove(e);
            UpdateBezierHandleVisibility();
        }

        void NewEntry_onSelectSingleKeyInThisEntry(object sender, EventArgs e)
        {
            foreach (var graphEntry in entries)
            {
                if (sender == graphEntry)
                    continue;
                graphEntry.DeselectAllKeys();
            }
        }
    }
}
