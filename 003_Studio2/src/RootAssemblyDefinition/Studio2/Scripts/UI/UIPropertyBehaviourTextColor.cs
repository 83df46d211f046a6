using TMPro;
using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// PropertyBehaviour to set a TextMeshPro text components' color via a binding
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class UIPropertyBehaviourTextColor : UIPropertyBehaviour
    {
        private TextMeshProUGUI text;

        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Color;
            text = GetComponent<TextMeshProUGUI>();

            OnReadValueAsColor.AddListener((color) =>
            {
                text.color = color;
            });
        }
    }
}
