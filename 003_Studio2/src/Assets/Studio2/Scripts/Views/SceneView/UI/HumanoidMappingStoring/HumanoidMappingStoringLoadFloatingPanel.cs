/*
 * Floating panel for choosing a humanoid bone map from two lists. One list holds two fixed
 * convention presets. The other holds the team's saved maps, fetched again each time the panel
 * opens. Selecting in one list deselects the other and records the choice: selectedMapEnum, plus
 * selectedBoneMap for a saved map. Either kind of selection enables Apply. ApplyBoneMap only
 * resets the flags and hides the panel, and the selection fields keep their values. Start
 * subscribes to both instancers and binds their lists. OnDestroy unsubscribes.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Entities.Character.Humanoid;
using Jalvorix.Smartsuit.Studio;
using Studio2.CustomInspector;
using Studio2.Scripts.Models;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.HumanoidMappingStoring
{
    public class HumanoidMappingStoringLoadFloatingPanel : FloatingPanelSerializedProperty
    {
        [SerializeField] private SelectListGenericInstancer conventionalPresetsGenericInstancer;
        [SerializeField] private SelectListGenericInstancer userPresetsGenericInstancer;

        /// <summary>
        /// These names are matched by substring in
        /// ConventionalPresetsGenericInstancer_onEntrySelected, so renaming them changes which
        /// convention is selected.
        /// </summary>
        private readonly EventList<GarmeDor.models.RmpPreset> conventionalPresets = new()
        {
            new GarmeDor.models.RmpPreset()
            {
                name = "Motion Library Convention",
                PresetType = GarmeDor.models.RmpPresetType.PRESET,
            },
            new GarmeDor.models.RmpPreset()
            {
                name = "Human Ik Convention",
                PresetType = GarmeDor.models.RmpPresetType.PRESET,
            }
        };
        /// <summary>
        /// Bound once in Start, then cleared and refilled on every open.
        /// </summary>
        private readonly EventList<HumanoidCharacterBoneMap> userPresets = new();

        public bool IsApplyButtonInteractable { get; private set; }
        public bool IsLoadingUserPresets { get; private set; }

        [ReadOnly] public ActiveMapSelection selectedMapEnum;
        public HumanoidCharacterBoneMap selectedBoneMap;

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.HUMANOID_MAPPING_LOAD_PANEL;

        protected override void Start()
        {
            base.Start();
            conventionalPresetsGenericInstancer.onEntrySelected += ConventionalPresetsGenericInstancer_onEntrySelected;
            userPresetsGenericInstancer.onEntrySelected += UserPresetsGenericInstancer_onEntrySelected;

            conventionalPresetsGenericInstancer.SetDataSource(conventionalPresets);
            userPresetsGenericInstancer.SetDataSource(userPresets);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unity's overloaded null check also catches instancers that have already been
            // destroyed during teardown.
            if (conventionalPresetsGenericInstancer != null)
            {
                conventionalPresetsGenericInstancer.onEntrySelected -= ConventionalPresetsGenericInstancer_onEntrySelected;
            }
            if (userPresetsGenericInstancer != null)
            {
                userPresetsGenericInstancer.onEntrySelected -= UserPresetsGenericInstancer_onEntrySelected;
            }
        }

        protected override async void OnPanelOpen()
        {
            // Raised before the base open and before the await, so the view shows the loading
            // state right away.
            IsLoadingUserPresets = true;
            RaiseOnValueChanged();

            base.OnPanelOpen();

            // Emptied before the fetch, so the previous open's maps are not shown while the list
            // is empty and loading.
            userPresets.Clear();

            // The method returns to its caller here, and the rest runs when the fetch completes.
            List<HumanoidCharacterBoneMap> maps = await StudioRuntimeUnity.ListTeamCharacterHumanoidMaps();

            userPresets.AddRange(maps);

            IsLoadingUserPresets = false;
            RaiseOnValueChanged();
        }

        private void UserPresetsGenericInstancer_onEntrySelected(object sender, IEntrySelectable e)
        {
            // Runs before the null check, so even a null selection clears the other list. A null
            // selection then leaves the stored choice and button state as they were.
            conventionalPresetsGenericInstancer.DeselectAll();

            if (e == null)
            {
                return;
            }

            // The as cast gives null if the entry's value is not a HumanoidCharacterBoneMap.
            selectedBoneMap = e.value as HumanoidCharacterBoneMap;
            selectedMapEnum = ActiveMapSelection.USER_PRESET;
            IsApplyButtonInteractable = true;
            RaiseOnValueChanged();
        }

        private void ConventionalPresetsGenericInstancer_onEntrySelected(object sender, IEntrySelectable e)
        {
            userPresetsGenericInstancer.DeselectAll();

            if (e == null)
            {
                return;
            }

            var presetEntry = e.value as GarmeDor.models.RmpPreset;
            // "Human Ik Convention" contains "Human" and maps to HUMAN_IK. "Motion Library
            // Convention" maps to MOTION_LIBRARY. If neither substring matches, the previous enum
            // value stays.
            if (presetEntry.name.Contains("Human"))
            {
                selectedMapEnum = ActiveMapSelection.HUMAN_IK;
            }
            else if (presetEntry.name.Contains("Motion"))
            {
                selectedMapEnum = ActiveMapSelection.MOTION_LIBRARY;
            }

            // Drops any earlier saved-map choice, so it does not linger next to a convention
            // selection.
            selectedBoneMap = null;
            IsApplyButtonInteractable = true;
            RaiseOnValueChanged();
        }

        public void ApplyBoneMap()
        {
            // Disables Apply again until a new selection is made, then hides the panel.
            IsApplyButtonInteractable = false;
            IsLoadingUserPresets = false;

            SetPanelVisibility(false);
            RaiseOnValueChanged();
        }
    }
}
