/*
 * Floating panel that holds a playback speed slider value. The float value is cast to int to look
 * up a speed multiplier and its display text. UpdateSliderValue only syncs the view.
 * OnSliderValueChanged also fires onPlaybackSpeedChanged with the multiplier. While the panel is
 * open, the close-popup shortcut closes it.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Views.PlaybackView.UI;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.FloatingPanels
{
    public class PlaybackSpeedFloatingPanel : FloatingPanelSerializedProperty
    {
        public event EventHandler<float> onPlaybackSpeedChanged;

        public float SliderValue { get; private set; }

        public string PlaybackSpeedText => PlaybackSpeedUtilities.GetPlaybackSpeedString(_playbackSpeedMultiplier);
        /// <summary>
        /// The int cast truncates, so a slider value of 2.7 looks up the multiplier for step 2.
        /// </summary>
        private float _playbackSpeedMultiplier => PlaybackSpeedUtilities.GetPlaybackSpeedMultiplier((int)SliderValue);

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.TIMELINE_PLAYBACK_SPEED_PANEL;

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("close-popup", CloseFloatingPanel);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            // Passes the same method group that was subscribed on open, so the handler is matched
            // and removed.
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("close-popup", CloseFloatingPanel);
        }
        /// <summary>
        /// Sets the value without raising onPlaybackSpeedChanged, so a speed pushed in from outside
        /// does not fire the speed event back.
        /// </summary>
        public void UpdateSliderValue(float sliderValue)
        {
            SliderValue = sliderValue;
            RaiseOnValueChanged();
        }

        public void OnSliderValueChanged(float sliderValue)
        {
            SliderValue = sliderValue;
            RaiseOnValueChanged();
            onPlaybackSpeedChanged?.Invoke(this, _playbackSpeedMultiplier);
        }
    }
}
