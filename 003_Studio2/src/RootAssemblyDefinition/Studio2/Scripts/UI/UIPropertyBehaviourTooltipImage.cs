/*
 * Binds a Sprite-typed property to the sibling tooltip invoker: after Awake declares the property
 * type, each sprite read from the binding is passed on as the tooltip's image.
 */
using Assets.Studio2.Scripts.UI.Tooltip;
using UnityEngine;

namespace Studio2.Scripts.UI
{
	/// <summary>
	/// PropertyBehaviour to set tooltip image via a binding
	/// </summary>
	[RequireComponent(typeof(TooltipInvokerWithText))]
	public class UIPropertyBehaviourTooltipImage : UIPropertyBehaviour
	{
		private TooltipInvokerWithText _tooltip;

		/// <inheritdoc cref="MonoBehaviour.Awake"/>
		protected override void Awake()
		{
			base.Awake();

			propertyType = PropertyType.Sprite;
			_tooltip     = GetComponent<TooltipInvokerWithText>();
			
			OnReadValueAsSprite.AddListener((tooltipImage) =>
			{
				_tooltip.SetTooltipInvokerImage(tooltipImage);
			});
		}
	}
}
