/*
 * Popup for editing the connections of one live-streaming target. SetEntryData links a local event
 * list to the target's own connection list and tells the connections manager whether the target is
 * custom; that manager is bound to the local list in Awake. While the panel is open, additions to
 * and removals from the linked list save player prefs and refresh the view. Delete requests from
 * the manager remove the item from the target's list. Creating and deleting entries also report to
 * the tracking manager.
 */
using Studio2.Scripts.Models;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Jalvorix.Smartsuit.Studio;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.LiveStreamingView.UI
{
    public class LiveStreamingTargetConnectionsPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField]
        LiveStreamingConnectionsManager liveStreamingConnectionsManager;

        private readonly LinkedEventList<LiveStreamingConnectionItem> _connectionItems = new LinkedEventList<LiveStreamingConnectionItem>();

        private  global::Assets.Studio2.Scripts.Views.UI.LiveStreamingView.LiveStreamingItem _liveStreamingItem;
        
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.LIVE_STREAM_POPUP_SETTINGS_PANEL;

        protected override void Awake()
        {
            base.Awake();
            // The manager is bound once here and keeps the same list object for the panel's
            // lifetime; SetEntryData and ClearEntryData only relink or empty that list.
            liveStreamingConnectionsManager.SetDataSource(_connectionItems);
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            // These subscriptions exist only between open and close, so this panel does not save
            // list changes made while it is closed.
            liveStreamingConnectionsManager.onDeleteEntry += LiveStreamingConnectionsManager_onDeleteEntry;
            _connectionItems.onItemAdded += ConnectionItems_onItemAdded;
            _connectionItems.onItemRemoved += ConnectionItems_onItemRemoved;
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            liveStreamingConnectionsManager.onDeleteEntry -= LiveStreamingConnectionsManager_onDeleteEntry;
            _connectionItems.onItemAdded -= ConnectionItems_onItemAdded;
            _connectionItems.onItemRemoved -= ConnectionItems_onItemRemoved;
        }

        private void LiveStreamingConnectionsManager_onDeleteEntry(object sender, LiveStreamingConnectionItem e)
        {
            // Removes the item from the target's own list, which is the list passed to
            // _connectionItems.LinkTo in SetEntryData.
            _liveStreamingItem.liveStreamingConnectionItems.Remove(e);
            RaiseOnValueChanged();
        }

        private void ConnectionItems_onItemRemoved(object sender, LiveStreamingConnectionItem e)
        {
            SaveAndRaise();
        }

        private void ConnectionItems_onItemAdded(object sender, LiveStreamingConnectionItem e)
        {
            SaveAndRaise();
        }

        public void Initialize(IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _mixPanelTrackingManager = mixPanelTrackingManager;
        }

        public void SetEntryData(global::Assets.Studio2.Scripts.Views.UI.LiveStreamingView.LiveStreamingItem item)
        {
            _liveStreamingItem = item;
            _connectionItems.LinkTo(item.liveStreamingConnectionItems);
            // Only the Custom target marks the manager as holding custom items.
            liveStreamingConnectionsManager.SetIsCustomItem(item.target == LiveStreamingTarget.Custom);
            RaiseOnValueChanged();
        }

        public void ClearEntryData()
        {
            _liveStreamingItem = null;
            _connectionItems.UnLinkAndClear();
        }

        private void SaveAndRaise()
        {
            StudioRuntimeUnity.playerPrefs.Save();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// With no entry data yet, the icon of the Custom target is used.
        /// </summary>
        public Sprite EntryIcon => StudioIconManager.Config.liveStreamingIcons.livestreamingPlugins[_liveStreamingItem?.target ?? LiveStreamingTarget.Custom];

        public string PluginName => _liveStreamingItem?.name;

        public string EmptyStateText => "Add a connection for " + PluginName + " to start streaming to it";

        public bool HasNoEntries => _connectionItems.Count == 0;

        public void CreateConnectionEntry()
        {
            // Requires a prior SetEntryData call; with no entry data, _liveStreamingItem is null
            // and this line throws.
            _liveStreamingItem.liveStreamingConnectionItems.Add(LiveStreamingConnectionItem.CreateDefaultItemFor(_liveStreamingItem.target));
            _mixPanelTrackingManager.TrackLiveStreamConnectionAdded(_liveStreamingItem.target);
        }

        public void DeleteConnectionEntry(LiveStreamingConnectionItem entry)
        {
            _liveStreamingItem.liveStreamingConnectionItems.Remove(entry);
            _mixPanelTrackingManager.TrackLiveStreamConnectionDeleted(_liveStreamingItem.target);
            RaiseOnValueChanged();
        }
    }
}
