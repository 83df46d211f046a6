using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
	/// <summary>
	/// This script will instance a RenderTexture that is the exact size of a UI element.
	/// It automatically resizes the texture when the UI element changes.
	/// It is useful for screenshots where the UI element must match a pre-determined size.
	/// </summary>
    [RequireComponent(typeof(RawImage))]
    public class UiElementRenderTextureController : MonoBehaviour
    {
        [Header("Component References")]
        [SerializeField]
        private RectTransform currentRectTransform;

        [SerializeField]
        private RawImage previewImage;
        
        private Vector2 previousSize;

        /// <summary>
        /// This event will be invoked every time a new texture is generated.
        /// The new texture will be the sole parameter.
        /// </summary>
        public event EventHandler<RenderTexture> onNewRenderTextureInstanced;

        /// <summary>
        /// This property will return the current RenderTexture instanced.
        /// </summary>
        public RenderTexture renderTexture { get; private set; }

        /// <summary>
        /// Set the rectTransform variable to the instanced class. 
        /// </summary>
        void Awake()
        {
            currentRectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// At every frame, we check if the RectTransform has changed.
        /// </summary>
        private void Update()
        {
            CheckIfRectTransformDimensionsHaveChanged();
        }

        /// <summary>
        /// This function will generate a new RenderTexture with exact pixel dimensions of the RectTransform.
        /// The texture will be avoided if the RectTransform has a width or height of 0.
        /// This function is automatically invoked when the RectTransform changes.
        /// </summary>
        public void GenerateNewRenderTexture()
        {
            if (currentRectTransform.rect.width == 0 || currentRectTransform.rect.height == 0)
            {
                return;
            }

            RenderTexture previousTexture = renderTexture;
            renderTexture        = GenerateRenderTextureInRectSize(currentRectTransform);
            previewImage.texture = renderTexture;

            if (previousTexture != null)
            {
                Destroy(previousTexture);
            }

            onNewRenderTextureInstanced?.Invoke(this, renderTexture);
        }


        /// <summary>
        /// This function will destroy the current RenderTexture and free the memory usage.
        /// </summary>
        public void DestroyRenderTexture()
        {
            if (renderTexture != null)
            {
                Destroy(renderTexture);
            }
        }
        
        /// <summary>
        /// This function will check to see if the RectTransform has change and generate a new texture.
        /// </summary>
        private void CheckIfRectTransformDimensionsHaveChanged()
        {
            if (previousSize.x == currentRectTransform.rect.width && previousSize.y == currentRectTransform.rect.height)
            {
                return;
            }

            previousSize = new Vector2(currentRectTransform.rect.width, currentRectTransform.rect.height);
            GenerateNewRenderTexture();
        }

        /// <summary>
        /// This function will create a new RenderTexture that matches the exact width and height of a RectTransform.
        /// It will disregard the scale property of a RectTransform when generating the new size of the texture.
        /// </summary>
        /// <param name="rectTransform">The RectTransform that we want to create a RenderTexture for.</param>
        /// <returns>A RenderTexture that matches the exact width and height of the RectTransform parameter.</returns>
        private RenderTexture GenerateRenderTextureInRectSize(RectTransform rectTransform)
        {
            var rect        = rectTransform.rect;
            return new RenderTexture
            (
	            (int)rect.width,
	            (int)rect.height,
	            32,
	            RenderTextureFormat.ARGB32
            ); 
        }
    }
}
