using TMPro;
using UnityEngine;

namespace Studio2.Scripts.UI
{
	/// <summary>
	/// PropertyBehaviour to set a text field via a binding
	/// </summary>
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class UIPropertyBehaviourTextMeshPro : UIPropertyBehaviour
	{
		private TextMeshProUGUI text;
		
		/// <inheritdoc cref="MonoBehaviour.Awake"/>
		protected override void Awake()
		{
			base.Awake();

			propertyType = PropertyType.String;
			text = GetComponent<TextMeshProUGUI>();
			
			OnReadValueAsString.AddListener((value) =>
			{
				text.text = value;
			});
		}
	}
}
