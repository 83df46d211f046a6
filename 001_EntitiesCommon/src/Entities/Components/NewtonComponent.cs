/*
 * Keeps an actor's device pairings, one live action per layer role, and builds from them the live
 * clip that shows its input. Pairings are saved as device ids only. After loading, RestorePairings
 * must run once the world holds the devices' live actions, so the ids can be resolved again.
 * Pairing or unpairing the suit role clears the calibrated flag, which Calibrate sets once the
 * paired suit or gloves are live.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using EntityTypes.Animation;
using EntityTypes.CommandApiTypes;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Components.Locomotion;
using Entities.Devices;
using Entities.Helper;
using Newtonsoft.Json;
using static Entities.Persistence.IWorld.WorldBase;

namespace Entities.Components
{
    /// <summary>An actor: a skeleton driven by paired input devices (suit, gloves, face) and calibrated to them.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NewtonComponent : EntityComponent
    {
        /// <summary>
        /// Holds the live actions themselves; only their device ids reach JSON, through
        /// SerializedPairings.
        /// </summary>
        private readonly Dictionary<LayerRole, BaseLiveAction> _pairings = new Dictionary<LayerRole, BaseLiveAction>();

        [JsonProperty("isCalibrated")]
        private bool _isCalibrated;

        private Dictionary<LayerRole, string> _savedPairings;

        /// <summary>The devices paired in each role, saved by device id (live actions are not saved).</summary>
        [JsonProperty("pairedDevices", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private Dictionary<LayerRole, string> SerializedPairings
        {
            // Replace makes Json.NET hand a new dictionary to the setter instead of filling this
            // freshly built copy, which would be discarded.
            get => _pairings.ToDictionary(p => p.Key, p => p.Value.DeviceID);
            // Loading leaves _pairings untouched; the ids wait here for RestorePairings.
            set => _savedPairings = value;
        }

        private ActorClip _liveClip;

        private LocomotionComponent _locomotionComponent;

        /// <summary>
        /// Looked up on every access; null without an entity or without the component.
        /// </summary>
        public AnimatableComponent animatableComponent => entity?.GetComponent<AnimatableComponent>();

        public bool isCalibrated => _isCalibrated;

        /// <summary>
        /// Created on first access and kept afterwards.
        /// </summary>
        public LocomotionComponent locomotionComponent => _locomotionComponent ??= new LocomotionComponent(this);

        public BalancedNewtonPose calibrationPose { get; private set; }

        /// <summary>
        /// The clip showing this actor's live input: one layer per paired device, with the device as its live input and
        /// the role's filters (as a recording of it would have).
        /// </summary>
        public ActorClip GetLiveClip()
        {
            // Created once. Its main target is the animatable component, or the entity's transform
            // when there is none.
            _liveClip ??= new ActorClip($"{entity?.name} live") { isLiveClip = true, mainTarget = new ComponentReference(animatableComponent ?? (EntityComponent)entity.transform) };
            // Drops layers whose role is no longer paired or whose live input is not the device
            // now paired. For example, a left-glove layer on device A is removed when the role is
            // repaired to B, then re-added below. ToList lets the loop remove from the list it
            // queried.
            foreach (var layer in _liveClip.GetLayers().Where(l => !_pairings.TryGetValue(l.role, out var action) || l.liveInput.component != action.GetLiveInputComponent<BaseLiveInputComponent>()).ToList())
                _liveClip.GetLayers().Remove(layer);
            // Adds a layer for each paired role lacking one, with that role's default constraints.
            foreach (var pairing in _pairings.Where(p => _liveClip.GetLayer(p.Key) == null))
            {
                var layer = new BaseLayer { role = pairing.Key, target = new ComponentReference(entity.transform), liveInput = new ComponentReference(pairing.Value.GetLiveInputComponent<BaseLiveInputComponent>()) };
                layer.action.constraints.AddRange(BaseConstraint.CreateDefaults(pairing.Key));
                if (animatableComponent != null)
                    layer.action.AddAnimatable(animatableComponent);
                // A face constraint among the defaults is pointed at the paired device by its id.
                if (layer.action.GetFirstConstraintByType<FaceCaptureConstraint>() is FaceCaptureConstraint face)
                    face.faceCaptureSource = new DeviceSourceReference<FaceCaptureComponent>(pairing.Value.DeviceID);
                _liveClip.AddLayer(layer);
            }
            // Returns the same instance each call, with its layers brought in line with the
            // current pairings.
            return _liveClip;
        }

        /// <summary>Pairs a live action to this actor in its role (body, left or right hand, face); null unpairs the role. Use World.SetPairing to tell listeners.</summary>
        internal void SetPairing(LayerRole role, BaseLiveAction liveAction)
        {
            // The previous action loses its target only if it still points at this entity, so a
            // pairing it has since made elsewhere is kept.
            if (_pairings.TryGetValue(role, out var previous) && previous.pairedTarget == entity)
                previous.pairedTarget = null;

            if (liveAction == null)
            {
                _pairings.Remove(role);
            }
            else
            {
                _pairings[role] = liveAction;
                liveAction.pairedTarget = entity;
            }

            // Any change to the suit role, unpairing included, clears calibration; glove and face
            // changes leave it.
            if (role == LayerRole.Suit)
                SetValue(ref _isCalibrated, false, nameof(isCalibrated));
        }

        /// <summary>After loading: pairs again the live actions of the devices this actor was saved with (its calibration pose is not saved, so a suit asks for calibration again).</summary>
        internal void RestorePairings(Persistence.World world)
        {
            foreach (var saved in _savedPairings ?? new Dictionary<LayerRole, string>())
            {
                // Ids with no live action in the world are skipped and, since the saved map is
                // cleared below, forgotten.
                var liveAction = world.GetLiveActionByDeviceID(saved.Value);
                if (liveAction != null)
                    SetPairing(saved.Key, liveAction);
            }

            // Clearing makes a second call do nothing.
            _savedPairings = null;
        }

        public BaseLiveAction GetPairedLiveAction(LayerRole role) => _pairings.TryGetValue(role, out var action) ? action : null;

        /// <summary>
        /// Returns the dictionary's live value collection, which reflects later pairing changes.
        /// </summary>
        public IEnumerable<BaseLiveAction> GetPairedLiveActions() => _pairings.Values;

        private bool TryGetPaired<T>(LayerRole role, bool requireLive, out PairedSensorhubDevice<T> paired) where T : BaseLiveInputComponent
        {
            paired = null;
            var action = GetPairedLiveAction(role);
            var device = action?.GetLiveInputComponent<T>();
            // Fails when the role is unpaired, its device is not of type T, or liveness is
            // required and the receiver is not live. A non-null device guarantees the action is
            // non-null too.
            if (device == null || (requireLive && !action.IsDataReceiverLive()))
                return false;

            paired = new PairedSensorhubDevice<T>(device, action);
            return true;
        }

        /// <summary>
        /// Uses the base device type, so any device paired in the suit role counts as body capture.
        /// </summary>
        public bool TryGetPairedBodyCapture(out PairedSensorhubDevice<BaseLiveInputComponent> paired, bool requireLive = false) =>
            TryGetPaired(LayerRole.Suit, requireLive, out paired);

        public bool TryGetPairedSmartgloveLeft(out PairedSensorhubDevice<SmartglovesComponent> paired, bool requireLive = false) =>
            TryGetPaired(LayerRole.GloveL, requireLive, out paired);

        public bool TryGetPairedSmartgloveRight(out PairedSensorhubDevice<SmartglovesComponent> paired, bool requireLive = false) =>
            TryGetPaired(LayerRole.GloveR, requireLive, out paired);

        public bool TryGetPairedFaceCapture(out PairedSensorhubDevice<FaceCaptureComponent> paired, bool requireLive = false) =>
            TryGetPaired(LayerRole.FaceCapture, requireLive, out paired);

        /// <summary>
        /// These ignore liveness.
        /// </summary>
        public PairedSensorhubDevice<BaseLiveInputComponent> GetPairedBodyCapture() => TryGetPairedBodyCapture(out var p) ? p : null;
        public PairedSensorhubDevice<SmartglovesComponent> GetPairedSmartgloveLeft() => TryGetPairedSmartgloveLeft(out var p) ? p : null;
        public PairedSensorhubDevice<SmartglovesComponent> GetPairedSmartgloveRight() => TryGetPairedSmartgloveRight(out var p) ? p : null;
        public PairedSensorhubDevice<FaceCaptureComponent> GetPairedFaceCapture() => TryGetPairedFaceCapture(out var p) ? p : null;

        public bool IsPairedToBodyCapture(bool requireLive) => TryGetPairedBodyCapture(out _, requireLive);

        public bool IsPairedToSmartgloves(bool requireLive) =>
            TryGetPairedSmartgloveLeft(out _, requireLive) || TryGetPairedSmartgloveRight(out _, requireLive);

        /// <summary>
        /// GetInputDevice is asked without detail, so the check sees the device's family.
        /// </summary>
        public bool IsPairedToSmartsuitPro(bool requireLive) =>
            TryGetPairedBodyCapture(out var body, requireLive) && body.device.GetInputDevice().IsSmartsuitPro();

        /// <summary>An actor wearing live body capture must be calibrated before its motion is right.</summary>
        public bool NeedsCalibration() => IsPairedToBodyCapture(true) && !_isCalibrated;

        public bool IsCalibrationAllowed() => IsCalibrationAllowed(out _);

        public bool IsCalibrationAllowed(out string reason)
        {
            reason = null;
            // Checks run in order and the first failure sets the reason: nothing paired, then
            // nothing live. A suit or either glove is enough; face capture alone never is.
            if (!IsPairedToBodyCapture(false) && !IsPairedToSmartgloves(false))
                reason = $"{entity?.name} has no suit or gloves paired.";
            else if (!IsPairedToBodyCapture(true) && !IsPairedToSmartgloves(true))
                reason = $"The devices paired to {entity?.name} are not live.";

            return reason == null;
        }

        /// <summary>
        /// Same answer as IsCalibrationAllowed.
        /// </summary>
        public bool IsCalibratable(out string reason) => IsCalibrationAllowed(out reason);

        public bool IsCoilProCalibrationAllowed() => IsCoilProCalibrationAllowed(out _, out _);

        public bool IsCoilProCalibrationAllowed(out string reason, out CoilCalibrationState state)
        {
            // The first failing check decides the state. A missing world or Coil Pro live action
            // counts as not live through the != true test.
            if (!CoilProHelper.IsCoilProAttached(this, out var coilPro))
                state = CoilCalibrationState.NoCoilPro;
            else if (entity?.world?.GetLiveActionByDeviceID(coilPro.DeviceID)?.IsDataReceiverLive() != true)
                state = CoilCalibrationState.CoilProNotLive;
            else if (!IsPairedToSmartgloves(true))
                state = CoilCalibrationState.GlovesNotLive;
            else
                state = CoilCalibrationState.Ready;

            // Ready gives a null reason.
            reason = state switch
            {
                CoilCalibrationState.NoCoilPro => "No Coil Pro is attached to the actor.",
                CoilCalibrationState.CoilProNotLive => "The Coil Pro is not live.",
                CoilCalibrationState.GlovesNotLive => "The actor's Smartgloves are not live.",
                _ => null
            };
            return state == CoilCalibrationState.Ready;
        }

        /// <summary>Whether the actor is held in its calibration pose and place by a running calibration.</summary>
        public bool isInCalibrationState { get; private set; }

        /// <summary>Puts the actor into (true) or takes it out of (false) the calibration flow, holding the given pose.</summary>
        public void SetCalibrationState(bool inCalibration, BalancedNewtonPose pose)
        {
            // Stores the pose without checking whether calibration is allowed.
            calibrationPose = pose;
            isInCalibrationState = inCalibration;
        }

        /// <summary>
        /// A custom pose in the input maps to the T-pose, otherwise to standing.
        /// </summary>
        public void SetCalibrationState(bool inCalibration, CommandAPICalibrationInput input) =>
            SetCalibrationState(inCalibration, input.useCustomPose ? BalancedNewtonPose.TPose : BalancedNewtonPose.Standing);

        /// <summary>Takes the paired devices' present reading as the actor's <see cref="calibrationPose"/>.</summary>
        public void Calibrate()
        {
            // Throws with the same reason text IsCalibrationAllowed reports.
            if (!IsCalibrationAllowed(out var reason))
                throw new System.InvalidOperationException(reason);
            // Sets the flag and notifies; the next change to the suit pairing clears it.
            SetValue(ref _isCalibrated, true, nameof(isCalibrated));
        }

        /// <summary>The hips in world space, or the actor's root when it has no hips bone.</summary>
        public Vector3 GetCenterOfMass()
        {
            // Takes the first entity named exactly Hips in self-and-descendants order.
            var hips = entity.GetSelfAndDescendants().FirstOrDefault(e => e.name == "Hips") ?? entity;
            return hips.transform.position;
        }

        public bool IsCoilProAttached(out CoilProComponent coilPro) => CoilProHelper.IsCoilProAttached(this, out coilPro);
    }
}
