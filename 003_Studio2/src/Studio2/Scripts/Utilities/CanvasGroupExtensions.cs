using System;
using System.Collections;
using UnityEngine;

namespace Studio2.Scripts.Utilities
{
    public static class CanvasGroupExtensions
    {
        /// <summary>
        /// A coroutine that fades the group out over <paramref name="duration"/> seconds, then calls <paramref name="onFadedOut"/>.
        /// </summary>
        public static IEnumerator FadeOut(this CanvasGroup canvasGroup, float duration, Action onFadedOut = null)
        {
            var startAlpha = canvasGroup.alpha;
            var elapsed = 0f;
            while (elapsed < duration)
            {
                yield return null;
                elapsed += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, Mathf.Clamp01(elapsed / duration));
            }
            canvasGroup.alpha = 0f;
            onFadedOut?.Invoke();
        }
    }
}
