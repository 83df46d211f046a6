/*
 * Drives the playback controls for the world animator. It exposes the time labels, normalized
 * time, play/pause sprite, speed label and panel visibility, and calls RaiseOnValueChanged
 * whenever one of their sources changes. Awake subscribes to scene, UI-context and playback-head
 * events, and Start subscribes to the speed floating panel, which is fetched lazily. Animator
 * events and keyboard shortcuts are attached when a clip becomes active and detached when the
 * active clip is cleared. A speed change travels from the panel slider to the animator's
 * PlaybackSpeedMultiplier, then through the animator's change event into SetPlaybackSpeed, which
 * updates the label and slider.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.FloatingPanels;
using Entities.Animator;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using UnityEngine.UI;
namespace Studio2.Scripts.Views.PlaybackView.UI
{
    // TYPE: Controller Panel
    public class PlaybackPanel : SerializedPropertyBase
    {
        #region Properties
#pragma warning disable 649
        [SerializeField] Image _playPauseImage;
        [SerializeField] private PlaybackHead _playbackHead;
        [SerializeField] private FloatingPanelHookOnRequest _playbackSpeedPanelHook;
        [StudioInject(StudioInjectionKey.WorldAnimatorController)] private readonly EventVariable<WorldAnimatorController> _worldAnimationControllerEventVariable;

#pragma warning restore 649

        /// <summary>
        /// Holds the tokens of the keyboard shortcuts. It is empty exactly when no shortcuts or
        /// animator events are attached, and the code uses that as the attached flag.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();

        /// <summary>
        /// Read through the injected variable on each access rather than stored.
        /// </summary>
        private WorldAnimatorController _worldAnimatorController => _worldAnimationControllerEventVariable.Value;
        /// <summary>
        /// Last multiplier received from the animator, used to skip echoing the same speed back
        /// from the panel.
        /// </summary>
        private float _playbackSpeed;
        /// <summary>
        /// Set only by ScenePresenter_onSceneLoaded and read by
        /// WorldAnimatorController_onTimeUpdated.
        /// </summary>
        StudioRuntimes.IStudioScene _activeScene;

        private PlaybackSpeedFloatingPanel _mPlaybackSpeedPanel; 
        
        /// <summary>
        /// Looks the panel up on first access, and again on later accesses for as long as the
        /// lookup returns null.
        /// </summary>
        private PlaybackSpeedFloatingPanel _playbackSpeedPanel
        {
            get
            {
                if (_mPlaybackSpeedPanel == null)
                {
                    _mPlaybackSpeedPanel = FloatingPanel.Get<PlaybackSpeedFloatingPanel>(FloatingPanelIdentity.TIMELINE_PLAYBACK_SPEED_PANEL);
                }

                return _mPlaybackSpeedPanel;
            }
        }

        private Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager _shortcutsManager => StudioRuntimeUnity.shortcutsManager;

        /// <summary>
        /// Determines whether the panel should be visible or not
        /// </summary>
        public bool ShowPanel =>
            IsInIsolationMode &&
            !StudioUIManager.uiContextManager.isCalibrationInProgress.Value &&
            !StudioUIManager.uiContextManager.isActorProfileEditActive.Value &&
            !StudioUIManager.uiContextManager.isInPresentationMode.Value;

        /// <summary>
        /// Reports not playing when no controller is available.
        /// </summary>
        public bool IsPlaying => _worldAnimatorController?.isPlaying ?? false;

        public bool IsInIsolationMode => StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;

        public bool IsPlaybackSpeedPanelOpen { get; private set; }

        public string PlaybackSpeed { get; private set; }

        /// <summary>
        /// Seconds with two decimals, such as "3.50". Without a controller the interpolated value
        /// is null, which formats as an empty string.
        /// </summary>
        public string CurrentTimeStr => $"{_worldAnimatorController?.currentTime.GetSeconds():F2}";
        public string MinTimeStr => $"{_worldAnimatorController?.minTime.GetSeconds():F2}";
        public string MaxTimeStr => $"{_worldAnimatorController?.maxTime.GetSeconds():F2}";

        public float NormalizedTime => _worldAnimatorController?.normalizedTime ?? 0;

        /// <summary>
        /// The sprite table is indexed by the playing state.
        /// </summary>
        public Sprite PlayPauseImageSprite => StudioIconManager.Config.playbackButtons[IsPlaying];

        #endregion
        #region Methods

        /// <summary>
        /// Subscriptions to singletons and the playback head; OnDestroy removes each one.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            _playbackHead.onPlaybackHeadClicked += PlaybackHead_onPlaybackHeadClicked;
            _playbackHead.onAnimationTimeUpdated += PlaybackHead_onAnimationTimeUpdated;
        }

        private void Start()
        {
            _playbackSpeedPanel.onPanelOpen += PlaybackSpeedPanel_onPanelOpen;
            _playbackSpeedPanel.onPanelClose += PlaybackSpeedPanel_onPanelClose;
            _playbackSpeedPanel.onPlaybackSpeedChanged += PlaybackSpeedPanel_onPlaybackSpeedChanged;
        }

        private void OnDestroy()
        {
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;

            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            _playbackHead.onPlaybackHeadClicked -= PlaybackHead_onPlaybackHeadClicked;
            _playbackHead.onAnimationTimeUpdated -= PlaybackHead_onAnimationTimeUpdated;

            // Guarded because the lazy lookup can still yield null.
            if (_playbackSpeedPanel != null)
            {
                _playbackSpeedPanel.onPanelOpen -= PlaybackSpeedPanel_onPanelOpen;
                _playbackSpeedPanel.onPanelClose -= PlaybackSpeedPanel_onPanelClose;
                _playbackSpeedPanel.onPlaybackSpeedChanged -= PlaybackSpeedPanel_onPlaybackSpeedChanged;
            }
        }

        private void WorldAnimatorController_onTimeChange(object sender, System.EventArgs e)
        {
            RaiseOnValueChanged();
        }
        
        private void WorldAnimatorController_onTimeUpdated(object sender, TimeUpdateEventArgs args)
        {
            // Relies on a scene having been stored by ScenePresenter_onSceneLoaded before time
            // updates arrive.
            _activeScene.postProcessController.CurrentTimeChanged(args.currentTime, args.isPlaying);
            RaiseOnValueChanged();
        }

        #region UI Manager events

        /// <summary>
        /// Event handler that keeps track of the active scene.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, StudioRuntimes.IStudioScene e)
        {
            _activeScene = e;
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs e)
        {
            // An empty token list means nothing is attached yet. When one clip replaces another
            // without the active clip being cleared in between, this branch is skipped and no
            // handlers are added twice.
            if (e.ActiveClipPlayer != null && _shortcutsSubscriptionTokens.Count == 0)
            {
                _worldAnimatorController.onTimeUpdated += WorldAnimatorController_onTimeUpdated;
                _worldAnimatorController.onTimeChange += WorldAnimatorController_onTimeChange;
                _worldAnimatorController.onPlaybackSpeedMultiplierChanged += WorldAnimatorController_onPlaybackSpeedMultiplierChanged;
                
                // Brings the label and slider in line with the animator's current multiplier.
                SetPlaybackSpeed(_worldAnimatorController.PlaybackSpeedMultiplier);

                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("play-stop-clip", TogglePlay));
                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("first-frame", GoToFirstFrame));
                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("last-frame", GoToLastFrame));
                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("next-frame", GoToNextFrame));
                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("previous-frame", GoToPreviousFrame));
                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("increase-playback-speed", IncreasePlaybackSpeed));
                _shortcutsSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("decrease-playback-speed", DecreasePlaybackSpeed));
            }
            else if (e.ActiveClipPlayer == null)
            {
                // Clearing the active clip pauses, seeks to the start (0 maps to minTime), and
                // detaches the shortcuts and animator handlers.
                Pause();
                SetAnimationTime(0);
                _shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
                _shortcutsSubscriptionTokens.Clear();
                _worldAnimatorController.onTimeUpdated -= WorldAnimatorController_onTimeUpdated;
                _worldAnimatorController.onTimeChange -= WorldAnimatorController_onTimeChange;
                _worldAnimatorController.onPlaybackSpeedMultiplierChanged -= WorldAnimatorController_onPlaybackSpeedMultiplierChanged;
            }
            
            RaiseOnValueChanged();
        }
        #endregion
        #region External events
        private void PlaybackHead_onPlaybackHeadClicked(object sender, EventArgs e)
        {
            // Clicking the playback head pauses playback.
            Pause();
        }

        private void PlaybackHead_onAnimationTimeUpdated(object sender, float e)
        {
            SetAnimationTime(e);
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void IsActorProfileEditActive_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        private void IsInPresentationMode_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        #endregion

        private void WorldAnimatorController_onPlaybackSpeedMultiplierChanged(object sender, float newSpeed)
        {
            SetPlaybackSpeed(newSpeed);
        }

        private void PlaybackSpeedPanel_onPanelOpen(object sender, EventArgs e)
        {
            IsPlaybackSpeedPanelOpen = true;
            RaiseOnValueChanged();
        }

        private void PlaybackSpeedPanel_onPanelClose(object sender, EventArgs e)
        {
            IsPlaybackSpeedPanelOpen = false;
            RaiseOnValueChanged();
        }

        private void PlaybackSpeedPanel_onPlaybackSpeedChanged(object sender, float newSpeed)
        {
            // An unchanged speed is not written back to the animator.
            if (newSpeed == _playbackSpeed)
            {
                return;
            }
            _worldAnimatorController.PlaybackSpeedMultiplier = newSpeed;
        }

        private void SetPlaybackSpeed(float speed)
        {
            _playbackSpeed = speed;
            // GetPlaybackSliderValue throws if the speed is not one of the allowed multipliers.
            _playbackSpeedPanel.UpdateSliderValue(PlaybackSpeedUtilities.GetPlaybackSliderValue(_playbackSpeed));
            PlaybackSpeed = PlaybackSpeedUtilities.GetPlaybackSpeedString(_playbackSpeed);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Each frame-step shortcut pauses before it moves the frame.
        /// </summary>
        private void GoToFirstFrame()
        {
            Pause();
            _worldAnimatorController.GoToFirstFrame();
        }
        
        private void GoToLastFrame()
        {
            Pause();
            _worldAnimatorController.GoToLastFrame();
        }
        
        private void GoToNextFrame()
        {
            Pause();
            _worldAnimatorController.GoToNextFrame();
        }
        
        private void GoToPreviousFrame()
        {
            Pause();
            _worldAnimatorController.GoToPreviousFrame();
        }

        private void IncreasePlaybackSpeed()
        {
            // Doubles the multiplier, for example 1 to 2. The label changes only if the animator
            // raises onPlaybackSpeedMultiplierChanged.
            _worldAnimatorController.PlaybackSpeedMultiplier *= 2;
        }

        private void DecreasePlaybackSpeed()
        {
            // Halves the multiplier, for example 1 to 0.5.
            _worldAnimatorController.PlaybackSpeedMultiplier /= 2;
        }

        #region Called from UI components

        /// <summary>
        /// Method called from UI components
        /// </summary>
        public void TogglePlay()
        {
            if (IsPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void Play()
        {
            _worldAnimatorController?.Play();
        }

        public void Pause()
        {
            _worldAnimatorController?.Pause();
        }

        public void SetAnimationTime(float value)
        {
            if (_worldAnimatorController != null)
            {
                // Maps a 0–1 value onto the clip range. With min 2 s, max 10 s and value 0.25, the
                // seek target is 2 + 8 × 0.25 = 4 s.
                EntityTypes.TimeLong newSeek = (_worldAnimatorController.maxTime - _worldAnimatorController.minTime) * (double)value + _worldAnimatorController.minTime;
                _worldAnimatorController.GoTo(newSeek, false);
            }
            // Raised even when no controller exists.
            RaiseOnValueChanged();
        }

        public void OpenPlaybackSpeedPanel()
        {
            // Does nothing while the panel is already visible.
            if (_playbackSpeedPanel.IsVisible == true)
            {
                return;
            }
            _playbackSpeedPanelHook.GrabControl();

            RaiseOnValueChanged();
        }

        #endregion
        #endregion
    }
}
