/*
 * Creates connection entries, stamps each one with the current custom-item flag, and relays each
 * entry's delete request as its own onDeleteEntry event carrying the item.
 */
using System;
using Entities.Abstractions.Generics;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.Models;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    public class LiveStreamingConnectionsManager : EntryGenericInstancer<LiveStreamingConnectionEntry>
    {
        public event EventHandler<LiveStreamingConnectionItem> onDeleteEntry;
        
        /// <summary>
        /// Read only when an entry is created, so SetIsCustomItem must be called before entries are
        /// instanced to affect them. Existing entries keep their flag.
        /// </summary>
        private bool _isCustomItem;

        protected override void OnEntryToBeCreated(LiveStreamingConnectionEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.SetIsCustomItem(_isCustomItem);
            entry.onDeleteEntry += Entry_onDeleteEntry;
        }

        protected override void OnEntryToBeDestroyed(LiveStreamingConnectionEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onDeleteEntry -= Entry_onDeleteEntry;
        }

        private void Entry_onDeleteEntry(object sender, LiveStreamingConnectionItem e)
        {
            onDeleteEntry?.Invoke(this, e);
        }

        public void SetIsCustomItem(bool value)
        {
            _isCustomItem = value;
        }
    }
}
