/*
 * When the UI rect changes size, re-applies the current screen size and shows it in a label, at
 * most once per half second.
 */
using TMPro;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;

namespace Studio2.Scripts.TemporaryScripts
{
    public class TestUpdateResolution : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;

        private void Awake()
        {
            _lastScreenChangeCalculationTime = Time.time;
        }

        private void SetResolution()
        {
            Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
        }

        private const float TimeBetweenScreenChangeCalculations = 0.5f;
        float _lastScreenChangeCalculationTime;

        void OnRectTransformDimensionsChange()
        {
            // If the last run was at 2.0s, a change at 2.3s returns early and a change at 2.6s
            // runs.
            if (Time.time - _lastScreenChangeCalculationTime < TimeBetweenScreenChangeCalculations)
                return;

            _lastScreenChangeCalculationTime = Time.time;

            SetResolution();
            text.text = $"Resolution: {Screen.width}x{Screen.height}";
        }
    }
}
