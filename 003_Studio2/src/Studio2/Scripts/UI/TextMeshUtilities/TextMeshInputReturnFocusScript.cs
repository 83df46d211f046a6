/*
 * Clears the event system's selection whenever one of the listed input fields ends editing, so
 * focus leaves the field. Awake subscribes each field's onEndEdit and OnDestroy unsubscribes them,
 * both using the event system captured in Awake.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.TextMeshUtilities
{
	/// <summary>
	/// Add to text mesh input field to remove the focus from the selected input field
	/// </summary>
    public class TextMeshInputReturnFocusScript : MonoBehaviour
    {
        [SerializeField]
        private List<TMP_InputField> inputFieldComponent;
        private EventSystem          currentEventSystem;
        private void Awake()
        {
            currentEventSystem = EventSystem.current;
            foreach (var field in inputFieldComponent)
            {
	            field.onEndEdit.AddListener(InputFieldComponent_OnFieldLostFocus);
            }
        }

        private void OnDestroy()
        {
	        foreach (var field in inputFieldComponent)
	        {
		        // Skips list entries that are null or already destroyed before removing the
		        // listener.
		        if (field != null)
		        {
			        field.onEndEdit.RemoveListener(InputFieldComponent_OnFieldLostFocus);
		        }
	        }
        }

        private void InputFieldComponent_OnFieldLostFocus(string text)
        {
	        SetEventSystemFocusToNullObject();
        }

        /// <summary>
        /// Set the eventController focus to null object
        /// </summary>
        private void SetEventSystemFocusToNullObject()
        {
            // The selection change is skipped while the event system is already changing
            // selection, since it refuses a nested SetSelectedGameObject call.
            if (!currentEventSystem.alreadySelecting)
            {
                currentEventSystem.SetSelectedGameObject(null);
            }
        }
    }
}
