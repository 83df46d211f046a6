/*
 * Binds a String-typed property to the sibling tooltip invoker, forwarding each string read from
 * the binding as the tooltip's keyboard action name.
 */
using Assets.Studio2.Scripts.UI.Tooltip;
using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// PropertyBehaviour to set the tooltip keyboard shortcut via a binding
    /// </summary>
    [RequireComponent(typeof(TooltipInvokerWithText))]
    public class UIPropertyBehaviourTooltipKeyboardShortcut : UIPropertyBehaviour
    {
        private TooltipInvokerWithText tooltip;
        
        
        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();

            propertyType = PropertyType.String;
            // RequireComponent makes Unity add a TooltipInvokerWithText alongside this one, so
            // GetComponent is expected to find it here.
            tooltip      = GetComponent<TooltipInvokerWithText>();
			
            OnReadValueAsString.AddListener((keyboardActionName) =>
            {
				tooltip.SetKeyboardActionName(keyboardActionName);
            });
        }
    } 
}
