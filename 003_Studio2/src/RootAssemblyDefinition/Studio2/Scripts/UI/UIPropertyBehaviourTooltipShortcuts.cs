using Assets.Studio2.Scripts.UI.Tooltip;
using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// PropertyBehaviour to show or hide tooltip shortcuts via a binding
    /// </summary>
    [RequireComponent(typeof(TooltipInvokerWithText))]
    public class UIPropertyBehaviourToggleTooltipShortcuts : UIPropertyBehaviour
    {
        private TooltipInvokerWithText tooltip;
        
        /// <summary>
        /// If checked, will look for BoolInverted as binding type
        /// </summary>
        public bool invertedBool;

        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.Bool;
            tooltip = GetComponent<TooltipInvokerWithText>();

            if (invertedBool)
            {
                OnReadValueAsInverseBool.AddListener(SetIsShown);
                return;
            }

            OnReadValueAsBool.AddListener(SetIsShown);
        }


        private void SetIsShown(bool isShown)
        {
			tooltip.SetTooltipShortcutsShown(isShown);
        }
    } 
}
