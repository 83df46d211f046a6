/*
 * Binds a String-typed property to the sibling tooltip invoker's text, with an inspector flag that
 * decides whether a null value is forwarded.
 */
using Assets.Studio2.Scripts.UI.Tooltip;
using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// PropertyBehaviour to set tooltip text via a binding
    /// </summary>
    [RequireComponent(typeof(TooltipInvokerWithText))]
    public class UIPropertyBehaviourTooltipText : UIPropertyBehaviour
    {
        [SerializeField] private bool skipIfNull;
        
        private TooltipInvokerWithText _tooltip;

        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.String;
            _tooltip     = GetComponent<TooltipInvokerWithText>();
			
            OnReadValueAsString.AddListener((tooltipText) =>
            {
	            // With skipIfNull set, a null string leaves the current tooltip text as it is; an
	            // empty string is still forwarded, and without the flag null goes through too.
	            if (tooltipText is null && skipIfNull)
	            {
		            return;
	            }
	            
				_tooltip.SetTooltipInvokerText(tooltipText);
            });
        }
    } 
}
