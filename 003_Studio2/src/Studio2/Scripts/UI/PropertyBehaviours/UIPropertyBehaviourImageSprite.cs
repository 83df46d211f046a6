/*
 * Sets the Image sprite on this object to the bound Sprite property each time the value is read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(Image))]
    public class UIPropertyBehaviourImageSprite : UIPropertyBehaviour
    {

        private Image image;
        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Sprite;
            image = GetComponent<Image>();
            OnReadValueAsSprite.AddListener((Sprite sprite) =>{
                image.sprite = sprite;
            });
        }
    }
}
