using TMPro;
using UnityEngine;

namespace Studio2.Scripts.UI
{
	/// <summary>
	/// PropertyBehaviour to set a text field via a binding
	/// </summary>
	[RequireComponent(typeof(TMP_InputField))]
	public class UIPropertyBehaviourInputFieldTextMeshPro : UIPropertyBehaviour
	{
		private TMP_InputField text;
		
		/// <inheritdoc cref="MonoBehaviour.Awake"/>
		protected override void Awake()
		{
			base.Awake();

			propertyType = PropertyType.String;
			text = GetComponent<TMP_InputField>();
			
			OnReadValueAsString.AddListener((value) =>
			{
				text.SetTextWithoutNotify(value);
			});
		}
	}
}
