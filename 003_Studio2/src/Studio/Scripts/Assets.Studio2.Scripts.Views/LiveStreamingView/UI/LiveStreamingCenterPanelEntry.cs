/*
 * Shows one live-streaming target as a card with its icon, its name and a summary of its
 * forwarding targets. While the card exists, it listens for items being added to or removed from
 * the shared live-forward list, and one frame later it recomputes whether it is the last child of
 * its parent. Its button opens the connections popup for this target. When that popup closes, the
 * card refreshes the summary text.
 */
using System;
using System.Collections;
using Jalvorix.Smartsuit.Studio;
using Studio.LiveStreamFrames.Structs;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.LiveStreamingView.UI
{
    public class LiveStreamingCenterPanelEntry : DataViewEntryWithProperty<global::Assets.Studio2.Scripts.Views.UI.LiveStreamingView.LiveStreamingItem>
    {
        protected override string ViewName => value.name;

        /// <summary>
        /// Falls back to the default sprite when the icon stored for this target is null.
        /// </summary>
        public Sprite TargetSprite => StudioIconManager.Config.liveStreamingIcons.livestreamingPlugins[value.target] ?? StudioIconManager.Config.defaultSprite;

        public string EntryName => value.name;
        
        /// <summary>
        /// Starts true and is recomputed only after an item is added to or removed from the
        /// live-forward list while the card is active.
        /// </summary>
        public bool IsLastElement { get; private set; } = true;

        public string LiveForwardingTargets { get; private set; } = "";

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            StudioUIManager.config.liveForwardItems.onObjectAdded += LiveForwardItems_onObjectAdded;
            StudioUIManager.config.liveForwardItems.onObjectRemoved += LiveForwardItems_onObjectRemoved;
            // The summary is computed here and again only when the connections popup closes.
            LiveForwardingTargets = StudioUIManager.config.GetTextForLiveStreamingItem(value);
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            StudioUIManager.config.liveForwardItems.onObjectAdded -= LiveForwardItems_onObjectAdded;
            StudioUIManager.config.liveForwardItems.onObjectRemoved -= LiveForwardItems_onObjectRemoved;
        }

        /// <summary>The card's button: opens the connections popup with this card's target.</summary>
        public void OpenConnectionsPanel()
        {
            var panel = FloatingPanel.Get<LiveStreamingTargetConnectionsPanel>(FloatingPanelIdentity.LIVE_STREAM_POPUP_SETTINGS_PANEL);
            panel.SetEntryData(value);
            panel.onPanelClose += ConnectionsPanel_onPanelClose;
            panel.OpenFloatingPanel();
        }

        private void ConnectionsPanel_onPanelClose(object sender, EventArgs e)
        {
            ((FloatingPanel)sender).onPanelClose -= ConnectionsPanel_onPanelClose;
            LiveForwardingTargets = StudioUIManager.config.GetTextForLiveStreamingItem(value);
            RaiseOnValueChanged();
        }

        private void LiveForwardItems_onObjectAdded(object sender, object e)
        {
            CheckLastElementWithOneFrameDelay();
        }

        private void LiveForwardItems_onObjectRemoved(object sender, object e)
        {
            CheckLastElementWithOneFrameDelay();
        }

        private void CheckLastElementWithOneFrameDelay()
        {
            // StartCoroutine cannot run on an inactive object, so inactive cards skip the check.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CheckElementCoroutine());
            }
        }

        private IEnumerator CheckElementCoroutine()
        {
            // Waiting one frame lets the parent's child list reflect the add or remove before the
            // position is read.
            yield return null;
            IsLastElement = CheckIfLastElement();
            RaiseOnValueChanged();
        }

        private bool CheckIfLastElement()
        {
            // Example: with three cards under the parent, only the card at child index 2 reports
            // true.
            int childCountIndexLastElement = (transform.parent.childCount - 1);
            Transform lastTransformWithoutEmptyCards = transform.parent.GetChild(childCountIndexLastElement);
            if (transform == lastTransformWithoutEmptyCards)
            {
                return true;
            }
            return false;
        }
    }
}
