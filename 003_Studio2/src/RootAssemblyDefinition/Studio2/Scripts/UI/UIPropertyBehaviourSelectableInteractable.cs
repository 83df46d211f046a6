using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
	/// <summary>
	/// Controls selectable component's interactability
	/// </summary>
	[RequireComponent(typeof(Selectable))]
	public class UIPropertyBehaviourSelectableInteractable : UIPropertyBehaviour
	{
		private Selectable _selectable;
		
		/// <summary>
		/// If checked, will look for BoolInverted as binding type
		/// </summary>
		public bool invertedBool;
		
		
		/// <summary>
		/// Initialize component and listen behaviour invocation
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			propertyType = PropertyType.Bool;
			_selectable = GetComponent<Selectable>();

			if (invertedBool)
			{
				OnReadValueAsInverseBool.AddListener(SetInteractable);
				return;
			}
			
			OnReadValueAsBool.AddListener(SetInteractable);
		}


		/// <summary>
		/// Set interactable state
		/// </summary>
		/// <param name="isInteractable"></param>
		private void SetInteractable(bool isInteractable)
		{
			_selectable.interactable = isInteractable;
		}
	}
}
