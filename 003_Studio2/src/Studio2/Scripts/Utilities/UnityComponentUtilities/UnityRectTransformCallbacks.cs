using System;
using UnityEngine;

namespace Studio2.Scripts.Utilities.UnityComponentUtilities
{
    /// <summary>
    /// Tells listeners when the RectTransform of its GameObject changes size.
    /// </summary>
    public class UnityRectTransformCallbacks : MonoBehaviour
    {
        public event EventHandler onRectTransformDimensionsChanged;

        private void OnRectTransformDimensionsChange()
        {
            onRectTransformDimensionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
