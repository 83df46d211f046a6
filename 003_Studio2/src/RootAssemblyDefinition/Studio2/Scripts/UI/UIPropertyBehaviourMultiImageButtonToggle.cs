using Assets.Studio2.Scripts.UI.MultiImageButton;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// PropertyBehaviour to set the toggle state of a multi-image button via a binding
    /// </summary>
    [RequireComponent(typeof(MultiImageButton))]
    public class UIPropertyBehaviourMultiImageButtonToggle : UIPropertyBehaviour
    {
        private            MultiImageButton button;
        [SerializeField] private bool       iconToggleStates;
        [SerializeField] private Image      icon;
        [SerializeField] private Sprite     iconOn;
        [SerializeField] private Sprite     iconOff;

        /// <summary>
        /// If checked, will look for BoolInverted as binding type
        /// </summary>
        public bool invertedBool;


        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.Bool;

            TryGetComponent(out button);

            if (invertedBool)
            {
                OnReadValueAsInverseBool.AddListener(SetToggleState);
                return;
            }

            OnReadValueAsBool.AddListener(SetToggleState);
        }

        /// <summary>
        /// Set toggle state based on bool value from binding
        /// </summary>
        /// <param name="value">(expected) bool value from binding</param>
        private void SetToggleState(bool value)
        {
            button.SetToggleState(value);

            if (!iconToggleStates || icon == null)
            {
                return;
            }

            icon.sprite = value ? iconOn : iconOff;
        }
    }
}
