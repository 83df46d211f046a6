using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.UI.MouseBehaviours
{
    /// <summary>
    /// A script to get Mouse Events emitted from DoubleClick  on UI components.
    /// </summary>
    public class DoubleClickUIBehaviour : MonoBehaviour, IPointerClickHandler
    {
        private int   clickCount;
        private float firstClickTime;
        private float currentTime;
        private float clickTimeLimit          = 0.25f;


        /// <summary>
        /// Returns a float that can provide a wait seconds Timer to check if the user is double clicking,
        /// this is refereed to Coroutine while check for Double Click
        /// </summary>
        public float waitForDoubleClickCheck
        {
            // With the 0.25 s limit this is 0.75 s, leaving margin past the detection window.
            get { return clickTimeLimit + 0.5f; }
        }

        /// <summary>
        /// Returns a boolean if user double clicked over the UI.
        /// </summary>
        public bool wasDoubleClicked { get; private set; }

        /// <summary>
        /// Fires an event when a click occurs
        /// </summary>
        [SerializeField]
        public event EventHandler<PointerEventData> onSingleClick;

        /// <summary>
        /// Fires an event when a double click occurs
        /// </summary>
        [SerializeField]
        public event EventHandler<PointerEventData> onDoubleClick;

        private void OnDisable()
        {
            // Clears any pending count so a click after re-enabling starts a new detection.
            clickCount = 0;
        }

        /// <inheritdoc cref="IPointerClickHandler.OnPointerClick"/>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            clickCount++;
            if (clickCount == 1)
            {
                wasDoubleClicked = false;
                // Raised at once on the first click, so a double click also fires onSingleClick
                // first.
                onSingleClick?.Invoke(this, eventData);
                firstClickTime = eventData.clickTime;
                // The window is measured from the first click by adding frame times, so it ends
                // 0.25 s later.
                currentTime    = firstClickTime;
                StartCoroutine(ClickRoutine(eventData));
            }
        }

        /// <summary>
        /// This co-routine calculates if two clicks were within an expected deltaTime time limit 
        /// to consider as a valid double click
        /// </summary>
        /// <param name="eventData">Pointer event data</param>
        private IEnumerator ClickRoutine(PointerEventData eventData)
        {
            while (clickCount != 0)
            {
                yield return new WaitForEndOfFrame();
                currentTime += Time.deltaTime;
                if (currentTime >= (firstClickTime + clickTimeLimit))
                {
                    // Only exactly two clicks inside the window count; three or more raise no
                    // double-click event.
                    if (clickCount == 2)
                    {
                        wasDoubleClicked = true;
                        // The event carries the first click's data, not the second's.
                        onDoubleClick?.Invoke(this, eventData);
                    }

                    // Resetting to zero both ends this loop and lets the next click open a fresh
                    // window; clicks arriving in the meantime only raise the count.
                    clickCount = 0;
                }
            }
        }
    }
}
