using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// Convert Texture2D to and set it on RawImage component
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class UIPropertyBehaviourRawTexture2D : UIPropertyBehaviour
    {
        private RawImage image;
        
        /// <inheritdoc cref="MonoBehaviour.Awake"/>
        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Texture2D;
            image        = GetComponent<RawImage>();

            OnReadValueAsTexture2D.AddListener((texture) =>
            {
                image.texture = texture;
            });
        }
    }
}
