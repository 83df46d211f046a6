/*
 * Drives the record button panel through bindable properties that are recomputed from
 * ScenePresenter and UI-context state. Each subscribed source calls RaiseOnValueChanged so the
 * view refreshes. A recording can be toggled by the keyboard shortcut or by the scene's command
 * API events, both hooked in OnSceneLoaded and unhooked in DisposeActiveScene. Starting runs an
 * optional countdown loop and then asks ScenePresenter to record. Stopping either cancels the
 * countdown or asks ScenePresenter to stop, while a progressor registered with the dashboard API
 * reports the processing.
 */
using System;
using Studio2.Scripts.DependencyInjection;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.SceneView;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using Newtonsoft.Json;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Entities.Abstractions.Helper;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Jalvorix.Configuration;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using TMPro;

namespace Studio2.Scripts.Views.RecordingPanelView
{
    public class RecordingPanel : SerializedPropertyBase
    {
        /// <summary>
        /// Tick length of the countdown loop. Each tick adds 0.01 to the slider, so one 0-to-1
        /// sweep takes about 100 ticks, or roughly 1000 counted milliseconds, matching one
        /// countdown step.
        /// </summary>
        private const int COUNTDOWN_SLIDER_SPEED_MILLISECONDS = 10;
            

        [Header("References")]
        [SerializeField]
        private TextMeshProUGUI countdownText;
        [SerializeField]
        private FloatingPanelHookOnRequest calibrationPanelHook;
        [SerializeField]
        private LocalTimer recordingTimer;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        private IStudioScene _activeScene;
        private StudioRuntimeTask _processingRecordingProgressor;

        private CalibrationRecommendationPanel _mCalibrationRecommendationPanel;
        /// <summary>
        /// Looked up lazily and cached once a lookup returns a non-null panel.
        /// </summary>
        private CalibrationRecommendationPanel _calibrationRecommendationPanel
        {
            get
            {
                if (_mCalibrationRecommendationPanel == null) _mCalibrationRecommendationPanel = Jalvorix.Smartsuit.Studio.FloatingPanel.Get<CalibrationRecommendationPanel>(Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION);
                return _mCalibrationRecommendationPanel;
            }
        }
        private bool _isRecording => ScenePresenter.instance.IsRecording;
        private bool _recordingAllowed => _recordingAllowedState == RecordingAllowedStates.ALLOWED;
        /// <summary>
        /// Set to true when the countdown reaches zero or when no countdown is configured. It stays
        /// false if the countdown is cancelled, and StartRecording then skips the record request.
        /// </summary>
        private bool _countdownFinished = false;
        private ShortcutsManager _shortcutsManager => StudioRuntimeUnity.shortcutsManager;
        private string _recordingAllowedStateDesc;
        /// <summary>
        /// Seconds after which the recording timer event fires and the clip-length warning applies.
        /// Read from settings in Awake, with a default of 300.
        /// </summary>
        private float _recordingWarningAfterSeconds;
        private RecordingAllowedStates _recordingAllowedState;
        private Serilog.ILogger _logger;

        public string ClipNamePlaceholderText { get; } = "Clip";

        /// <summary>
        /// Always shown while recording. Otherwise it is hidden during clip isolation, calibration
        /// or actor profile editing.
        /// </summary>
        public bool ShowPanel => StudioUIManager.uiContextManager.IsRecording.Value || 
                                 !(StudioUIManager.uiContextManager.IsInClipIsolationMode.Value ||
                                 StudioUIManager.uiContextManager.isCalibrationInProgress.Value ||
                                 StudioUIManager.uiContextManager.isActorProfileEditActive.Value);
        /// <summary>
        /// Stays enabled during a recording even if recording is no longer allowed, so the user can
        /// still stop it.
        /// </summary>
        public bool EnableRecordButton => _isRecording || _recordingAllowed;
        public bool CanStartRecording => !_isRecording && _recordingAllowed;
        /// <summary>
        /// The countdown state is held only as CountdownText being non-null. The countdown loop
        /// runs while it is set, and ResetValues clears it, which ends the loop.
        /// </summary>
        public bool IsCountdownActive => CountdownText != null;
        /// <summary>
        /// Updated from _isRecording after start and stop attempts. Hover also toggles it while the
        /// countdown runs.
        /// </summary>
        public bool ShowRecordStopButton { get; private set; }
        public bool ShowRecordStartButton => !_isRecording && !IsCountdownActive;
        public bool SetRecordingTimer => _isRecording && !IsCountdownActive;
        public string CountdownText { get; private set; }
        public string CustomClipNameText => StudioRuntimeUnity.playerPrefs.CustomRecordedClipName;
        public string RecordingDisabledTooltip => _recordingAllowedStateDesc;
        public string RecordStopButtonTooltip
        {
            get
            {
                if (!IsCountdownActive)
                {
                    return "Stop and save the recording";
                }
                else
                {
                    return "Stop the countdown";
                }
            }
        }
        public float CountdownSliderValue { get; private set; }
        public UnityEngine.Color RecordButtonOutlineColor
        {
            get
            {
                if (!ShowRecordStartButton)
                {
                    return StudioColorManager.GetColor(UIColorTags.RecordButtonNormal);
                }
                else
                {
                    return StudioColorManager.GetColor(UIColorTags.PrimaryIconNormal);
                }
            }
        }
        /// <summary>
        /// With the default of 300, this becomes true once the recording timer reaches 300 seconds.
        /// </summary>
        public bool HasExceededRecommendedClipLength => recordingTimer.currentTime >= _recordingWarningAfterSeconds;
        /// <summary>
        /// With the default of 300 seconds, 300 / 60 = 5 is passed with "minute" to build the count
        /// text.
        /// </summary>
        public string HasExceededRecommendedClipLengthInfoText => "It is currently recommended to limit recordings to " + UiUtilities.SingularPluralCountText(_recordingWarningAfterSeconds / 60f, "minute");

        /// <summary>
        /// The warning threshold is read before the timer is used. ResetValues runs last because it
        /// needs the serialized countdownText and publishes the initial state.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<RecordingPanel>().WithUnityContext(this);
            _recordingWarningAfterSeconds = SettingsManager.Current.GetValue<int>("FeatureFlags.RecordingWarningAfterSeconds", 300);
            recordingTimer.onSecondsTimerReached += RecordingTimer_onSecondsTimerReached;

            ScenePresenter.instance.onRecordingAllowedStateChanged += ScenePresenter_onRecordingAllowedStateChanged;
            ScenePresenter.instance.onActorPairingChanged += ScenePresenter_onActorPairingChanged;

            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;

            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
            
            ResetValues();
        }

        /// <summary>
        /// A null scene means the current scene was unloaded.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene e)
        {
            if (e != null)
            {
                OnSceneLoaded(e);
            }
            else
            {
                OnSceneUnloaded();
            }
        }

        protected void OnDestroy()
        {
            recordingTimer.onSecondsTimerReached -= RecordingTimer_onSecondsTimerReached;

            ScenePresenter.instance.onRecordingAllowedStateChanged -= ScenePresenter_onRecordingAllowedStateChanged;
            ScenePresenter.instance.onActorPairingChanged -= ScenePresenter_onActorPairingChanged;
            
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;

            DisposeActiveScene();
        }

        /// <summary>
        /// Fires when the timer reaches the warning threshold, so HasExceededRecommendedClipLength
        /// is re-read by the view.
        /// </summary>
        private void RecordingTimer_onSecondsTimerReached(object sender, float triggerTime)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Closes a processing progressor left open by StopRecording when the clip was set as
        /// active. A change of isolation mode is what ends that progressor.
        /// </summary>
        private void IsInClipIsolationMode_onValueChanged(object sender, bool e)
        {
            FinishRecordingProgressor();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Caches the allowed state and its description. The description is used as the disabled
        /// tooltip and as the warning when a start is blocked.
        /// </summary>
        private void ScenePresenter_onRecordingAllowedStateChanged(object sender, RecordingAllowedStateChangedEventArgs args)
        {
            _recordingAllowedState = args.State;
            _recordingAllowedStateDesc = args.Description;
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActorPairingChanged(object sender, Assets.Studio2.Scripts.Views.SceneView.LiveInputPairArgs e)
        {
            RaiseOnValueChanged();
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            RaiseOnValueChanged();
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

        /// <summary>
        /// Handled on the main thread because it touches scene and UI state. The requested timespan
        /// is converted to float seconds, so 90 s becomes TimeLong(90f), and args.filename is used
        /// as the clip name.
        /// </summary>
        private void Scene_onStartRecordingCommand(object sender, CommandAPIRecordingInput args)
        {
            AsyncThread.RunOnMainThread(async() =>
            {
                _mixPanelTrackingManager.TrackCommandAPICalled("record_start");

                ScenePresenter.instance.DeselectActiveClip();
                await Task.Delay(1);
                await StartRecording(new TimeLong((float)args.timespan.TotalSeconds), args.filename);
            });

        }

        /// <summary>
        /// A backToLive request maps to setAsActiveClip = false. Otherwise the recorded clip
        /// becomes the active clip.
        /// </summary>
        private void Scene_onStopRecordingCommand(object sender, CommandAPIRecordingInput args)
        {
            AsyncThread.RunOnMainThread(async() =>
            {
                _mixPanelTrackingManager.TrackCommandAPICalled("record_stop");

                await StopRecordingOrCountdown(new TimeLong((float)args.timespan.TotalSeconds), !args.backToLive);
            });
        }

        /// <summary>
        /// Restores the idle visuals and publishes them. Clearing CountdownText also ends a running
        /// countdown loop. A slider value of 1 shows it full.
        /// </summary>
        public void ResetValues()
        {
            ShowRecordStopButton = _isRecording;
            countdownText.color = StudioColorManager.GetColor(UIColorTags.PrimaryTextNormal);
            CountdownSliderValue = 1;
            CountdownText = null;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Binds the command API events and the record shortcut to this scene. DisposeActiveScene
        /// later removes both.
        /// </summary>
        private void OnSceneLoaded(IStudioScene studioScene)
        {
            _activeScene = studioScene;
            
            _activeScene.onStartRecordingCommand += Scene_onStartRecordingCommand;
            _activeScene.onStopRecordingCommand += Scene_onStopRecordingCommand;
            
            _shortcutsManager.SubscribeToKeyboardShortcut("record-clip", ToggleRecord);
            
            ResetValues();
            RaiseOnValueChanged();
        }

        private void OnSceneUnloaded()
        {
            DisposeActiveScene();
        }

        private void DisposeActiveScene()
        {
            if (_activeScene != null)
            {
                _activeScene.onStartRecordingCommand -= Scene_onStartRecordingCommand;
                _activeScene.onStopRecordingCommand -= Scene_onStopRecordingCommand;

                _activeScene = null;
            }
            
            // Unsubscribed even when no scene is bound, so a leftover shortcut hook is still
            // removed.
            _shortcutsManager.UnsubscribeFromKeyboardShortcut("record-clip", ToggleRecord);
        }

        /// <summary>
        /// Entry point for the keyboard shortcut. Exceptions are caught here because an async void
        /// method gives its caller no task to observe them. The error code is chosen from the
        /// recording state at the time of failure.
        /// </summary>
        public async void ToggleRecord()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, true, false, false))
            {
                return;
            }

            try
            {
                await ToggleRecordAsync();
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(_isRecording ? ErrorCode.RECORDING_STOP_FAILED : ErrorCode.RECORDING_START_FAILED, e, transform);
            }
        }

        /// <summary>
        /// Order of checks: first stop or cancel anything running. Next, if actors need calibration
        /// and the recommendation panel is hidden, show that panel. Otherwise start. A second press
        /// while the panel is visible therefore starts recording, and StartRecording closes the
        /// panel.
        /// </summary>
        private async Task ToggleRecordAsync()
        {
            if (await StopRecordingOrCountdown(TimeLong.zero))
                return;

            if (ScenePresenter.instance.SceneActorsRequireCalibration() 
                && !_calibrationRecommendationPanel.IsVisible)
            {
                calibrationPanelHook.GrabControl();
            }
            else if (CanStartRecording)
            {                   
                await StartRecording(TimeLong.zero, CustomClipNameText);
            }
        }

        /// <summary>
        /// Returns true if a countdown or recording was handled, so the caller does not start a new
        /// one. A null setAsActiveClip falls back to the isolation-after-recording preference.
        /// </summary>
        private async Task<bool> StopRecordingOrCountdown(TimeLong stopTime, bool? setAsActiveClip = null)
        {
            if (IsCountdownActive)
            {
                StopCountdown();
                return true;
            }
            else if (_isRecording)
            {
                await StopRecording(stopTime, setAsActiveClip ?? StudioRuntimeUnity.playerPrefs.studioSettingsOptions.isEnterIsolationModeAfterRecordingEnabled.Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocked starts only warn. After a countdown, _countdownFinished decides whether to
        /// request recording, so a cancelled countdown only refreshes the view.
        /// ShowRecordStopButton is updated from the real recording state even when the request
        /// fails.
        /// </summary>
        private async Task StartRecording(TimeLong time, string clipName)
        {
            if (!CanStartRecording)
            {
                NotificationSystem.Log(_recordingAllowedStateDesc, NotificationType.Warning);
                _logger.Warning("Blocked an attempt to start a recording, since it's not allowed in the current state.\n{RecordingAllowedState}", _recordingAllowedStateDesc);
                return;
            }

            if (_calibrationRecommendationPanel.IsVisible)
            {
                _calibrationRecommendationPanel.CloseFloatingPanel();
            }
            // The setting is truncated to whole seconds. For example, 2.7 gives a 2-second
            // countdown and 0.5 gives no countdown.
            int recordingCountdown = (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value;

            if (recordingCountdown > 0)
            {
                await StartRecordingCountdown();
            }
            else
            {
                _countdownFinished = true;
            }

            if (_countdownFinished)
            {
                try
                {
                    if (await ScenePresenter.instance.RequestRecord(time, clipName))
                    {
                        // Arms the timer to fire at the warning threshold for this recording.
                        recordingTimer.SetTimerEvent(_recordingWarningAfterSeconds);
                        _mixPanelTrackingManager.TrackRecordingStarted(recordingCountdown);
                    }
                    else
                    {
                        ErrorPopupPanel.ShowMessage(ErrorCode.RECORDING_START_FAILED, null, obj: transform);
                    }
                }
                catch (Exception e)
                {
                    ErrorPopupPanel.ShowMessage(ErrorCode.RECORDING_START_FAILED, e, transform);
                }
                ShowRecordStopButton = _isRecording;
            }
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The progressor is added to the dashboard before the stop request so processing is
        /// visible while it runs. The progressor is closed in finally unless the clip becomes
        /// active. In that case it stays open until FinishRecordingProgressor runs on an isolation
        /// mode change.
        /// </summary>
        private async Task StopRecording(TimeLong stopTime, bool setAsActiveClip)
        {
            if (!_isRecording)
            {
                NotificationSystem.Log("No ongoing recording to stop", NotificationType.Warning);
                _logger.Warning("Blocked an attempt to stop a recording, since it's not possible in the current state.");
                return;
            }
            
            _processingRecordingProgressor = new StudioRuntimeTask("Processing recording", StudioRuntimeTaskId.PROCESSING);
            _dashboardAPI.progressors.Add(_processingRecordingProgressor);
            try
            {
                Guid recorder = await ScenePresenter.instance.RequestStopRecord(stopTime, _processingRecordingProgressor, setAsActiveClip);
                // The returned Guid identifies the recorded clip and is queued for rating.
                Jalvorix.Smartsuit.Studio.FloatingPanel.Get<Assets.Studio2.Scripts.Views.RecordedClipRatingPanel.RecordedClipRatingPanel>
                    (Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.RECORDED_CLIP_RATING_PANEL).AddClipToBeRated(recorder);
                Jalvorix.Smartsuit.Studio.FloatingPanel.Get<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>
                    (Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.USER_RATING_PANEL).TryShowUserRatingPanel(
                        Assets.Studio2.Scripts.Views.UserRatingView.UserRatingActions.RECORDING_FINISHED_SUCCESS);

                // Null-conditional because the isolation mode handler may have finished and
                // cleared the progressor during the await.
                _processingRecordingProgressor?.Report(0.9f);
            }
            catch (Exception e)
            {
                Jalvorix.Smartsuit.Studio.FloatingPanel.Get<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>
                    (Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.USER_RATING_PANEL).TryShowUserRatingPanel(
                        Assets.Studio2.Scripts.Views.UserRatingView.UserRatingActions.RECORDING_FINISHED_FAILED);
                ErrorPopupPanel.ShowMessage(ErrorCode.RECORDING_STOP_FAILED, e, transform);
            }
            finally
            {
                if (!setAsActiveClip)
                {
                    FinishRecordingProgressor();
                }
            }

            ShowRecordStopButton = _isRecording;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Safe to call repeatedly. After the first call the field is null and nothing happens.
        /// </summary>
        private void FinishRecordingProgressor()
        {
            if (_processingRecordingProgressor != null)
            {
                _processingRecordingProgressor.Report(1f);
                _dashboardAPI.progressors.Remove(_processingRecordingProgressor);
                _processingRecordingProgressor = null;
            }
        }

        /// <summary>
        /// Worked trace with a 3-second countdown: the counter gains 10 per tick. After 100 ticks
        /// it reaches 1000, so the text becomes "2". After 300 ticks the remaining count hits 0,
        /// which marks the countdown finished and clears the text, ending the loop. Time is counted
        /// per tick rather than read from a clock, so each Task.Delay adds at least 10 ms and the
        /// real duration can run longer. StopCountdown ends the loop early with _countdownFinished
        /// still false.
        /// </summary>
        private async Task StartRecordingCountdown()
        {
            int countdownRemaining = (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value;
            int millisecondsPassed = 0;
            ScenePresenter.instance.SetIsRecordingCountdownActive(true);
            _countdownFinished = false;
            CountdownSliderValue = 0;
            CountdownText = countdownRemaining.ToString();
            RaiseOnValueChanged();
            _logger.Debug($"Starting recording in {countdownRemaining}");

            while (IsCountdownActive)
            {
                if (millisecondsPassed >= 1000)
                {
                    countdownRemaining--;
                    millisecondsPassed = 0;
                    CountdownText = countdownRemaining.ToString();
                    _logger.Debug(CountdownText);
                    if (countdownRemaining == 0)
                    {
                        _countdownFinished = true;
                        CountdownText = null;
                    }
                }
                // Sawtooth motion: the slider climbs in 0.01 steps and wraps to 0 once it reaches
                // 1.
                if (CountdownSliderValue >= 1)
                {
                    CountdownSliderValue = 0;
                }
                else
                {
                    CountdownSliderValue += 0.01f;
                }
                RaiseOnValueChanged();
                millisecondsPassed += COUNTDOWN_SLIDER_SPEED_MILLISECONDS;
                await Task.Delay(COUNTDOWN_SLIDER_SPEED_MILLISECONDS);
            }
            // Leaves the slider full once the loop ends, whether it finished or was cancelled.
            CountdownSliderValue = 1;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Cancelling goes through ResetValues. That clears CountdownText, which makes the awaiting
        /// countdown loop exit.
        /// </summary>
        private void StopCountdown()
        {
            if (IsCountdownActive)
            {
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.RECORDING_COUNTDOWN_STOPPED);
                ScenePresenter.instance.SetIsRecordingCountdownActive(false);
                ResetValues();
            }
        }

        /// <summary>
        /// Ignored while a recording runs without a countdown, because the stop button is already
        /// shown then. In other states, hovering hides the countdown digits by making them
        /// transparent and shows the stop button in their place.
        /// </summary>
        public void CountdownTextOnHover(bool isHovering)
        {
            if (_isRecording && !IsCountdownActive) return;

            if (isHovering)
            {
                countdownText.color = StudioColorManager.GetColor(StudioColorTags.Transparent);
                ShowRecordStopButton = true;
            }
            else
            {
                countdownText.color = StudioColorManager.GetColor(UIColorTags.PrimaryTextNormal);
                ShowRecordStopButton = false;
            }
        }

        /// <summary>
        /// Persisted immediately. ToggleRecordAsync later reads the name back through
        /// CustomClipNameText.
        /// </summary>
        public void SetCustomClipName(string clipName)
        {
            StudioRuntimeUnity.playerPrefs.CustomRecordedClipName = clipName;
            StudioRuntimeUnity.playerPrefs.Save();
            RaiseOnValueChanged();
        }
    }
}
