/*
 * Cycles a RawImage through a list of textures while the component is enabled. Enabling resets the
 * index and starts a looping coroutine, and disabling stops it. The delay between frames is built
 * once in Awake from timeBetweenFrames, so the loop reuses one WaitForSeconds object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    public class MultipleImagesAnimationController : MonoBehaviour
    {
        [SerializeField] private RawImage rawImage;
        [SerializeField] private List<Texture> animationTextures;
	
        [Tooltip("This only affects the animation on the beginning of the script (changing in on runtime will not affect the animation")]
        [SerializeField] private int timeBetweenFrames = 2;

        /// <summary>
        /// Replaced in Awake; this initial value only covers the time before Awake runs.
        /// </summary>
        private WaitForSeconds coroutineWaitingTime = new WaitForSeconds(2);
	
        private Coroutine cachedAnimationCoroutine;
        private int currentImage;
	
        private void Awake()
        {
            coroutineWaitingTime = new WaitForSeconds(timeBetweenFrames);
        }

        private void OnEnable()
        {
            StartAnimation();
        }

        private void OnDisable()
        {
            StopAnimation();
        }
	
        private void StartAnimation()
        {
            // Stopping any running loop first means a repeated OnEnable never leaves two
            // coroutines swapping textures.
            StopAnimation();
            currentImage = 0;
            cachedAnimationCoroutine = StartCoroutine(AnimateImages());
        }
	
        private void StopAnimation()
        {
            if (cachedAnimationCoroutine == null)
            {
                return;
            }
            StopCoroutine(cachedAnimationCoroutine);
            cachedAnimationCoroutine = null;
        }
	
        private IEnumerator AnimateImages()
        {
            while (true)
            {
                // The index is advanced before the texture is shown, so the first frame shown is
                // index 1. With three textures and currentImage at 0, the order is 1, 2, 0, 1 and
                // so on.
                currentImage = ++currentImage % animationTextures.Count;
                rawImage.texture = animationTextures[currentImage];
                yield return coroutineWaitingTime;
            }
        }
    }
}
