/*
 * Sets CanvasGroup.interactable from a bool property, optionally negated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIPropertyBehaviourCanvasGroupInteractable : UIPropertyBehaviour
    {
        private CanvasGroup _canvasGroup;

        public bool InvertedBool;

        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Bool;
            _canvasGroup = GetComponent<CanvasGroup>();
            // InvertedBool is read only here, so it must be set before Awake to pick the plain or
            // the inverse event.
            if (InvertedBool)
            {
                OnReadValueAsInverseBool.AddListener(SetInteractable);
            }
            else
            {
                OnReadValueAsBool.AddListener(SetInteractable);
            }
        }

        private void SetInteractable(bool isInteractable)
        {
            _canvasGroup.interactable = isInteractable;
        }
    }
}
