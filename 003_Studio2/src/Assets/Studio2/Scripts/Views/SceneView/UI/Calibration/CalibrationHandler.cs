/*
 * Runs actor calibration for the scene view. Requests come from the UI, from the loaded scene's
 * command API and from "calibrate all"; each becomes a CalibrationRequestArgs and goes through one
 * async flow. The flow checks preconditions, enters calibration mode and lines the actors up in
 * front of a calibration origin, which is the Coil Pro's position for a Coil Pro calibration. It
 * then waits for Coil Pro readiness and a countdown, and calibrates every actor concurrently on a
 * background task. Original transforms of actors not connected to a Coil Pro are kept in a
 * dictionary and restored when the flow ends, whatever the outcome.
 */
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Assets.Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities;
using EntityTypes.Animation;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using Entities.Persistence.Notifications;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using static Entities.Persistence.IWorld.WorldBase;
using EntityTypes.CommandApiTypes;
using Vector3 = UnityEngine.Vector3;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration {
    public class CalibrationHandler : InjectableMonoBehaviour {
        #region Constants
        /// <summary>
        /// Passed to the panel's StartCountdown together with the input's countdownDelay.
        /// </summary>
        private const int START_CALIBRATION_DELAY = 2000;
        private const int COMPLETE_CALIBRATION_DELAY = 1500;
        /// <summary>
        /// Used twice. Without a Coil Pro the origin is (0,0,2), and the main actor stands this far
        /// behind the origin, which puts it at (0,0,0).
        /// </summary>
        private const float DISTANCE_FROM_CALIBRATION_ORIGIN_MAIN_ACTOR = 2f;
        /// <summary>
        /// Sideways spacing between neighbouring actors in Setup3DSceneView, scaled by how far out
        /// each actor's pair is.
        /// </summary>
        private const float DISTANCE_BETWEEN_ACTORS_IN_COIL_CALIBRATION = 1f;
        /// <summary>
        /// Task.Delay takes milliseconds, and 1000/60 is about 16, so the Coil Pro readiness poll
        /// runs roughly once per frame at 60 fps.
        /// </summary>
        private const int FRAME_DURATION_AT_60_FPS = 16;
        private const float GROUND_PLANE_POS_Y = 0f;

        /// <summary>
        /// Added to the ground-level calibration origin to get the point passed to the camera
        /// look-at request.
        /// </summary>
        private readonly Vector3 _calibrationCameraOffset = new Vector3(-4.0f, 2.3f, 3.75f);
        #endregion
        /// <summary>
        /// Keyed by entity guid and filled with Add, so the same actor saved twice in one flow
        /// would throw. It is cleared on scene load, on scene unload and after transforms are
        /// restored.
        /// </summary>
        private readonly Dictionary<Guid, EntityHelper.EntityTransform> _entityToOriginalTransformDict = new();
        private CalibrationOverlayPanel _mCalibrationPanel;
        private IStudioScene _activeScene;
        /// <summary>
        /// Created only while waiting for Coil Pro readiness, and set back to null in
        /// EndCalibrationFlow, so cancelling at other times does nothing.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Read once in Awake with a default of false, and applied only to Coil Pro attached actors
        /// in CalibratePositionAndPose.
        /// </summary>
        private bool _doRootAlignmentToCoilSpace;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private Serilog.ILogger _logger;
        
        /// <summary>
        /// Fetches the countdown panel on first use and caches it, refetching whenever the cached
        /// reference compares equal to null.
        /// </summary>
        private CalibrationOverlayPanel _calibrationPanel {
            get {
                if (_mCalibrationPanel == null) {
                    _mCalibrationPanel = FloatingPanel.Get<CalibrationOverlayPanel>(FloatingPanelIdentity.CALIBRATION_COUNTDOWN_PANEL);
                }
                return _mCalibrationPanel;
            }
        }

        /// <summary>
        /// _sceneManager is used right after base.Awake, so it must already be set by then. The
        /// static StudioUIManager events are subscribed here and must be unsubscribed in OnDestroy.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            _logger = Logger.GetLogger<CalibrationHandler>().WithUnityContext(this);
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
            
            StudioUIManager.onRequestNewtonCalibration += StudioUIManager_onRequestNewtonCalibration;
            StudioUIManager.onRequestAllNewtonsCalibration += StudioUIManager_onRequestAllNewtonsCalibration;

            _doRootAlignmentToCoilSpace = SettingsManager.Current
                .GetValue("FeatureFlags.DoRootAlignmentToCoilSpace", false);
        }

        /// <summary>
        /// Removes exactly the handlers added in Awake, so the static events stop calling into a
        /// destroyed behaviour.
        /// </summary>
        private void OnDestroy() {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;

            StudioUIManager.onRequestNewtonCalibration -= StudioUIManager_onRequestNewtonCalibration;
            StudioUIManager.onRequestAllNewtonsCalibration -= StudioUIManager_onRequestAllNewtonsCalibration;
        }

        /// <summary>
        /// Attaches to the new scene's calibrate command and drops any transforms saved for the
        /// previous scene.
        /// </summary>
        private void SceneManager_onSceneLoaded(object sender, IStudioScene loadedScene) {
            _activeScene = loadedScene;
            _activeScene.onCalibrateCommand += ActiveScene_onCalibrateCommand;
            _entityToOriginalTransformDict.Clear();
        }

        /// <summary>
        /// Detaches from the scene's calibrate command and forgets the scene, so later requests hit
        /// the null-scene guards.
        /// </summary>
        private void SceneManager_onSceneUnloaded(object sender, string e) {
            _entityToOriginalTransformDict.Clear();
            if (_activeScene != null) {
                _activeScene.onCalibrateCommand -= ActiveScene_onCalibrateCommand;
                _activeScene = null;
            }
        }

        /// <summary>
        /// The tracking call and the calibration flow are posted through
        /// AsyncThread.RunOnMainThread rather than run directly in the event callback.
        /// </summary>
        private void ActiveScene_onCalibrateCommand(object sender, CommandAPICalibrationInput args) {
            AsyncThread.RunOnMainThread(() => {
                _mixPanelTrackingManager.TrackCommandAPICalled("calibrate");
                CalibrateAllActors(args);
            });
        }

        /// <summary>
        /// A Coil Pro request ignores the actors it carries and recalibrates every calibratable
        /// actor in the scene with its input. A pose-only request runs with its own arguments.
        /// </summary>
        private void StudioUIManager_onRequestNewtonCalibration(object sender, CalibrationRequestArgs args) {
            if (args.DoCoilProCalibration) {
                CalibrateAllActors(args.CalibrationInput);
                return;
            }
            DoCalibrationFlow(args);
        }

        private void StudioUIManager_onRequestAllNewtonsCalibration(object sender, EventArgs e) {
            CalibrateAllActors();
        }

        /// <summary>
        /// Order matters. The scene and UI-context checks come first, outside the try block, so
        /// those early exits skip cleanup and tracking. Inside the try block come validation,
        /// calibration mode, actor layout, Coil Pro wait and countdown, then the background
        /// calibration. The finally block restores actors and reports the result in every case.
        /// </summary>
        private async void DoCalibrationFlow(CalibrationRequestArgs calibrationRequestArgs) {

            if (_activeScene == null) {
                throw new NullReferenceException(nameof(_activeScene));
            }

            if (!StudioUIManager.uiContextManager.IsCalibrationAllowed()) {
                NotificationSystem.Log("Calibration is not allowed in this state", NotificationType.Warning);
                return;
            }

            var calibrationSuccessful = false;
            CoilProComponent coilProComponent = null;
            try {
                
                // Throwing here still reaches the finally block. EndCalibrationFlow then fires its
                // event with null, because FirstOrDefault returns null on an empty list.
                if (calibrationRequestArgs.ActorsToCalibrate.Count == 0) {
                    throw new InvalidOperationException("No Actors selected for calibration");
                }

                foreach (var actor in calibrationRequestArgs.ActorsToCalibrate) {
                    if(!actor.IsCalibrationAllowed(out var calibrationNotAllowedReason)) {
                        throw new ErrorCodeException(ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR, new Exception(calibrationNotAllowedReason));
                    }
                }

                // Calibration state is instead cleared by ClearAllActorsCalibrationState in
                // EndCalibrationFlow.
                calibrationRequestArgs.CalibrationInput.AutoClearCalibrationState = false;
                StartCalibrationFlow(calibrationRequestArgs);
                
                //Grab the Coil Pro only now in case it was connected while doing the first part of setting up calibration
                if (calibrationRequestArgs.DoCoilProCalibration) {
                    if (calibrationRequestArgs.CoilActorsToCalibrate.Count == 0) {
                        throw new InvalidOperationException("Minimum one Coil Pro connected Actor needed for a Coil Pro calibration.");
                    }

                    // When the setting is on, each Coil Pro actor's EMF is reset one after
                    // another, each awaited before the next.
                    if (StudioRuntimeUnity.playerPrefs.studioSettingsOptions.ReInitializeCoilProOnCalibration.Value) {
                        foreach (var newton in calibrationRequestArgs.CoilActorsToCalibrate) {
                            await InputDeviceUtilities.ResetEMF(newton);
                        }
                    }

                    // The Coil Pro is looked up through the world of the first Coil Pro actor. If
                    // none is found, the InvalidOperationException is not an ErrorCodeException,
                    // so the user sees the generic single or many error.
                    var world = calibrationRequestArgs.CoilActorsToCalibrate[0].entity.world as World;
                    coilProComponent = world.GetCoilPro() ?? throw new InvalidOperationException("No Coil Pro component could be found in the world"); ;
                }
                
                // For a pose-only calibration coilProComponent is still null here, so the default
                // origin ahead of the scene is used.
                Setup3DSceneView(calibrationRequestArgs, GetCalibrationOriginPoint(coilProComponent));
                
                //We wait for the coil pro to be allowed again in case it was disconnected between slide openings
                if (calibrationRequestArgs.DoCoilProCalibration) {
                    await WaitForAllowedCoilProCalibration(calibrationRequestArgs);
                }
                
                //We wait until the userClicked on "Start Calibration" Button
                await ShowCountdown(calibrationRequestArgs);

                //We do the actual Calibration on a separate Task
                await Task.Run(async () => {
                    // Coil Pro readiness is checked again inside the task, because it can change
                    // between the countdown and the actual calibration. The ref argument is never
                    // reassigned.
                    ThrowIfActorCoilProCalibrationNotAllowed(ref calibrationRequestArgs);
                    

                    if (calibrationRequestArgs.DoCoilProCalibration) {
                        await CalibratePositionAndPose(calibrationRequestArgs);
                    } else {
                        await CalibratePose(calibrationRequestArgs);
                    }
                });

                //We wait for the UI transition to finish
                await _calibrationPanel.EndCountdown(COMPLETE_CALIBRATION_DELAY);
                // Success is recorded only after the closing UI transition also completes; an
                // exception there counts as a failure.
                calibrationSuccessful = true;
            } catch (OperationCanceledException) {
                // For example, this catches the exception from the token check in
                // WaitForAllowedCoilProCalibration after CancelCalibrationOperation. No popup is
                // shown for it.
                _logger.Information("Calibration was cancelled by the user");
            } catch (Exception e) {
                if (e is ErrorCodeException knownEx) {
                    ErrorPopupPanel.ShowMessage(knownEx, transform);
                } else {
                    // With two or more actors the plural message is chosen, otherwise the
                    // single-actor one.
                    ErrorCode messageToShow = calibrationRequestArgs.ActorsToCalibrate.Count > 1
                        ? ErrorCode.CALIBRATION_UNEXPECTED_EXCEPTION_MANY
                        : ErrorCode.CALIBRATION_UNEXPECTED_EXCEPTION_SINGLE;
                    ErrorPopupPanel.ShowMessage(messageToShow, e, transform);
                }
                
            } finally {
                // Runs after success, cancellation or error, so actors are always restored and the
                // outcome is always tracked.
                EndCalibrationFlow(calibrationRequestArgs);
                _mixPanelTrackingManager.TrackCalibrationPerformed(
                    calibrationSuccessful, 
                    calibrationRequestArgs,
                    coilProComponent
                );
            }
        }

        private Vector3 GetCalibrationOriginPoint(CoilProComponent coilProComponent) {
            // With no Coil Pro the result is (0,0,2); otherwise it is the Coil Pro entity's world
            // position converted to Unity space.
            return coilProComponent == null
                ?  Vector3.forward * DISTANCE_FROM_CALIBRATION_ORIGIN_MAIN_ACTOR
                :  coilProComponent.entity.transform.position.ConvertToUnity();
        }

        private void StartCalibrationFlow(CalibrationRequestArgs calibrationRequestArgs) {
            // Entering calibration mode before showing the UI pairs with EndCalibrationFlow, which
            // leaves the mode and hides the UI.
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(true);
            _calibrationPanel.ShowCalibrationUI(calibrationRequestArgs);
        }

        private void EndCalibrationFlow(CalibrationRequestArgs args) {
            // Undoes StartCalibrationFlow and Setup3DSceneView: restores saved transforms, resets
            // actor state, hides the calibration visuals and drops the token source.
            StudioUIManager.FireOnNewtonCalibrated(args.ActorsToCalibrate.FirstOrDefault());
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(false);
            ClearAllActorsCalibrationState(args.ActorsToCalibrate);
            EntityVisualizer.Instance.SetCalibrationVisibility(false);
            _cancellationTokenSource = null;
            _calibrationPanel.HideCalibrationUI();
        }

        private void ShowCalibrationCountdownUI(CalibrationRequestArgs args) {
            // The panel gets three flags: whether this is a Coil Pro calibration, whether every
            // Coil Pro actor is ready right now, and whether more than one Coil Pro actor is
            // involved.
            _calibrationPanel.ShowCalibrationCountdownUI
                (args.DoCoilProCalibration, args.IsCoilProCalibrationAllowed(), args.CoilActorsToCalibrate.Count > 1);
        }

        private async Task ShowCountdown(CalibrationRequestArgs calibrationRequestArgs) {
            ShowCalibrationCountdownUI(calibrationRequestArgs);
            
            // A countdownDelay of zero or less skips the countdown and goes straight to the
            // ongoing state. Otherwise the panel gets a callback that throws if any Coil Pro actor
            // is no longer ready.
            if (calibrationRequestArgs.CalibrationInput.countdownDelay > 0) {
                await _calibrationPanel.StartCountdown(calibrationRequestArgs.CalibrationInput.countdownDelay,START_CALIBRATION_DELAY, () => 
                    ThrowIfActorCoilProCalibrationNotAllowed(ref calibrationRequestArgs));
            }

            _calibrationPanel.ShowCalibrationOngoing();
        }
        /// <summary>
        /// Used in the Coil Pro wait loop, so an actor that stops allowing calibration aborts the
        /// wait with an error instead of waiting forever.
        /// </summary>
        private void ThrowIfActorCalibrationNotAllowed(CalibrationRequestArgs calibrationRequestArgs) {
            foreach (var actor in calibrationRequestArgs.ActorsToCalibrate) {
                if(!actor.IsCalibrationAllowed(out var calibrationNotAllowedReason)) {
                    throw new ErrorCodeException(ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR, new InvalidOperationException(calibrationNotAllowedReason));
                }
            }
        }
        private void ThrowIfActorCoilProCalibrationNotAllowed(ref CalibrationRequestArgs calibrationRequestArgs) {
            // Pose-only calibrations have no Coil Pro requirement, so this is a no-op for them.
            if (!calibrationRequestArgs.DoCoilProCalibration) {
                return;
            }

            string coilProCalibrationNotAllowedReason;
            CoilCalibrationState calibrationState;

            // Throws for the first Coil Pro actor that is not ready, with that actor's reason as
            // the inner exception; the returned calibration state is not used.
            foreach (var coilActor in calibrationRequestArgs.CoilActorsToCalibrate) {
                if(!coilActor.IsCoilProCalibrationAllowed(out coilProCalibrationNotAllowedReason, out 
                        calibrationState)) {
                    throw new ErrorCodeException(ErrorCode.COIL_PRO_CALIBRATION_NOT_ALLOWED_FOR_ACTOR, new InvalidOperationException(coilProCalibrationNotAllowedReason));
                }
            }
        }

        private async Task WaitForAllowedCoilProCalibration(CalibrationRequestArgs calibrationRequestArgs) {
            var calibratingActors = calibrationRequestArgs.CoilActorsToCalibrate.ConvertAll(x => new CoilCalibratingActor(x));
            // If every Coil Pro actor is already ready, the method only hides the in-range list,
            // so no token source is created and cancel stays hidden.
            if (!calibrationRequestArgs.IsCoilProCalibrationAllowed()) {
                _cancellationTokenSource = new CancellationTokenSource();
                SetCanCancelCalibration(true);
                _calibrationPanel.SetCoilCalibratingActors(calibratingActors);
                _calibrationPanel.SetShowActorsInRangeList(true);

                ShowCalibrationCountdownUI(calibrationRequestArgs);
                // Each pass checks for cancellation, waits about one frame, then rechecks general
                // calibration permission. The loop ends only when every Coil Pro actor is ready,
                // or by an exception.
                while (!calibrationRequestArgs.IsCoilProCalibrationAllowed()) {
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    await Task.Delay(FRAME_DURATION_AT_60_FPS);
                    ThrowIfActorCalibrationNotAllowed(calibrationRequestArgs);
                }

                SetCanCancelCalibration(false);
            }
            _calibrationPanel.SetShowActorsInRangeList(false);
        }

        private void ClearAllActorsCalibrationState(List<NewtonComponent> actorsCalibrated) {
            foreach (var actor in actorsCalibrated) {
                // Only actors whose transform was saved, meaning those not connected to a Coil
                // Pro, are moved back. Every actor's calibration state is reset to Standing.
                if (_entityToOriginalTransformDict.TryGetValue(actor.entity.guid, out var transform)) {
                    actor.entity.transform.SetWorldPosition(transform.Position);
                    actor.entity.transform.SetWorldRotation(transform.Rotation);
                }
                actor.SetCalibrationState(false, BalancedNewtonPose.Standing); 
            }
            _entityToOriginalTransformDict.Clear();
        }

        /// <summary>
        /// Shows or hides the cancel button and binds or unbinds the "close-popup" shortcut to the
        /// same cancel method.
        /// </summary>
        private void SetCanCancelCalibration(bool canCancel) {
            _calibrationPanel.SetCancelButtonVisibility(canCancel);
            if (canCancel) {
                ShortcutsManager.instance.SubscribeToKeyboardShortcut("close-popup", CancelCalibrationOperation);
            }
            else {
                ShortcutsManager.instance.UnsubscribeFromKeyboardShortcut("close-popup", CancelCalibrationOperation);
            }
        }

        /// <summary>
        /// Public so the panel or a shortcut can trigger it; with no wait in progress the token
        /// source is null and nothing happens.
        /// </summary>
        public void CancelCalibrationOperation() {
            _cancellationTokenSource?.Cancel();
        }
        
        private void SetNewtonToCalibrationTransform(NewtonComponent actor, System.Numerics.Vector3 position, System.Numerics.Vector3 rotationEuler) {
            Entity entity = actor.entity;
            //Do not save the Transform for Actors attached to a Coil Pro
            if (!CoilProHelper.IsCoilProConnected(actor, out _)) {
                // Actors attached to a Coil Pro keep their new position after calibration. Calling
                // this twice for one guid in a flow would throw on Add.
                _entityToOriginalTransformDict.Add(entity.guid, new EntityHelper.EntityTransform(entity));
            }
            entity.transform.SetWorldPosition(position);
            entity.transform.SetLocalRotationEuler(rotationEuler);
        }

        /// <summary>
        /// Needs at least one actor, since index 0 is used directly; the empty case is rejected
        /// earlier in DoCalibrationFlow.
        /// </summary>
        private void Setup3DSceneView(CalibrationRequestArgs calibrationRequestArgs, Vector3 originPoint) {
            var actorsToCalibration = calibrationRequestArgs.ActorsToCalibrate;
            EntityVisualizer.Instance.SetCalibrationVisibility(true, calibrationRequestArgs);
            //Setup transforms to be front facing the Camera
            originPoint.y = GROUND_PLANE_POS_Y;
            
            // Temporary entities serve only as transform helpers to compute the main actor's
            // position and facing.
            Entity calibrationOrigin = new Entity();
            calibrationOrigin.AddComponentIfNotExist<TransformComponent>();
            calibrationOrigin.transform.SetWorldPosition(originPoint.ConvertToEntity());
            
            Entity mainActorTransform = new Entity();
            mainActorTransform.AddComponentIfNotExist<TransformComponent>();
            Vector3 mainActorCalibrationBasePosition = originPoint - Vector3.forward * DISTANCE_FROM_CALIBRATION_ORIGIN_MAIN_ACTOR;
            var mainActorPosition = mainActorCalibrationBasePosition.ConvertToEntity();
            mainActorTransform.transform.SetLocalPosition(mainActorPosition);
            // After facing the origin, the X Euler angle is zeroed so the actor is not tilted when
            // the origin sits at a different height.
            mainActorTransform.transform.LookAt(calibrationOrigin.transform);
            System.Numerics.Vector3 rotationEuler = mainActorTransform.transform.localRotationEuler;
            rotationEuler.X = 0;
            mainActorTransform.transform.SetLocalRotationEuler(rotationEuler);
            
            SetNewtonToCalibrationState(actorsToCalibration[0], calibrationRequestArgs.CalibrationInput, mainActorPosition, rotationEuler);
            
            // With the spacing at 1, the offset from the main actor is: index 1 goes one step
            // along -right (ceiling of 0.4 is 1), index 2 one step along +right (0.9 gives 1),
            // index 3 two steps along -right (1.4 gives 2), and index 4 two steps along +right
            // (1.9 gives 2).
            for (int actorIndex = 1; actorIndex < actorsToCalibration.Count; actorIndex++) {
                //Actors with an odd index are placed to the left of the main Actor and those with an even index to the right, each pair one step further out
                System.Numerics.Vector3 sideDirectionVectorToUse = (actorIndex % 2 == 0) ? mainActorTransform.transform.right : -mainActorTransform.transform.right;
                
                //Offset each actor callibration position to the side from Main Actor Calibration position
                System.Numerics.Vector3 offsetToUse = mainActorPosition + sideDirectionVectorToUse * 
                                      DISTANCE_BETWEEN_ACTORS_IN_COIL_CALIBRATION *
                                      MathF.Ceiling((float)actorIndex / 2 - 0.1f);
                SetNewtonToCalibrationState(actorsToCalibration[actorIndex], calibrationRequestArgs.CalibrationInput, offsetToUse, rotationEuler);
            }
            
            // The camera goes to origin plus the fixed offset, for example (-4, 2.3, 5.75) when
            // the origin is (0,0,2).
            StudioUIManager.FireOnRequestCameraLookAt(new CameraLookAtArgs(
                originPoint + _calibrationCameraOffset, FixedCameraViews.Perspective, true));
        }

        private void SetNewtonToCalibrationState(NewtonComponent newton, CommandAPICalibrationInput calibrationInput, System.Numerics.Vector3 position, System.Numerics.Vector3 rotationEuler) {
            if (_activeScene == null) {
                throw new NullReferenceException(nameof(_activeScene));
            }

            // Validation runs per actor and throws before any state or transform changes, so the
            // actor is left untouched on failure.
            if (!newton.IsCalibrationAllowed(out var calibrationNotAllowedReason)) {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR, new InvalidOperationException(calibrationNotAllowedReason));
            }

            // Skipping both suit and gloves leaves nothing to calibrate, so it is reported as no
            // device set.
            if (calibrationInput.skipSuit && calibrationInput.skipGloves) {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NO_DEVICE_SET);
            }

            newton.SetCalibrationState(true, calibrationInput);

            // Actors are always placed on the ground plane, whatever height the position carries.
            position.Y = GROUND_PLANE_POS_Y;

            SetNewtonToCalibrationTransform(newton, position, rotationEuler);
        }

        private async Task CalibratePositionAndPose(CalibrationRequestArgs args) {
            List<Task> calibrationTasks = new List<Task>();
            bool isFirstCoilProCalibration = true;
            foreach (var actor in args.ActorsToCalibrate) {
                // Each actor gets its own clone, so the per-actor Coil Pro flags below do not leak
                // into other actors' inputs or the shared request.
                var calibrationToPerform = (CommandAPICalibrationInput) args.CalibrationInput.Clone();
                if (CoilProHelper.IsCoilProAttached(actor, out var coilProAttached)) {
                    calibrationToPerform.DoRootAlignmentToCoilSpace = _doRootAlignmentToCoilSpace;

                    // Only the first Coil Pro attached actor gets coil calibration turned on, with
                    // its coil Y skipped when that Coil Pro uses a custom height. Later Coil Pro
                    // actors keep the cloned values.
                    if (isFirstCoilProCalibration) {
                        calibrationToPerform.skipCoil = false;
                        calibrationToPerform.skipCoil_Y = coilProAttached.UseCustomHeight;
                        isFirstCoilProCalibration = false;
                    }
                }
                calibrationTasks.Add(CalibrateNewton(actor, calibrationToPerform));
            }

            // All actors calibrate concurrently. Awaiting WhenAll rethrows the first failure after
            // every task has finished.
            await Task.WhenAll(calibrationTasks);
        }

        private async Task CalibratePose(CalibrationRequestArgs args) {
            List<Task> calibrationTasks = new List<Task>();
            // For Calibrating balance pose
            foreach (var actor in args.ActorsToCalibrate) {
                // Unlike the Coil Pro path, every actor shares the same input object.
                calibrationTasks.Add(CalibrateNewton(actor, args.CalibrationInput));
            }
            await Task.WhenAll(calibrationTasks);
        }

        private void CalibrateAllActors(CommandAPICalibrationInput commandApiCalibrateArgs = null) {

            if (_activeScene == null) {
                throw new NullReferenceException(nameof(_activeScene));
            }

            // The set returned by GetCalibratableActorsInScene holds each actor once, so the
            // transform dictionary never sees a duplicate from this path.
            List<NewtonComponent> actorsConnectedAndMounted =
                GetCalibratableActorsInScene(_activeScene).ToList();

            // A null input gives the default input: the countdown from settings, with a custom
            // pose. The args turn into a Coil Pro calibration whenever any actor has a Coil Pro
            // attached.
            var calibRequestArgs = commandApiCalibrateArgs == null
                ? new CalibrationRequestArgs(actorsConnectedAndMounted)
                : new CalibrationRequestArgs(commandApiCalibrateArgs, actorsConnectedAndMounted);

            DoCalibrationFlow(calibRequestArgs);
        }

        private async Task CalibrateNewton(NewtonComponent newton, CommandAPICalibrationInput input) {
            if (_activeScene == null) {
                throw new NullReferenceException(nameof(_activeScene));
            }

            // Coil Pro attached actors are checked against the Coil Pro rules and the rest against
            // the general rule. Either failure becomes an ErrorCodeException that the flow shows
            // as a popup.
            if (CoilProHelper.IsCoilProAttached(newton, out _)) {
                if(!newton.IsCoilProCalibrationAllowed(out string coilProCalibrationNotAllowedReason, out var calibrationState)) {
                    throw new ErrorCodeException(ErrorCode.COIL_PRO_CALIBRATION_NOT_ALLOWED_FOR_ACTOR, new InvalidOperationException(coilProCalibrationNotAllowedReason));
                }
            } else if(!newton.IsCalibrationAllowed(out var calibrationNotAllowedReason)) {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR, new InvalidOperationException(calibrationNotAllowedReason));
            }
            
            if (input.skipSuit && input.skipGloves) {
                throw new ErrorCodeException(ErrorCode.CALIBRATION_NO_DEVICE_SET);
            }

            await StudioRuntimeUnity.CalibrateActor(_activeScene, newton, input);
            // Tracking happens only after CalibrateActor completes without throwing.
            _mixPanelTrackingManager.TrackActorCalibrated(newton, input);
        }

        private HashSet<NewtonComponent> GetCalibratableActorsInScene(IStudioScene activeScene) {
            var actors = new HashSet<NewtonComponent>();
            // The selected actor is added first when calibratable; the HashSet stops it being
            // added again when the world scan finds it.
            if (ScenePresenter.instance.TryGetSelectedActor(out _, out _, out var selectedActor, out _) &&
                selectedActor.IsCalibratable(out _)) {
                    actors.Add(selectedActor);
                }
            var worldActors = activeScene.world.GetActors();
            foreach (var actor in worldActors) {
                var newtonComponent = actor.GetComponent<NewtonComponent>();
                if (newtonComponent.IsCalibratable(out _)) {
                    actors.Add(newtonComponent);
                }
            }

            return actors;
        }
    }

    /// <summary>
    /// Carries one calibration request. The Coil Pro actor list is derived from the actors passed
    /// in, and whether this is a Coil Pro calibration is fixed at construction.
    /// </summary>
    public class CalibrationRequestArgs : EventArgs {
        public List<NewtonComponent> ActorsToCalibrate { get; } = new();
        public List<NewtonComponent> CoilActorsToCalibrate { get; } = new();
        
        public bool DoCoilProCalibration { get; }

        /// <summary>
        /// Each instance reads the countdown from player prefs when it is created; the
        /// three-argument constructor may replace this default.
        /// </summary>
        public CommandAPICalibrationInput CalibrationInput { get; } = new CommandAPICalibrationInput(){
            countdownDelay = (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.calibrationCountdown.Value,
            useCustomPose = true
        };
        public CalibrationRequestArgs(List<NewtonComponent> actors, bool calibrateOnlyPose = false){
            ActorsToCalibrate = actors;
            // For example, three actors with one attached Coil Pro give a Coil Pro list of one.
            // DoCoilProCalibration is then true unless calibrateOnlyPose is set.
            CoilActorsToCalibrate = actors
                .Where(x => CoilProHelper.IsCoilProAttached(x, out _))
                .ToList();
            DoCoilProCalibration = !calibrateOnlyPose && (CoilActorsToCalibrate.Count > 0);
        }

        public CalibrationRequestArgs(NewtonComponent actor, bool calibrateOnlyPose = false)
            : this(new List<NewtonComponent>{actor}, calibrateOnlyPose) { }

        public CalibrationRequestArgs(CommandAPICalibrationInput calibrationInput, List<NewtonComponent> actors) 
            : this (actors){
            // A null input keeps the default. Otherwise the caller's object is used directly, with
            // a countdownDelay of -1 overwritten by the settings value, which also changes the
            // caller's instance.
            if (calibrationInput != null) {
                //Copies the CalibrationInput if it has one, else a we need to retrieve countdown from StudioSettings
                if (calibrationInput.countdownDelay == -1) {
                    calibrationInput.countdownDelay =
                        (int)StudioRuntimeUnity.playerPrefs.studioSettingsOptions.calibrationCountdown.Value;
                }
                CalibrationInput = calibrationInput;
            }
        }

        /// <summary>
        /// The flags are inverted into skip flags, so passing false for both makes calibration fail
        /// with no device set.
        /// </summary>
        public CalibrationRequestArgs(bool calibrateSmartsuit, bool calibrateSmartgloves, NewtonComponent actor) 
            : this(actor) {
            CalibrationInput.skipSuit = !calibrateSmartsuit;
            CalibrationInput.skipGloves = !calibrateSmartgloves;
        }

        /// <summary>
        /// Both checks return true for an empty list, so a request with no Coil Pro actors always
        /// counts as Coil Pro ready.
        /// </summary>
        public bool IsCalibrationAllowed() => ActorsToCalibrate.All(x => x.IsCalibrationAllowed(out _));
        public bool IsCoilProCalibrationAllowed() => 
            CoilActorsToCalibrate.All(x => x.IsCoilProCalibrationAllowed(out _, out _));
    }
}
