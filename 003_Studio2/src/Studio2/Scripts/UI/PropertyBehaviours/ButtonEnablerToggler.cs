/*
 * Enables or disables a Button from a bool property read by the UIPropertyBehaviour base, and
 * tints its label to match. Awake forces the property type to Bool and subscribes ToggleButton to
 * either the plain or the inverted bool event. That choice uses invertedBool as it is at Awake, so
 * changing the flag later does not switch the subscription.
 */
using Serilog;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

using Entities.Abstractions.Helper;
using TMPro;
using Assets.Studio2.Scripts.Managers;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(Button))]
    public class ButtonEnablerToggler : UIPropertyBehaviour
    {

        [Header("Button Text Colors")]
        [Tooltip("Color of the text when button is enabled")]
        [SerializeField] public Color32 buttonTextEnabledColor = new Color32(255, 255, 255, 255);

        [Tooltip("Color of the text when button is disabled")]
        [SerializeField] public Color32 buttonTextDisabledColor = new Color32(255, 255, 255, 25);

        [SerializeField] public bool invertedBool;

        [Header("References")]
        [SerializeField] public Button button;
        [SerializeField] public TMP_Text buttonText;

        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Bool;
            // Overwrites any serialized reference with the Button on this object, which
            // RequireComponent guarantees. buttonText is not fetched and must be assigned in the
            // inspector.
            button = GetComponent<Button>();
            if (invertedBool)
            {
                OnReadValueAsInverseBool.AddListener(ToggleButton);
            }
            else
            {
                OnReadValueAsBool.AddListener(ToggleButton);
            }
        }

        [ContextMenu("EnableButton")]
        public void OnButtonEnable()
        {
            button.interactable = true;
            buttonText.color = buttonTextEnabledColor;
        }

        [ContextMenu("DisableButton")]
        public void OnButtonDisable()
        {
            button.interactable = false;
            buttonText.color = buttonTextDisabledColor;
        }

        public void ToggleButton(bool enabled)
        {
            if (enabled)
            {
                OnButtonEnable();
            }
            else
            {
                OnButtonDisable();
            }
        }
    }
}
