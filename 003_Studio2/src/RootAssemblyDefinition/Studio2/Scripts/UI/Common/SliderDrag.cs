using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// This scripts allows Slider to be drag events to be requested to the users
    /// </summary>
    public class SliderDrag : MonoBehaviour, IPointerUpHandler
    {
        [SerializeField]
        Slider slider;

        /// <summary>
        /// This event emmise the value of Slider onSliderEndDrag
        /// </summary>
        public event EventHandler<float> onSliderEndDrag;

        /// <inheritdoc cref="IPointerUpHandler.OnPointerUp"/>
        public void OnPointerUp(PointerEventData eventData)
        {
            onSliderEndDrag?.Invoke(this, slider.value);
        }
    }
}
