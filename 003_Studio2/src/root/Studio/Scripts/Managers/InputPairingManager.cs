/*
 * Builds command lists that pair or unpair live input devices (body capture, left and right
 * smartglove, face capture) with an actor's NewtonComponent, and passes each list to
 * scene.NewtonPairingBundledCommands in one call. Public entry points gather commands from private
 * per-slot builders. Each builder returns nothing when the same device already fills the slot;
 * otherwise it unpairs the slot's current device, and GetPairDeviceCommands also unpairs the new
 * device from any actor it was manually paired with. When the auto-pair setting is on, devices
 * connected to the chosen one (gloves of a suit, or a matching glove pair) are added too. Face
 * capture pairing depends on team entitlements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceLibrary;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using Persistence = Entities.Persistence;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands.LiveInputPairing;
using EntitiesUserFunctions.Interfaces;
using EntityTypes;
using Serilog;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.Managers;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Keeps no pairing state of its own; every call reads the current pairing from the
    /// NewtonComponent and World and builds fresh command lists.
    /// </summary>
    public class InputPairingManager : IInputPairingManager
    {

        /// <summary>
        /// Used only after a pairing bundle is handed to the scene, to report paired devices and
        /// invalid glove pairs.
        /// </summary>
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        /// <summary>
        /// Consulted only on the face capture path, for the team's entitlement and the face capture
        /// trial state.
        /// </summary>
        private readonly ICommercialManager _commercialManager;
        private readonly ILogger _logger;

        public InputPairingManager(IStudioMixPanelTrackingManager mixPanelTrackingManager, ICommercialManager commercialManager)
        {
            _logger = Logger.GetLogger<InputPairingManager>();


            _mixPanelTrackingManager = mixPanelTrackingManager;
            _commercialManager = commercialManager;
        }

        /// <summary>
        /// Pairs a live input device with an actor.
        /// The pairing process is different depending on the input type.
        /// </summary>
        public async Task PairLiveInputWithActor(IStudioScene scene, NewtonComponent newtonComponent, BaseLiveInputComponent liveInput, bool skipEntitlement = false)
        {
            var commands = new List<ICommand>();
            var world = scene.world;

            // Recorded before any command is built, so the check at the end can tell a CoilPro
            // newly attached by this pairing from one already there.
            var hasNewtonCoilProBeforePairing = CoilProHelper.IsCoilProAttached(newtonComponent, out _);
            // The device type comes from the component itself; each case may yield an unpair
            // command for the slot's current device followed by a pair command for the new one.
            switch (DeviceLibraryHelper.GetInputDeviceType(liveInput))
            {
                case InputDeviceTypes.BodyCapture:
                    commands.AddRange(PairBodyDeviceWithActor(world, newtonComponent, liveInput));
                    break;
                case InputDeviceTypes.SmartgloveLeft:
                    commands.AddRange(PairHandLeftDeviceWithActor(world, newtonComponent, liveInput as SmartglovesComponent));
                    break;
                case InputDeviceTypes.SmartgloveRight:
                    commands.AddRange(PairHandRightDeviceWithActor(world, newtonComponent, liveInput as SmartglovesComponent));
                    break;
                case InputDeviceTypes.FaceCapture:
                    // Awaited because, without the face capture entitlement, the helper queries
                    // trial usage and opens a panel, yielding an empty list.
                    commands.AddRange(await PairFaceDeviceWithActor(world, newtonComponent, liveInput as FaceCaptureComponent, skipEntitlement));
                    break;
                default:
                    // Unknown types throw before anything reaches the scene.
                    throw new NotImplementedException($"Cannot pair an input device of type {DeviceLibraryHelper.GetInputDeviceType(liveInput)}");
            }

            // An empty list means the device already filled that slot or face capture was not
            // entitled; returning here also skips auto-pairing and all tracking.
            if (commands.Count == 0)
            {
                return;
            }

            // The auto-pair option is read from player prefs on every call, so toggling it affects
            // the next pairing.
            if (StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsAutoPairConnectedDevicesEnabled.Value)
            {
                // Connected devices are appended after the main device's commands, so the chosen
                // device's unpair and pair steps come first in the bundle.
                commands.AddRange(PairConnectedDevices(world, newtonComponent, liveInput));
            }

            scene.NewtonPairingBundledCommands(commands, newtonComponent);
            // Only pair commands are tracked, so unpair commands in the list (such as the one for
            // the slot's previous device) produce no event, while auto-paired suits and gloves
            // each produce one.
            foreach (var pairCommand in commands.Where(x => x is IPairInputDeviceCommand).Cast<IPairInputDeviceCommand>())
            {
                _mixPanelTrackingManager.TrackLiveInputDevicePaired(pairCommand.LiveInputComponent);
            }

            // Reports when the actor's left and right glove slots hold a pair that
            // InputDeviceUtilities judges invalid, passing both gloves to the tracker.
            if(InputDeviceUtilities.HasInvalidSmartglovesPair(newtonComponent, out var leftGlove, out var rightGlove))
            {
                _mixPanelTrackingManager.TrackSmartgloveInvalidPair(leftGlove, rightGlove);
            }
            
            // Tracking only when no CoilPro was attached before keeps repeat pairings from
            // reporting the same CoilPro again.
            if (!hasNewtonCoilProBeforePairing && CoilProHelper.IsCoilProAttached(newtonComponent, out var coilPro))
            {
                _mixPanelTrackingManager.TrackLiveInputDevicePaired(coilPro);
            }
        }

        public void UnpairInputDeviceFromActor(InputDeviceTypes deviceType, IStudioScene scene, NewtonComponent newtonComponent)
        {
            // Stays null when the slot is empty or the type has no case below, which ends the call
            // without touching the scene.
            BaseLiveInputComponent device = null;
            var commands = new List<ICommand>();
            Persistence.World world = scene.world;

            switch (deviceType)
            {
                case InputDeviceTypes.BodyCapture:
                    device = newtonComponent.GetPairedBodyCapture()?.device;
                    break;
                case InputDeviceTypes.SmartgloveLeft:
                    device = newtonComponent.GetPairedSmartgloveLeft()?.device;
                    break;
                case InputDeviceTypes.SmartgloveRight:
                    device = newtonComponent.GetPairedSmartgloveRight()?.device;
                    break;
                case InputDeviceTypes.FaceCapture:
                    device = newtonComponent.GetPairedFaceCapture()?.device;
                    break;
            }
            
            if (device == null)
            {
                return;
            }

            // The unpair command is chosen by the device's type, not by the deviceType argument.
            commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, device));
            
            if (StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsAutoPairConnectedDevicesEnabled.Value)
            {
                // Adds unpair commands for the suit and gloves connected to the removed device,
                // but only for those still sitting in this actor's slots.
                commands.AddRange(UnpairConnectedDevices(world, newtonComponent, device));
            }
            
            scene.NewtonPairingBundledCommands(commands, newtonComponent);
        }

        public void UnpairAllInputDevicesFromActor(IStudioScene scene, NewtonComponent newtonComponent)
        {
            // Each of the four slots is checked on its own, so an actor with only gloves gets just
            // the two glove unpair commands.
            var commands = new List<ICommand>();
            var world = scene.world;
            
            if (newtonComponent.TryGetPairedBodyCapture(out var bodyComponent))
            {
                commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, bodyComponent.device));
            }

            if (newtonComponent.TryGetPairedSmartgloveLeft(out var sgLeftComponent))
            {
                commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, sgLeftComponent.device));
            }

            if (newtonComponent.TryGetPairedSmartgloveRight(out var sgRightComponent))
            {
                commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, sgRightComponent.device));
            }

            if (newtonComponent.TryGetPairedFaceCapture(out var faceCaptureComponent))
            {
                commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, faceCaptureComponent.device));
            }

            // Called even when no slot is paired, in which case the list is empty.
            scene.NewtonPairingBundledCommands(commands, newtonComponent);
        }
        
        /// <summary>
        /// Returns unpaired live devices of one type, keyed and ordered by display name, with the
        /// component as value for a picker.
        /// </summary>
        public SortedDictionary<string, BaseLiveInputComponent> GetPairableInputDevices(InputDeviceTypes deviceType, Persistence.World world)
        {
            var pairableDevices = new SortedDictionary<string, BaseLiveInputComponent>();
            var allPairableLiveActions = GetAllPairableLiveActions(world);
            var pairableSameDevices = allPairableLiveActions.Where(x => DeviceLibraryHelper.GetInputDeviceType(x) == deviceType);
            
            foreach (var liveAction in pairableSameDevices)
            {
                // Each entry maps the live action's display name to its live input component.
                pairableDevices.Add(InputDeviceUtilities.GetDisplayName(liveAction), liveAction.GetLiveInputComponent<BaseLiveInputComponent>());
            }

            return pairableDevices;
        }

        public bool HasAnyPairableInputDevice(InputDeviceTypes deviceType, Persistence.World world)
        {
            // Builds the full dictionary only to test whether it has entries.
            var pairableDevices = GetPairableInputDevices(deviceType, world);
            return pairableDevices.Count > 0;
        }
        
        public bool HasAnyPairableInputDevice(Persistence.World world)
        {
            // Counts across every device type; Count() enumerates the whole lazy query.
            var allPairableLiveActions = GetAllPairableLiveActions(world);
            return allPairableLiveActions.Count() > 0;
        }

        /// <summary>
        /// Returns a lazy query, so the filter runs against the world's state at each enumeration,
        /// not at this call.
        /// </summary>
        private IEnumerable<BaseLiveAction> GetAllPairableLiveActions(Persistence.World world)
        {
            // A live action qualifies when it is receiving live data and no actor has it manually
            // paired.
            var allPairableLiveActions = world.animation.sceneLiveActions.Where(x =>
                x.IsDataReceiverLive() && //is live?
                !world.IsLiveActionManuallyPaired(x));
            return allPairableLiveActions;
        }

        private List<ICommand> PairBodyDeviceWithActor(Persistence.World world, NewtonComponent newtonComponent,
            BaseLiveInputComponent bodyCaptureComponent)
        {
            var commands = new List<ICommand>();

            // When the slot is filled, compare device IDs to decide between doing nothing and
            // replacing.
            if (newtonComponent.TryGetPairedBodyCapture(out var bodyComponent))
            {
                if (bodyComponent.device.DeviceID == bodyCaptureComponent.DeviceID)
                {
                    //already paired
                    return commands;
                }

                // The old body device is unpaired first, so its command precedes the new pair
                // command in the list.
                commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, bodyComponent.device));
            }

            // This may also add an unpair of the new device from another actor that held it.
            commands.AddRange(GetPairDeviceCommands(world, newtonComponent, bodyCaptureComponent));

            return commands;
        }

        /// <summary>
        /// The left slot is chosen by the caller, not by the glove's handedness; the steps mirror
        /// the body capture version.
        /// </summary>
        private List<ICommand> PairHandLeftDeviceWithActor(Persistence.World world, NewtonComponent newtonComponent,
            SmartglovesComponent smartglovesComponent)
        {
            var commands = new List<ICommand>();

            if (newtonComponent.TryGetPairedSmartgloveLeft(out var smartgloveComponent))
            {
                if (smartgloveComponent.device.DeviceID == smartglovesComponent.DeviceID)
                {
                    //already paired
                    return commands;
                }
                
                commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, smartgloveComponent.device));
            }

            commands.AddRange(GetPairDeviceCommands(world, newtonComponent, smartglovesComponent));

            return commands;
        }

        /// <summary>
        /// Same steps as the left-hand version, applied to the right glove slot.
        /// </summary>
        private List<ICommand> PairHandRightDeviceWithActor(Persistence.World world, NewtonComponent newtonComponent,
            SmartglovesComponent smartglovesComponent)
        {
            var commands = new List<ICommand>();

            if (newtonComponent.TryGetPairedSmartgloveRight(out var smartgloveComponent))
            {
                if (smartgloveComponent.device.DeviceID == smartglovesComponent.DeviceID)
                {
                    //already paired
                    return commands;
                }
                
                commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, smartgloveComponent.device));
            }

            commands.AddRange(GetPairDeviceCommands(world, newtonComponent, smartglovesComponent));

            return commands;
        }

        private async Task<List<ICommand>> PairFaceDeviceWithActor(Persistence.World world, NewtonComponent newtonComponent,
            FaceCaptureComponent faceCaptureComponent, bool skipEntitlement = false)
        {
            var commands = new List<ICommand>();

            // skipEntitlement bypasses the team entitlement lookup; otherwise AccessFaceCapture
            // gates the whole pairing.
            if (skipEntitlement || _commercialManager.GetSelectedTeamEntitlementsOrDefault().AccessFaceCapture)
            {
                if (newtonComponent.TryGetPairedFaceCapture(out var faceCaptureComponentPaired))
                {
                    if (faceCaptureComponentPaired.device.DeviceID == faceCaptureComponent.DeviceID)
                    {
                        //already paired
                        return commands;
                    }
                    
                    commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, faceCaptureComponentPaired.device));
                }

                commands.AddRange(GetPairDeviceCommands(world, newtonComponent, faceCaptureComponent));
            }
            else
            {
                // Without access, no commands are built; the add-on panel is opened with the actor
                // and device, so the caller sees an empty list and returns.
                var faceCaptureFloatingPanel =
                    FloatingPanel.Get<FaceCaptureAddonRequiredFloatingPanel>(FloatingPanelIdentity
                        .COMMERCIAL_FLOWS_FACE_CAPTURE_ADDON_MODAL);
                // Trial usage is awaited before the panel opens, so the panel already knows
                // whether the trial was used.
                faceCaptureFloatingPanel.FaceCaptureTrialUsed = await _commercialManager.HasUsedTrial(TrialTypes.FaceCapture, false);
                faceCaptureFloatingPanel.SetPairingData(newtonComponent, faceCaptureComponent);
                faceCaptureFloatingPanel.OpenFromSource("face_capture_pairing");
            }

            return commands;
        }

        private List<ICommand> GetPairDeviceCommands(Persistence.World world, NewtonComponent newtonComponent, BaseLiveInputComponent liveInputComponent)
        {
            var commands = new List<ICommand>();

            // If another actor manually holds this device, its unpair command goes in first, so
            // the device is taken off that actor before this one gets it.
            if (IsLiveInputAlreadyPaired(world, liveInputComponent, out var pairedNewton))
            {
                commands.AddRange(GetUnpairDeviceCommands(world, pairedNewton, liveInputComponent));
            }

            // Both glove sides map to the same pair command class; only unpairing has separate
            // left and right commands.
            ICommand command = DeviceLibraryHelper.GetInputDeviceType(liveInputComponent) switch
            {
                InputDeviceTypes.BodyCapture =>
                    new PairNewtonWithBodyCaptureCommand(world, newtonComponent, liveInputComponent),
                InputDeviceTypes.SmartgloveLeft => new PairNewtonWithSmartglovesCommand(world, newtonComponent,
                    liveInputComponent as SmartglovesComponent),
                InputDeviceTypes.SmartgloveRight => new PairNewtonWithSmartglovesCommand(world, newtonComponent,
                    liveInputComponent as SmartglovesComponent),
                InputDeviceTypes.FaceCapture => new PairNewtonWithFaceCaptureCommand(world, newtonComponent,
                    liveInputComponent as FaceCaptureComponent),
                _ => throw new NotImplementedException()
            };
            commands.Add(command);

            return commands;
        }
        
        private List<ICommand> GetUnpairDeviceCommands(Persistence.World world, NewtonComponent newtonComponent, InputDeviceTypes inputDeviceType)
        {
            var commands = new List<ICommand>();

            // Unpair commands need only the actor and slot type, not the device, because each slot
            // holds at most one device.
            ICommand command = inputDeviceType switch
            {
                InputDeviceTypes.BodyCapture => new UnpairNewtonFromBodyCaptureCommand(world, newtonComponent),
                InputDeviceTypes.SmartgloveLeft =>
                    new UnpairNewtonFromSmartglovesLeftCommand(world, newtonComponent),
                InputDeviceTypes.SmartgloveRight =>
                    new UnpairNewtonFromSmartglovesRightCommand(world, newtonComponent),
                InputDeviceTypes.FaceCapture =>
                    new UnpairNewtonFromFaceCaptureCommand(world, newtonComponent),
                _ => throw new NotImplementedException()
            };
            commands.Add(command);

            return commands;
        }

        private List<ICommand> GetUnpairDeviceCommands(Persistence.World world, NewtonComponent newtonComponent, IInputDevice inputDevice)
        {
            // Resolves the slot from the device's own type, e.g. a right glove yields
            // UnpairNewtonFromSmartglovesRightCommand.
            return GetUnpairDeviceCommands(world, newtonComponent, DeviceLibraryHelper.GetInputDeviceType(inputDevice));
        }

        /// <summary>
        /// Check if the inputDevice is already paired with another Newton.
        /// </summary>
        /// <returns>True if already paired, false if not.</returns>
        private bool IsLiveInputAlreadyPaired(Persistence.World world, BaseLiveInputComponent liveInputComponent,
            out NewtonComponent pairedNewton)
        {
            // The device is found through its live action by device ID; pairing is recorded on the
            // live action, not the component.
            var liveAction = world.GetLiveActionByDeviceID(liveInputComponent.DeviceID);
            // pairedNewton receives the actor that holds the live action when this returns true.
            return world.IsLiveActionManuallyPaired(liveAction, out pairedNewton);
        }

        private List<ICommand> PairConnectedDevices(Persistence.World world, NewtonComponent newtonComponent, BaseLiveInputComponent pairedLiveInput)
        {
            var commands = new List<ICommand>();
            ISmartsuitProDevice smartsuit = null;
            ISmartgloveDevice smartglove = null;

            // A suit is its own source of connected gloves.
            if (pairedLiveInput is SmartsuitProComponent smartsuitProComponent)
            {
                InputDeviceUtilities.TryGetDevice(smartsuitProComponent, out smartsuit);
            }
            else if (pairedLiveInput is SmartglovesComponent smartglovesComponent)
            {
                // A glove first looks for the suit it is integrated with; only when there is none
                // does it look for its standalone matching glove.
                if (!InputDeviceUtilities.TryGetIntegratedSmartsuitPro(smartglovesComponent, out smartsuit))
                {
                    InputDeviceUtilities.TryGetMatchingSmartglovePair(smartglovesComponent, out smartglove);
                }
            }

            if (smartsuit != null)
            {
                // The device just paired is skipped by ID, so the suit and its gloves are added
                // without repeating it.
                if (TryGetSceneLiveInputComponent(smartsuit, world, out SmartsuitProComponent smartsuitComponent)
                    && pairedLiveInput.DeviceID != smartsuitComponent.DeviceID)
                {
                    // Going through the per-slot builders means devices already in their slots add
                    // nothing. Example: pairing a suit's left glove adds the suit to the body slot
                    // and the right glove, while the left glove is skipped.
                    commands.AddRange(PairBodyDeviceWithActor(world, newtonComponent, smartsuitComponent));
                }

                // ConnectedGloveLeft may be null, which TryGetSceneLiveInputComponent turns into
                // false.
                if (TryGetSceneLiveInputComponent(smartsuit.ConnectedGloveLeft, world,
                        out SmartglovesComponent smartgloveLeftComponent)
                    && pairedLiveInput.DeviceID != smartgloveLeftComponent.DeviceID)
                {
                    commands.AddRange(PairHandLeftDeviceWithActor(world, newtonComponent, smartgloveLeftComponent));
                }

                if (TryGetSceneLiveInputComponent(smartsuit.ConnectedGloveRight, world,
                        out SmartglovesComponent smartgloveRightComponent)
                    && pairedLiveInput.DeviceID != smartgloveRightComponent.DeviceID)
                {
                    commands.AddRange(PairHandRightDeviceWithActor(world, newtonComponent, smartgloveRightComponent));
                }
            }
            else if (smartglove != null
                     && TryGetSceneLiveInputComponent(smartglove, world,
                         out SmartglovesComponent smartgloveComponent))
            {
                // A standalone matching glove goes to the slot given by its IsRight flag.
                commands.AddRange(smartglove.IsRight
                    ? PairHandRightDeviceWithActor(world, newtonComponent, smartgloveComponent)
                    : PairHandLeftDeviceWithActor(world, newtonComponent, smartgloveComponent));
            }

            // Face capture and devices with no connected suit or glove return an empty list.
            return commands;
        }

        private List<ICommand> UnpairConnectedDevices(Persistence.World world, NewtonComponent newtonComponent, BaseLiveInputComponent unpairedDevice)
        {
            var commands = new List<ICommand>();
            ISmartsuitProDevice smartsuit = null;
            ISmartgloveDevice smartglove = null;

            // Face capture has no case, so both stay null and nothing is added.
            switch (DeviceLibraryHelper.GetInputDeviceType(unpairedDevice))
            {
                case InputDeviceTypes.BodyCapture:
                    InputDeviceUtilities.TryGetDevice(unpairedDevice, out smartsuit);
                    break;
                case InputDeviceTypes.SmartgloveLeft:
                case InputDeviceTypes.SmartgloveRight:
                {
                    // The glove is viewed as ISmartgloveInputDevice to find its integrated suit or
                    // its matching glove.
                    var smartgloveInputDevice = unpairedDevice as ISmartgloveInputDevice;
                    if (!InputDeviceUtilities.TryGetIntegratedSmartsuitPro(smartgloveInputDevice, out smartsuit))
                    {
                        InputDeviceUtilities.TryGetMatchingSmartglovePair(smartgloveInputDevice, out smartglove);
                    }

                    break;
                }
            }

            // Each device is unpaired only when this actor's slot holds that exact device ID, so
            // copies paired to other actors stay untouched.
            if (smartsuit != null)
            {
                if (newtonComponent.TryGetPairedBodyCapture(out var bodyCaptureDeviceComponent) &&
                    bodyCaptureDeviceComponent.device.DeviceID == smartsuit.DeviceID)
                {
                    commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, bodyCaptureDeviceComponent.device));
                }
                
                // A suit may lack a left glove; the null check keeps the ID comparison from
                // running on it.
                if (smartsuit.ConnectedGloveLeft is not null && 
                    newtonComponent.TryGetPairedSmartgloveLeft(out var smartgloveLeftComponent) &&
                    smartgloveLeftComponent.device.DeviceID == smartsuit.ConnectedGloveLeft.DeviceID)
                {
                    commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, smartsuit.ConnectedGloveLeft));
                }

                if (smartsuit.ConnectedGloveRight is not null && 
                    newtonComponent.TryGetPairedSmartgloveRight(out var smartgloveRightComponent) &&
                    smartgloveRightComponent.device.DeviceID == smartsuit.ConnectedGloveRight.DeviceID)
                {
                    commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, smartsuit.ConnectedGloveRight));
                }
            }
            else if (smartglove is not null)
            {
                // Only the slot matching the glove's handedness is checked, since a right glove
                // can only sit in the right slot.
                if (smartglove.IsRight)
                {
                    if (newtonComponent.TryGetPairedSmartgloveRight(out var smartgloveComponent) &&
                        smartgloveComponent.device.DeviceID == smartglove.DeviceID)
                    {
                        commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, smartglove));
                    }
                }
                else if (newtonComponent.TryGetPairedSmartgloveLeft(out var smartgloveComponent) &&
                         smartgloveComponent.device.DeviceID == smartglove.DeviceID)
                {
                    commands.AddRange(GetUnpairDeviceCommands(world, newtonComponent, smartglove));
                }
            }

            return commands;
        }

        private bool TryGetSceneLiveInputComponent<T>(IDevice device, Persistence.World world, out T liveInputComponent)
            where T : BaseLiveInputComponent
        {
            // Set before the checks so the out value is null whenever this returns false.
            liveInputComponent = default;
            if (world is null || device is null)
            {
                return false;
            }

            var liveAction = world.GetLiveActionByDeviceID(device.DeviceID);
            // Null when no live action has this device ID or its live input component is not of
            // type T, e.g. a glove ID asked for as SmartsuitProComponent.
            liveInputComponent = liveAction?.GetLiveInputComponent<T>();
            return liveInputComponent is not null;
        }
    }
}
