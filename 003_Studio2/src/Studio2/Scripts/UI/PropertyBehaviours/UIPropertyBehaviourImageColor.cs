/*
 * Sets the Image color on this object to the bound Color property each time the value is read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(Image))]
    public class UIPropertyBehaviourImageColor : UIPropertyBehaviour
    {
        private Image image;
        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Color;
            image = GetComponent<Image>();
            OnReadValueAsColor.AddListener((Color color) => {
                image.color = color;
            });
        }
    }
}
