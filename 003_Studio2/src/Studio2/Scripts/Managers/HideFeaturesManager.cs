/*
 * Controls the visibility of development features by environment. Each DevelopmentFeature holds a
 * flags value naming the environments it shows in, plus an observable isVisible. Awake adds every
 * static feature to a shared dictionary, works out the current environment and sets each isVisible
 * from it. Pressing I, D, D, Q, D toggles a god mode stored in player prefs. God mode forces the
 * environment to None, recomputes visibility, posts a notification and raises onGodModeToggled.
 */
using System;
using Entities.Abstractions;
using Entities.Persistence.Notifications;
using GarmeDor.models.auth;
using StudioRuntimes;
using UnityEngine;

namespace Studio2.Scripts.Managers
{
    public class HideFeaturesManager : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by all instances; only features added here get their isVisible
        /// updated.
        /// </summary>
        public static SerializedDictionary<DevelopmentFeatureItemsEnum, DevelopmentFeature> developmentFeatures = new();
    
        /// <summary>
        /// Keys must be pressed in this order. A repeated D is matched by position, not by value.
        /// </summary>
        private static readonly KeyCode[] s_enableAllSequence = new KeyCode[] { KeyCode.I, KeyCode.D, KeyCode.D, KeyCode.Q, KeyCode.D };
        private StudioUIEnvironment _environment;
        /// <summary>
        /// Count of sequence keys matched so far. It goes back to 0 after a wrong key or after a
        /// full match.
        /// </summary>
        private int _sequenceIndex = 0;
        private bool _isDetected = false;

        /// <summary>
        /// The event argument is the new god mode state, raised after visibility has already been
        /// recomputed.
        /// </summary>
        public static event EventHandler<bool> onGodModeToggled;

        /// <summary>
        /// Each feature's constructor argument is the flags value tested against the current
        /// environment. Until Awake runs, isVisible keeps the default value of its EventVariable.
        /// </summary>
        public static readonly DevelopmentFeature characterize = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature convertToTeamAsset = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature retargetBake = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature hiddenSceneOptions = new DevelopmentFeature(StudioUIEnvironment.Development);
        public static readonly DevelopmentFeature sceneClipDurationLimitation = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature entityComponentGizmos = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature createAssetLight = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature createAssetCamera = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature createAssetProp = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature graphPanel = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature teamLibraryAssets = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature hideEntitiesHierarchy = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature debugPanel = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature freeformTranslateGizmo = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature transformRotate = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature transformSpaceSelection = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature sceneViewLibrariesSelector = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature sceneCollaborators = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature assetCount = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature buildVersionOverlay = new DevelopmentFeature(StudioUIEnvironment.Staging);
        public static readonly DevelopmentFeature usbDeviceFunctions = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature liveInputDebugInfo = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature sceneHistory = new DevelopmentFeature(StudioUIEnvironment.Development);
        public static readonly DevelopmentFeature GltfExport = new DevelopmentFeature(StudioUIEnvironment.Development);

        private void Awake()
        {
            // The environment must be set before UpdateHiddenItemsVisibility, since visibility is
            // computed from it.
            _environment = PlayerPrefsToStudioEnvironment();
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.Characterize, characterize);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.ConvertToTeamAsset, convertToTeamAsset);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.RetargetBake, retargetBake);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.HiddenSceneOptions, hiddenSceneOptions);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.SceneClipDurationLimitation, sceneClipDurationLimitation);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.EntityComponentGizmos, entityComponentGizmos);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.UsbDeviceFunctions, usbDeviceFunctions);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.LiveInputDebugInfo, liveInputDebugInfo);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.SceneHistory, sceneHistory);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.GltfExport, GltfExport);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.CreateAssetLight, createAssetLight);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.CreateAssetCamera, createAssetCamera);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.CreateAssetProp, createAssetProp);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.GraphPanel, graphPanel);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.TeamLibraryAssets, teamLibraryAssets);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.HideEntitiesHierarchy, hideEntitiesHierarchy);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.DebugPanel, debugPanel);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.FreeformTranslateGizmo, freeformTranslateGizmo);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.RotateGizmo, transformRotate);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.TransformSpaceSelection, transformSpaceSelection);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.SceneViewLibrariesSelector, sceneViewLibrariesSelector);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.SceneCollaborators, sceneCollaborators);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.AssetCount, assetCount);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.BuildVersionOverlay, buildVersionOverlay);
            UpdateHiddenItemsVisibility();
        }

        /// <summary>
        /// Any auth environment not listed maps to None, the same value god mode uses.
        /// </summary>
        private StudioUIEnvironment AuthToStudioEnvironment(AuthEnvironment env)
        {
            switch (env)
            {
                case AuthEnvironment.Development:
                    return StudioUIEnvironment.Development;
                case AuthEnvironment.DevRelease:
                    return StudioUIEnvironment.DevRelease;
                case AuthEnvironment.Production:
                    return StudioUIEnvironment.Production;
                case AuthEnvironment.Staging:
                    return StudioUIEnvironment.Staging;
                default:
                    return StudioUIEnvironment.None;
            }
        }

        /// <summary>
        /// God mode takes priority over the auth environment whenever it is stored as enabled in
        /// player prefs.
        /// </summary>
        private StudioUIEnvironment PlayerPrefsToStudioEnvironment()
        {
            if (StudioRuntimeUnity.playerPrefs.isGodModeEnabled)
            {
                return StudioUIEnvironment.None;
            }
            return AuthToStudioEnvironment(Studio2Environment.environment);
        }

        /// <summary>
        /// The flag is flipped and saved first, so the environment, visibility, notification and
        /// event all reflect the new state. Because it is saved, the state persists into the next
        /// Awake through PlayerPrefsToStudioEnvironment.
        /// </summary>
        private void ToggleGodMode()
        {
            StudioRuntimeUnity.playerPrefs.isGodModeEnabled = !StudioRuntimeUnity.playerPrefs.isGodModeEnabled;
            StudioRuntimeUnity.playerPrefs.Save();
            _environment = PlayerPrefsToStudioEnvironment();
            UpdateHiddenItemsVisibility();
            NotificationSystem.Log("God Mode " + (StudioRuntimeUnity.playerPrefs.isGodModeEnabled ? "enabled" : "disabled"), NotificationType.Message);
            onGodModeToggled?.Invoke(this, StudioRuntimeUnity.playerPrefs.isGodModeEnabled);
        }

        private void UpdateHiddenItemsVisibility()
        {
            foreach (DevelopmentFeature environmentDependentInspector in developmentFeatures.Values)
            {
                // HasFlag is true when every bit of _environment is also set in
                // visibleEnvironment. With a zero _environment it is true for every feature. A
                // feature whose flags value is zero passes only when _environment is also zero.
                environmentDependentInspector.isVisible.Value = environmentDependentInspector.visibleEnvironment.HasFlag(_environment);
            }
        }

        private void Update()
        {
            // Polled once per frame; a full match toggles god mode on the same frame the last key
            // is pressed.
            if (CheckInputSequence())
            {
                ToggleGodMode();
            }
        }

        /// <summary>
        /// Only the key at the current position is tested. Trace: I, D, D, Q, D moves the index 1,
        /// 2, 3, 4, 5, and 5 equals the sequence length, so it reports true and resets. For I, D,
        /// Q, the Q comes when D is expected, so the index resets to 0 and that Q does not count as
        /// a fresh start.
        /// </summary>
        private bool CheckInputSequence()
        {
            if (Input.GetKeyDown(s_enableAllSequence[_sequenceIndex]))
            {
                _sequenceIndex++;
            }
            else if (Input.anyKeyDown)
            {
                _sequenceIndex = 0;
            }

            // Resetting right after a match means the next call starts a new sequence instead of
            // indexing past the end of the array.
            _isDetected = _sequenceIndex == s_enableAllSequence.Length;
            if (_isDetected)
            {
                _sequenceIndex = 0;
            }

            return _isDetected;
        }
    }

    /// <summary>
    /// Visibility for one feature. visibleEnvironment stays fixed after construction, while
    /// isVisible is rewritten each time HideFeaturesManager recomputes visibility.
    /// </summary>
    public class DevelopmentFeature
    {
        public StudioUIEnvironment visibleEnvironment;
        /// <summary>
        /// UI code can watch this value to show or hide a feature when god mode is toggled.
        /// </summary>
        public EventVariable<bool> isVisible = new();
        public DevelopmentFeature(StudioUIEnvironment vEnvironment)
        {
            visibleEnvironment = vEnvironment;
        }
    }
}
