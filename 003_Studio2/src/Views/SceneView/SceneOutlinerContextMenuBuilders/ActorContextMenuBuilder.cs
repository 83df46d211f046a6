/*
 * Builds the right-click menu for an actor in the scene outliner from the actor's current state.
 * GetContextMenuItems first requires a NewtonComponent, then appends rename, visibility, camera
 * follow, profile editing, calibration and pairing (only outside clip isolation mode), origin
 * resets, retargeting and removal, separated by dividers. Submenus are built by private helpers as
 * EventList children under a parent item whose own action is null and whose enabled flag depends
 * on how many children were produced. Labels, enabled flags and submenu contents are read when the
 * menu is built, while clicks hand the work to ScenePresenter.instance, StudioUIManager or the
 * retargeting helper.
 */
using System.Collections.Generic;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Entities.Persistence.IWorld;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.Entities3DView;
using UnityEngine;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    public class ActorContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly IInputPairingManager _inputPairingManager;
        private readonly Entity _actorEntity;
        /// <summary>
        /// Set by an as-cast, so it is null when the outliner item is not a UIActor; the menu code
        /// uses it without a check, so callers must pass a UIActor.
        /// </summary>
        private readonly UIActor _uiActor;
        private readonly ActorProfileFloatingPanel _actorProfilePanel;
        private readonly Serilog.ILogger _logger;

        public ActorContextMenuBuilder(IInputPairingManager inputPairingManager, IStudioScene activeScene, Entity actorEntity, ISceneOutlinerItem uiEntity) : base(activeScene)
        {
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ActorHandler>();

            _inputPairingManager = inputPairingManager;
            _actorEntity = actorEntity;
            _uiActor = uiEntity as UIActor;

            // The panel is looked up once here and shared by every "Edit Actor profile" action
            // this builder creates.
            _actorProfilePanel = FloatingPanel.Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL);
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // This check runs before any item is built, so an entity without a NewtonComponent
            // yields an exception instead of a partial menu.
            if (!_actorEntity.TryGetComponent<NewtonComponent>(out var newtonComponent))
            {
                throw new MissingComponentException("provided entity does not have a newton component");
            }

            // Only the out value is used; the later retargeting and visibility steps treat a null
            // character as not retargeted.
            _actorEntity.IsRetargetedToCharacter(out var targetCharacter);

            var result = new List<IContextMenuItem>
            {
                new ContextMenuItem(
                    "Rename",
                    () =>
                    {
                        _uiActor.RaiseOnStartRenameRequested();
                    },
                    true
                ),
            };

            // The visibility submenu appears only when the visualizer allows changing this entity
            // and the entity has an AnimatableComponent; otherwise the item is omitted rather than
            // shown disabled.
            if (EntityVisualizer.Instance.CanSetVisibilityState(_actorEntity) &&
                _actorEntity.TryGetComponent<AnimatableComponent>(out var animatableComponent))
            {
                result.Add(GetVisibilityMenuItem(animatableComponent, targetCharacter));
            }

            // The follow state is read when the menu is built, so exactly one of the two camera
            // entries is shown and it toggles the current state.
            if (_uiActor.IsFollowedByCamera)
            {
                result.Add(
                    new ContextMenuItem(
                        "Stop camera follow",
                        ScenePresenter.instance.RequestStopCameraFollow,
                        iconName_: "follow-with-camera"
                    )
                );
            }
            else
            {
                result.Add(
                    new ContextMenuItem(
                        "Follow with camera",
                        () =>
                        {
                            ScenePresenter.instance.RequestCameraFollow(_uiActor);
                        },
                        iconName_: "follow-with-camera"
                    )
                );
            }

            result.Add(new ContextMenuDivider(""));

            result.Add(
                new ContextMenuItem(
                    "Edit Actor profile",
                    () =>
                    {
                        _actorProfilePanel.OpenActorEdit(_actorEntity, ActorProfilePanelMode.EDITING_ACTOR);
                    },
                    true
                )
            );

            // In clip isolation mode both calibration and pairing submenus are left out entirely,
            // not shown disabled.
            if (!StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                result.Add(GetCalibrationOptions(newtonComponent, _uiActor));
                result.AddRange(GetPairingContextMenuOptions(newtonComponent));
            }

            result.Add(
                new ContextMenuItem(
                    "Reset to local origin",
                    () => ResetPositionToLocalOrigin(_actorEntity),
                    true
                )
            );

            result.Add(
                new ContextMenuItem(
                    "Reset to world origin",
                    () => ResetPositionToWorldOrigin(_actorEntity),
                    true
                )
            );

            result.Add(new ContextMenuDivider(""));

            result.AddRange(GetRetargetingContextMenuOptions(_actorEntity, targetCharacter));

            result.Add(new ContextMenuDivider(""));

            result.Add(
                new ContextMenuItem(
                    "Remove from scene",
                    () =>
                    {
                        // Removal is requested for the entity's root, not for the actor entity
                        // itself.
                        ScenePresenter.instance.RequestRemoveEntity(_actorEntity.root);
                    },
                    canBeClicked_: _uiActor.ItemType.CanBeDeleted(ActiveScene),
                    iconName_: "delete"
                )
            );

            return result;
        }

        /// <summary>
        /// Turns each retargeting option into a child item carrying that option's own availability.
        /// The parent is enabled whenever at least one option exists, even if every child is
        /// unavailable. For example, two options that are both unavailable give an enabled parent
        /// with two disabled children.
        /// </summary>
        private List<IContextMenuItem> GetRetargetingContextMenuOptions(Entity actor, Entity targetCharacter)
        {
            List<IContextMenuItem> result = new List<IContextMenuItem>();

            var retargetingOptions = new EventList<IContextMenuItem>();
            List<StudioRetargetingHelper.RetargetingOptions> availableRetargetActions =
                StudioRetargetingHelper.GetRetargetingActionsForActor(ActiveScene, actor);

            foreach (var option in availableRetargetActions)
            {
                retargetingOptions.Add(
                    new ContextMenuItem(
                        option.TargetName,
                        option.RetargetingAction,
                        option.IsAvailable
                    )
                );
            }

            result.Add(new ContextMenuItem(
                "Retarget to Character",
                null,
                availableRetargetActions.Count > 0,
                retargetingOptions)
            );

            // Detaching is offered only when the actor is already retargeted, and the label
            // includes the character's name.
            if (targetCharacter != null)
            {
                result.Add(new ContextMenuItem(
                    $"Detach from {targetCharacter.name}",
                    () =>
                    {
                        StudioRetargetingHelper.DetachActorFromCharacter(ActiveScene, actor);
                    }
                ));
            }

            return result;
        }

        /// <summary>
        /// Iterates every InputDeviceTypes value, skips types that cannot pair to an actor, and
        /// asks the pairing manager for the pairable devices of each remaining type in the active
        /// world. Each device adds one child whose label is the entry's Key and whose action pairs
        /// the entry's Value. The type icon is fetched once per type and shared by its devices. The
        /// parent is enabled only when at least one device was found.
        /// </summary>
        private List<IContextMenuItem> GetPairingContextMenuOptions(NewtonComponent newtonComponent)
        {
            List<IContextMenuItem> result = new List<IContextMenuItem>();

            var pairingOptions = new EventList<IContextMenuItem>();

            foreach (InputDeviceTypes inputDeviceType in System.Enum.GetValues(typeof(InputDeviceTypes)))
            {
                if (inputDeviceType.CanPairToActor())
                {
                    var pairableDevices = _inputPairingManager.GetPairableInputDevices(inputDeviceType, ActiveScene.world);
                    var icon = inputDeviceType.GetInputDeviceTypeIcon(SpriteSizes.EXTRA_SMALL).texture;

                    foreach (var pairableDevice in pairableDevices)
                    {
                        pairingOptions.Add(
                            new ContextMenuItem(
                                pairableDevice.Key,
                                async () => await ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, pairableDevice.Value),
                                true,
                                iconTexture_: icon
                            )
                        );
                    }
                }
            }

            result.Add(new ContextMenuItem("Pair with live input", null, pairingOptions.Count > 0, pairingOptions));

            var unpairingOptions = new EventList<IContextMenuItem>();

            // Each of the four paired-device checks adds at most one unpair child, so the submenu
            // holds at most four device entries before the bulk option.
            if (newtonComponent.TryGetPairedBodyCapture(out PairedSensorhubDevice<BaseLiveInputComponent> pairedBodyCapture))
            {
                unpairingOptions.Add(GetUnpairMenuItem(pairedBodyCapture.device, newtonComponent));
            }
            if (newtonComponent.TryGetPairedSmartgloveLeft(out PairedSensorhubDevice<SmartglovesComponent> pairedLeftGlove))
            {
                unpairingOptions.Add(GetUnpairMenuItem(pairedLeftGlove.device, newtonComponent));
            }
            if (newtonComponent.TryGetPairedSmartgloveRight(out PairedSensorhubDevice<SmartglovesComponent> pairedRightGlove))
            {
                unpairingOptions.Add(GetUnpairMenuItem(pairedRightGlove.device, newtonComponent));
            }
            if (newtonComponent.TryGetPairedFaceCapture(out PairedSensorhubDevice<FaceCaptureComponent> pairedFaceCapture))
            {
                unpairingOptions.Add(GetUnpairMenuItem(pairedFaceCapture.device, newtonComponent));
            }

            // Ignore if only 1 device is paired to the actor
            if (unpairingOptions.Count > 1)
            {
                // For example, with a suit and a left glove paired the count is 2, so "Unpair all
                // devices" is added as a third child; with one device it is not added.
                unpairingOptions.Add(new ContextMenuItem(
                    "Unpair all devices",
                    () => ScenePresenter.instance.UnpairAllInputDevicesFromActor(newtonComponent),
                    true
                ));
            }

            // This is computed after the bulk option may have been added; it is true whenever at
            // least one device is paired.
            bool canUnpairLiveInput = unpairingOptions.Count > 0;
            result.Add(new ContextMenuItem(
                "Unpair live input",
                null,
                canUnpairLiveInput,
                unpairingOptions
            ));
            return result;
        }

        /// <summary>
        /// Returns a disabled "Calibrate" parent with an empty submenu when either the UI context
        /// or the Newton component disallows calibration. Otherwise the children depend on whether
        /// a Coil Pro is attached, and the returned parent is enabled.
        /// </summary>
        private IContextMenuItem GetCalibrationOptions(NewtonComponent newtonComponent, UIActor uiActor)
        {
            var calibrationOptions = new EventList<IContextMenuItem>();

            if (!StudioUIManager.uiContextManager.IsCalibrationAllowed() ||
                !newtonComponent.IsCalibrationAllowed(out string warningMessage))
            {
                return new ContextMenuItem("Calibrate", null, false, calibrationOptions);
            }

            // In the Coil Pro branch, "Pose" passes true as the second CalibrationRequestArgs
            // argument and "Position (all actors)" passes false. "Position (all actors)" and
            // "Re-initialize Coil Pro" are enabled only while the attached coil is live.
            if (uiActor.IsCoilProAttached)
            {
                calibrationOptions.Add(
                    new ContextMenuItem(
                        "Pose",
                        () => { StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(newtonComponent, true)); },
                        true, iconName_: "calibrate-selected-newton"
                    )
                );

                // This reads _uiActor instead of the uiActor parameter; the only call passes
                // _uiActor, so both refer to the same object.
                calibrationOptions.Add(
                    new ContextMenuItem(
                        "Position (all actors)",
                        () => { StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(newtonComponent, false)); },
                        _uiActor.AttachedCoil.IsLive, iconName_: "calibrate-all"
                    )
                );

                calibrationOptions.Add(new ContextMenuDivider(""));

                calibrationOptions.Add(
                    new ContextMenuItem(
                        "Re-initialize Coil Pro",
                        async () => { await InputDeviceUtilities.ResetEMF(newtonComponent); },
                        _uiActor.AttachedCoil.IsLive
                    )
                );
            }
            else
            {
                // Without a Coil Pro, "Pose" uses the same two-argument request as above but with
                // false.
                calibrationOptions.Add(new ContextMenuItem(
                    "Pose",
                    () => { StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(newtonComponent, false)); },
                    true, iconName_: "calibrate-selected-newton"
                ));

                calibrationOptions.Add(new ContextMenuDivider(""));

                // The suit-only and glove-only entries use the three-argument request form and are
                // enabled only while the matching device type is paired.
                calibrationOptions.Add(
                    new ContextMenuItem(
                        "Smartsuit Pro only",
                        () =>
                        {
                            StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(
                                true, false, newtonComponent));
                        },
                        newtonComponent.IsPairedToBodyCapture(true)
                    )
                );

                calibrationOptions.Add(
                    new ContextMenuItem(
                        "Smartgloves only",
                        () =>
                        {
                            StudioUIManager.FireOnRequestNewtonCalibration(new CalibrationRequestArgs(
                                false, true, newtonComponent));
                        },
                        newtonComponent.IsPairedToSmartgloves(true)
                    )
                );
            }

            return new ContextMenuItem("Calibrate", null, true, calibrationOptions);
        }

        /// <summary>
        /// A non-retargeted actor passes null as the character's AnimatableComponent. The parent is
        /// enabled only when the base class returns at least one option.
        /// </summary>
        private IContextMenuItem GetVisibilityMenuItem(AnimatableComponent animatableComponent, Entity targetCharacter)
        {
            var characterVisibilityOptions = GetVisibilityOptionsForActorCharacter(
                targetCharacter?.GetComponent<AnimatableComponent>(), animatableComponent);

            return new ContextMenuItem("Set visibility", null,
                characterVisibilityOptions.Count > 0, characterVisibilityOptions);
        }

        /// <summary>
        /// The label comes from the device's display name, and the icon uses the SMALL size,
        /// whereas pairing entries use EXTRA_SMALL. The action unpairs by device type, not by this
        /// specific component instance.
        /// </summary>
        private IContextMenuItem GetUnpairMenuItem(BaseLiveInputComponent baseLiveInputComponent, NewtonComponent newtonComponent)
        {
            var inputDeviceType = baseLiveInputComponent.GetInputDeviceType();
            var icon = inputDeviceType.GetInputDeviceTypeIcon(SpriteSizes.SMALL).texture;
            return new ContextMenuItem(
                baseLiveInputComponent.GetDisplayName(true),
                () =>
                {
                    ScenePresenter.instance.UnpairInputDeviceFromActorOfType(inputDeviceType, newtonComponent);
                },
                true,
                iconTexture_: icon
            );
        }
    }
}
