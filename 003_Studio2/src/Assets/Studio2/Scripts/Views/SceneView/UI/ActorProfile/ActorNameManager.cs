/*
 * Wraps the name input field. Typing raises onActorNameChanged through the field's onValueChanged
 * listener, which is added in Awake and removed in OnDestroy. ActorName is the trimmed text, and a
 * name is valid once it has a non-whitespace character.
 */
using System;
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    /// <summary>The actor-name field of the actor-profile panel.</summary>
    public class ActorNameManager : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _nameInputField;

        public event EventHandler onActorNameChanged;

        public string ActorName => _nameInputField.text?.Trim();

        public bool IsActorNameValid => !string.IsNullOrWhiteSpace(_nameInputField.text);

        private void Awake()
        {
            _nameInputField.onValueChanged.AddListener(OnNameChanged);
        }

        private void OnDestroy()
        {
            _nameInputField.onValueChanged.RemoveListener(OnNameChanged);
        }

        private void OnNameChanged(string name)
        {
            onActorNameChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Puts the cursor in the name field, so a new actor can be named right away.</summary>
        public void OnPanelOpen()
        {
            _nameInputField.OnSelect(null);
        }

        public void SetActorName(string name)
        {
            // SetTextWithoutNotify keeps the listener quiet, so the explicit Invoke below makes
            // the event fire exactly once. A null name becomes an empty field.
            _nameInputField.SetTextWithoutNotify(name ?? string.Empty);
            onActorNameChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsSelected()
        {
            return _nameInputField.isFocused;
        }

        public void ResetValues()
        {
            // Unlike SetActorName, this raises no onActorNameChanged.
            _nameInputField.SetTextWithoutNotify(string.Empty);
        }
    }
}
