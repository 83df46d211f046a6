/*
 * Drives the alpha of the CanvasGroup on this object from a float property. Awake fixes the type
 * to Float and subscribes SetAlpha before Start resolves and reads the value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIPropertyBehaviourCanvasGroupAlpha : UIPropertyBehaviour
    {
        private CanvasGroup _canvasGroup;

        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Float;
            _canvasGroup = GetComponent<CanvasGroup>();
            OnReadValueAsFloat.AddListener(SetAlpha);
        }

        private void SetAlpha(float value)
        {
            _canvasGroup.alpha = value;
        }
    }
}
