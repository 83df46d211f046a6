using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// PropertyBehaviour to set the minValue and maxValue a slider can have
    /// The behaviour will set either the min value, or the max value depending on what is selected here 
    /// in the inspector
    /// </summary>
    [RequireComponent(typeof(Slider))]
    public class UIPropertyBehaviourSliderMinMaxValue : UIPropertyBehaviour
    {
        private Slider     _slider;
        [SerializeField] private MinMaxOptions minOrMax;

        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.Float;

            TryGetComponent(out _slider);

            OnReadValueAsFloat.AddListener((value) =>
            {
                switch (minOrMax) 
                {
                    case MinMaxOptions.Min:
                        _slider.minValue = value;
                        break;
                    case MinMaxOptions.Max:
                        _slider.maxValue = value;
                        break;
                }
            });
        }
    }
}
