using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// Set toggle state on an image component via a binding
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class UIPropertyBehaviourToggleImageComponent : UIPropertyBehaviour 
    {
        /// <summary>
        /// If checked, will look for BoolInverted as binding type
        /// </summary>
        [SerializeField] private bool invertedBool;

        private Image image;

        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.Bool;
            image = GetComponent<Image>();

            if (invertedBool)
            {
                OnReadValueAsInverseBool.AddListener(SetActive);
                return;
            }

            OnReadValueAsBool.AddListener(SetActive);
        }


        /// <summary>
        /// Set toggle state of image component
        /// </summary>
        /// <param name="isActive">(expected) bool value from binding</param>
        private void SetActive(bool isActive) => image.enabled = isActive;
    }
}
