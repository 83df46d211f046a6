using System;
using TMPro;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The headless player's screen: writes the lines the splash screen's progress text gains to the console.
    /// </summary>
    public class ConsoleSplashView : MonoBehaviour
    {
        public TMP_Text progressText;

        private int _written;

        private void LateUpdate()
        {
            string text = progressText.text ?? string.Empty;
            if (text.Length < _written)
            {
                _written = 0;
            }

            Console.Write(text.Substring(_written));
            _written = text.Length;
        }
    }
}
