using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// Set toggle state on a gameObject via a binding
    /// </summary>
    public class UIPropertyBehaviourToggleGameObject : UIPropertyBehaviour 
    {
        /// <summary>
        /// If checked, will look for BoolInverted as binding type
        /// </summary>
        public bool invertedBool;

        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.Bool;
            
            if (invertedBool)
            {
                OnReadValueAsInverseBool.AddListener(SetActive);
                return;
            }
            
            OnReadValueAsBool.AddListener(SetActive);
        }


        /// <summary>
        /// Set toggle state of gameObject
        /// </summary>
        /// <param name="isActive">(expected) bool value from binding</param>
        private void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    } 
}
