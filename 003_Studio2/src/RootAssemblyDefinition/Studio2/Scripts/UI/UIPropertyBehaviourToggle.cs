using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
	/// <summary>
	/// PropertyBehaviour to set the toggle state of a toggle component via a binding
	/// </summary>
	[RequireComponent(typeof(Toggle))]
	public class UIPropertyBehaviourToggle : UIPropertyBehaviour
	{
		private Toggle toggle;
		
		/// <summary>
		/// If checked, will look for BoolInverted as binding type
		/// </summary>
		public bool invertedBool;


		/// <inheritdoc cref="MonoBehaviour.Awake"/>
		protected override void Awake()
		{
			base.Awake();

			propertyType = PropertyType.Bool;
			toggle = GetComponent<Toggle>();

			if (invertedBool)
			{
				OnReadValueAsInverseBool.AddListener(SetToggleWithoutNotify);
				return;
			}
			
			OnReadValueAsBool.AddListener(SetToggleWithoutNotify);
		}


		/// <summary>
		/// Set the toggle value without emitting an event
		/// foremost used to ensure value is set, but not saved / sent to third party again
		/// </summary>
		/// <param name="value">bool value from binding</param>
		private void SetToggleWithoutNotify(bool value)
		{
			toggle.SetIsOnWithoutNotify(value);
		}
	}
}
