/*
 * Links a UI slider to animation playback time. User drags and clicks report the slider value
 * through onAnimationTimeUpdated, with clicks first raising onPlaybackHeadClicked. SetSliderValue
 * moves the slider from code without raising that event.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.PlaybackView.UI
{
    public class PlaybackHead : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] Slider slider;
        bool updateAnimation = true;

        public event EventHandler onPlaybackHeadClicked;
        public event EventHandler<float> onAnimationTimeUpdated;

        void Start()
        {
            slider.onValueChanged.AddListener(UpdateAnimationTime);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            onPlaybackHeadClicked?.Invoke(this, EventArgs.Empty);
            // Re-sends the current value because a click that doesn't move the handle changes
            // nothing, so onValueChanged won't fire.
            UpdateAnimationTime(slider.value);
        }

        public void SetSliderValue(float value)
        {
            // The slider raises onValueChanged during this assignment, so the flag must be down
            // first.
            updateAnimation = false;
            slider.value = value;
            updateAnimation = true;
        }

        void UpdateAnimationTime(float time)
        {
            if (updateAnimation)
            {
                onAnimationTimeUpdated?.Invoke(this, time);
            }
        }
    }
}
