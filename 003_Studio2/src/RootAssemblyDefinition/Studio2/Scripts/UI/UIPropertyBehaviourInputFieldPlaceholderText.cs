using TMPro;
using UnityEngine;

namespace Studio2.Scripts.UI
{
	/// <summary>
	/// PropertyBehaviour to set a text field via a binding
	/// </summary>
	[RequireComponent(typeof(TMP_InputField))]
	public class UIPropertyBehaviourInputFieldPlaceholderText : UIPropertyBehaviour
	{
		private TMP_InputField _inputField;
		
		/// <inheritdoc cref="MonoBehaviour.Awake"/>
		protected override void Awake()
		{
			base.Awake();

			propertyType = PropertyType.String;
			_inputField = GetComponent<TMP_InputField>();
			
			OnReadValueAsString.AddListener((value) =>
			{
				(_inputField.placeholder as TMP_Text).SetText(value);
			});
		}
	}
}
