/*
 * Flashes a Graphic between two theme colors when a bool property becomes true, or false when
 * invertedBool is set. Awake reads both colors from StudioColorManager, or uses red and green when
 * no config is loaded, and subscribes ToggleColors to the matching event. Each true value starts a
 * new SwitchBetweenColors coroutine while the object is active. False values do nothing, and
 * flashes already running are not stopped.
 */
using Studio2.CustomInspector;
using Studio2.Scripts.UI.ColorManagement;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(Graphic))]
    public class UIPropertyBehaviourImageFlashColors : UIPropertyBehaviour
    {
        public float flashDuration = .1f;
        public int timesFlashed = 10;

        public StudioColorTags color1;
        public StudioColorTags color2;

        [SerializeField]
        private bool invertedBool;

        /// <summary>
        /// Overwritten in Awake; clear only until then.
        /// </summary>
        private Color originalColor = Color.clear;
        private Color destinationColor = Color.clear;

        private Graphic _graphic;

        protected override void Awake()
        {
            base.Awake();
            propertyType = PropertyType.Bool;
            _graphic = GetComponent<Graphic>();
            if (invertedBool)
            {
                OnReadValueAsInverseBool.AddListener(ToggleColors);
            }
            else
            {
                OnReadValueAsBool.AddListener(ToggleColors);
            }
            if(StudioColorManager.config != null)
            {
                originalColor = StudioColorManager.GetColor(color1);
                destinationColor = StudioColorManager.GetColor(color2);
            }
            else
            {
                originalColor = Color.red;
                destinationColor = Color.green;
            }

        }

        [Studio2.CustomInspector.Button]
        public void DebugToggleOn()
        {
            ToggleColors(true);
        }

        [Studio2.CustomInspector.Button]
        public void DebugToggleOff()
        {
            ToggleColors(false);
        }

        private void ToggleColors(bool isActive)
        {
            // Unity cannot start a coroutine on an inactive object, so values arriving while
            // hidden are ignored.
            if (gameObject.activeInHierarchy && isActive)
            {
                StartCoroutine(SwitchBetweenColors(originalColor, destinationColor, flashDuration, timesFlashed));
            }
        }

        private IEnumerator SwitchBetweenColors(Color c1, Color c2, float flashDuration, int flashTimes)
        {
            // Waits one frame before the first step.
            yield return null;
            // Runs flashTimes + 1 steps, picking color2 on even steps and color1 on odd ones. With
            // the defaults that is 11 steps of 0.1 seconds each, ending on color2 and then reset
            // to color1.
            for (int i = 0; i < flashTimes + 1; i++)
            {
                var destColor = i % 2 == 0 ? c2 : c1;
                float startTime = Time.time;
                float lerp = 0;
                // lerp only measures elapsed time against flashDuration; the color is not blended
                // and snaps once the step ends.
                while (lerp < 1)
                {
                    lerp = (Time.time - startTime) / flashDuration;
					yield return null;
                }
                _graphic.color = destColor;
                yield return null;
            }
            // Always finishes on the first color, whatever the last step showed.
            _graphic.color = c1;
        }
    }
}
