using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// PropertyBehaviour to set a Slider component via a binding
    /// </summary>
    [RequireComponent(typeof(Slider))]
    public class UIPropertyBehaviourSlider : UIPropertyBehaviour
    {
        private Slider slider;

        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.Float;
            slider = GetComponent<Slider>();

            OnReadValueAsFloat.AddListener((value) =>
            {
                slider.SetValueWithoutNotify(value);
            });
        }
    }
}
