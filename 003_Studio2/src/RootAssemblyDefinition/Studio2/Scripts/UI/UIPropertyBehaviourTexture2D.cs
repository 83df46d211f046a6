using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// Convert Texture2D to and set it as sprite on Image component
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class UIPropertyBehaviourTexture2D : UIPropertyBehaviour
    {
        private Image image;
        
        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Texture2D;
            image        = GetComponent<Image>();

            OnReadValueAsTexture2D.AddListener((texture) =>
            {
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            });
        }
    }
}
