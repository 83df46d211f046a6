/*
 * Backs the center panel's bindings with state read live from the UI context, the config, player
 * prefs, the scene presenter and the active scene's world. Awake subscribes to each source's
 * change event and OnDestroy removes the same handlers. Most handlers only call
 * RaiseOnValueChanged, so bound views re-read the properties. Loading a scene stores it, hooks its
 * world's active-clip events and registers undo, redo and presentation-mode shortcuts, and
 * unloading releases them. IsRecording is the one cached value: it is copied from the UI context
 * and reset to false on every load and unload.
 */
using System.Collections.Generic;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.UI;
using Entities.Animation.ClipPlayer;
using Entities.Animator;
using Entities.Persistence.IWorld;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.Managers;
using Assets.Studio2.Scripts.Views.SceneView;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.CenterPanelView
{
    public class CenterPanel : SerializedPropertyBase
    {
        #region Serialized Fields

        [SerializeField] private LocomotionPostProcessProgressIndicator locomotionPostProcessProgressIndicator;

        #endregion

        #region Scene injections

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        private readonly EventVariable<WorldAnimatorController> _worldAnimationControllerEventVariable;

        #endregion

        #region Private variables

        /// <summary>
        /// Scene currently loaded, set on load and cleared on unload. While it is null,
        /// ActiveClipName shows the placeholder and undo/redo do nothing.
        /// </summary>
        private IStudioScene _activeScene;

        /// <summary>
        /// Tokens for the shortcuts registered on scene load. They are returned to the shortcuts
        /// manager and the list is cleared on unload, so each loaded scene holds one set.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens =
            new List<ShortcutSubscriptionToken>();
        #endregion

        #region Public properties

        /// <summary>
        /// True while presentation mode is off, so views bound to it stay visible only outside
        /// presentation mode.
        /// </summary>
        public bool HideInPresentationMode => !StudioUIManager.uiContextManager.isInPresentationMode.Value;
        public bool IsRecording { get; private set; }
        public bool IsInClipIsolationMode => StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;
        public bool IsLocomotionFilterEnabled => StudioUIManager.config.ClipLocomotionFilter.Value.State;

        /// <summary>
        /// Current time of the world animator controller in seconds, with two decimals. With no
        /// controller it reads "0.00", and 3.5 seconds reads "3.50".
        /// </summary>
        public string RecordingTime => (_worldAnimationControllerEventVariable.Value?.currentTime
            .GetSeconds() ?? 0f).ToString("0.00");

        /// <summary>
        /// The footlock gizmo toggle shows only when clip isolation and the clip locomotion filter
        /// are both on.
        /// </summary>
        public bool LocomotionFootlockGizmoVisible => IsInClipIsolationMode && IsLocomotionFilterEnabled;
        public bool LocomotionFootlockGizmoEnabled => StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.Value;
        public string ActiveClipName => GetActiveClipName();

        private string GetActiveClipName()
        {
            // The scene and its world may both be missing, so the chain can yield null and the
            // placeholder name is returned.
            IClipPlayer activeClip = _activeScene?.world?.activeClip;
            if (activeClip == null)
            {
                return "No Active clip";
            }
            
            return activeClip.name;
        }
        #endregion

        #region Unity methods
        protected override void Awake()
        {
            base.Awake();

            StudioUIManager.config.ClipLocomotionFilter.onValueChanged += ClipLocomotionFilter_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
            StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.onValueChanged += IsFootLockGizmosShown_onValueChanged;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;

            // These scene lifetime events drive the per-scene subscriptions that are set up and
            // torn down below.
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
        }
        
        private void OnDestroy()
        {
            StudioUIManager.config.ClipLocomotionFilter.onValueChanged -= ClipLocomotionFilter_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -=
                IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;
            StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.onValueChanged -= IsFootLockGizmosShown_onValueChanged;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;

            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
        }


        /// <summary>
        /// The previous scene needs to have been unloaded first, because the unload handler
        /// detaches only from the scene stored here.
        /// </summary>
        private void SceneManager_onSceneLoaded(object sender, IStudioScene studioScene)
        {
            _activeScene = studioScene;

            _activeScene.world.onSetActiveClip += World_onSetActiveClip;
            _activeScene.world.onClearActiveClip += World_onClearActiveClip;

            // The indicator is an optional serialized reference, so it is null-checked before each
            // use.
            if (locomotionPostProcessProgressIndicator != null)
            {
                locomotionPostProcessProgressIndicator.SetOnSceneLoaded(studioScene);
            }

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("undo",
                Undo));

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("redo",
                Redo));

            _shortcutsSubscriptionTokens.Add(
                StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("presentation-mode",
                    StudioUIManager.uiContextManager.TogglePresentationMode));

            // A newly loaded scene starts as not recording, whatever the last recording event
            // said.
            IsRecording = false;
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            // An unload with no stored scene skips the teardown but still clears IsRecording.
            if (_activeScene != null)
            {
                _activeScene.world.onSetActiveClip -= World_onSetActiveClip;
                _activeScene.world.onClearActiveClip -= World_onClearActiveClip;

                if (locomotionPostProcessProgressIndicator != null)
                {
                    locomotionPostProcessProgressIndicator.SetOnSceneUnloaded();
                }
                
                StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
                _shortcutsSubscriptionTokens.Clear();
                _activeScene = null;
            }

            IsRecording = false;
        }

        private void World_onClearActiveClip(object sender, ActiveClipEventArg e)
        {
            RaiseOnValueChanged();
        }

        private void World_onSetActiveClip(object sender, ActiveClipEventArg e)
        {
            RaiseOnValueChanged();
        }

        #endregion

        #region Event Handlers
        #region Event Handler - On Value Changed

        /// <summary>
        /// Recording state is cached here because it is the only property not read live from its
        /// source.
        /// </summary>
        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            IsRecording = isRecording;
            RaiseOnValueChanged();
        }

        private void IsFootLockGizmosShown_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void ClipLocomotionFilter_onValueChanged(object sender, LocomotionFilterArgs e)
        {
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            RaiseOnValueChanged();
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }
        #endregion

        #region Event Handler - on Undo/Redo

        private void Undo()
        {
            // If the UI context reports the action as blocked in its current state, with recording
            // not counted as allowed, the shortcut is ignored.
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false))
            {
                return;
            }

            // With no loaded scene the call is skipped.
            _activeScene?.Undo();
        }

        private void Redo()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false))
            {
                return;
            }

            _activeScene?.Redo();
        }
        #endregion
        #endregion

        /// <summary>
        /// Flips the footlock gizmo state through the UI manager and refreshes the bindings
        /// directly.
        /// </summary>
        public void ToggleLocomotionGizmos()
        {
            StudioUIManager.ToggleLocomotionGizmosState();
            RaiseOnValueChanged();
        }
    }
}
