/*
 * Panel that collects a name for saving a bone map. Each edit of the input re-evaluates whether
 * Create can be pressed. CreateNewMap copies the text into SelectedPresetName and hides the panel.
 * Closing the panel clears both the input and the stored name.
 */
using Entities.Components;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.UI;
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.HumanoidMappingStoring
{
    public class HumanoidMappingStoringSaveFloatingPanel : FloatingPanelSerializedProperty
    {
        public string SelectedPresetName { get; private set; }
        private HumanoidComponent humanoidComponent;

        [SerializeField] private ButtonEnablerToggler createPresetButton;
        [SerializeField] private TMP_InputField presetNameInput;
        public bool IsCreateButtonInteractable { get; private set; }
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.HUMANOID_MAPPING_SAVE_PANEL;

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            // Clears the input so the next open starts blank.
            presetNameInput.text = "";
            SelectedPresetName = null;
        }

        public void CreateNewMap()
        {
            SelectedPresetName = presetNameInput.text;
            SetPanelVisibility(false);
        }

        public void CheckInputFieldIsEmpty(string newText)
        {
            // Whitespace-only text such as "   " counts as empty and disables Create.
            IsCreateButtonInteractable = !string.IsNullOrWhiteSpace(newText);
            RaiseOnValueChanged();
        }
    }
}
