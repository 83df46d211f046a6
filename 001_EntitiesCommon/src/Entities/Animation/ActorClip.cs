/*
 * Finds an actor clip's layers by LayerRole and reads the body layer's constraints to report
 * filter states. Each layer getter returns the first layer from GetLayers with that role, so a
 * missing role gives null and the matching Has method gives false. Constraint queries all go
 * through the Suit layer's action and take the first constraint of the requested type. Without a
 * Suit layer, every one of them reports nothing found.
 */
using System.Linq;
using DeviceLibrary;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Newtonsoft.Json;

namespace Entities.Animation
{
    /// <summary>A clip of an actor (a Newton): body, left hand, right hand and face layers.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ActorClip : AnimationClip, IActorClip
    {
        public ActorClip() : this("Clip")
        {
        }

        public ActorClip(string name) : base(name)
        {
        }

        /// <summary>True for the clip that shows live input rather than a recording.</summary>
        [JsonProperty]
        public bool isLiveClip;

        public bool IsLiveClip() => isLiveClip;

        public static LayerRole GetLayerRole(BaseLayer layer) => layer.role;

        /// <summary>
        /// Only the first layer with the role is returned; later layers with the same role are
        /// never reached.
        /// </summary>
        public BaseLayer GetLayer(LayerRole role) => GetLayers().FirstOrDefault(l => l.role == role);

        public BaseLayer GetBodyLayer() => GetLayer(LayerRole.Suit);
        public TimeActionInstanceLayer GetSmartsuitProLayer() => GetBodyLayer() as TimeActionInstanceLayer;
        public bool HasLeftHandLayer() => GetLeftHandLayer() != null;
        public BaseLayer GetLeftHandLayer() => GetLayer(LayerRole.GloveL);
        public bool HasRightHandLayer() => GetRightHandLayer() != null;
        public BaseLayer GetRightHandLayer() => GetLayer(LayerRole.GloveR);
        public bool HasFaceLayer() => GetFaceLayer() != null;
        public BaseLayer GetFaceLayer() => GetLayer(LayerRole.FaceCapture);

        /// <summary>
        /// Returns null when there is no such layer or its target has no component.
        /// </summary>
        public Entity GetLeftHandLayerEntity() => GetLeftHandLayer()?.target.component?.entity;
        public Entity GetRightHandLayerEntity() => GetRightHandLayer()?.target.component?.entity;

        /// <summary>
        /// Wraps the out overload. On failure the caller's entity is left as it was.
        /// </summary>
        public bool TryGetMainTargetEntity(ref Entity entity)
        {
            if (!TryGetMainTargetEntity(out Entity target))
                return false;

            entity = target;
            return true;
        }

        public bool TryGetLocomotionConstraint(out LocomotionConstraint constraint)
        {
            constraint = GetBodyLayer()?.action.GetFirstConstraintByType<LocomotionConstraint>();
            return constraint != null;
        }

        public bool TryGetLocomotionLegacyConstraint(out LocomotionLegacyConstraint constraint)
        {
            constraint = GetBodyLayer()?.action.GetFirstConstraintByType<LocomotionLegacyConstraint>();
            return constraint != null;
        }

        public bool TryGetFootKinematicConstraint(out FootKinematicConstraint constraint)
        {
            constraint = GetBodyLayer()?.action.GetFirstConstraintByType<FootKinematicConstraint>();
            return constraint != null;
        }

        /// <summary>
        /// True only when a locomotion constraint exists and is enabled.
        /// </summary>
        public bool IsLocomotionActive() => TryGetLocomotionConstraint(out var locomotion) && locomotion.enabled;

        /// <summary>
        /// These follow layer presence alone: a body layer with no constraints still counts as
        /// having body filters.
        /// </summary>
        public bool HasBodyFilters() => GetBodyLayer() != null;
        public bool HasHandsFilters() => HasLeftHandLayer() || HasRightHandLayer();
        public bool HasFaceFilters() => HasFaceLayer();

        public bool TryGetIsSnapSpaceActive(out bool isActive)
        {
            // isActive is false when there is no constraint. The return value tells whether the
            // constraint exists, so true with isActive false means the constraint is there but
            // snap spacing is off.
            isActive = TryGetLocomotionConstraint(out var locomotion) && locomotion.snapSpacing;
            return locomotion != null;
        }

        public bool IsTreadmillActive() => GetBodyLayer()?.action.GetFirstConstraintByType<TreadmillConstraint>()?.enabled == true;

        public bool IsToeBendActive() => GetBodyLayer()?.action.GetFirstConstraintByType<ToeBendConstraint>()?.enabled == true;

        public void GetTreadmillConstraintStatus(out bool isAvailable, out bool isEnabled) => GetStatus<TreadmillConstraint>(out isAvailable, out isEnabled);

        public void GetToeBendConstraintStatus(out bool isAvailable, out bool isEnabled) => GetStatus<ToeBendConstraint>(out isAvailable, out isEnabled);

        /// <summary>
        /// A constraint that is present but disabled gives isAvailable true and isEnabled false; a
        /// missing one gives false for both.
        /// </summary>
        private void GetStatus<T>(out bool isAvailable, out bool isEnabled) where T : BaseConstraint
        {
            var constraint = GetBodyLayer()?.action.GetFirstConstraintByType<T>();
            isAvailable = constraint != null;
            isEnabled = constraint?.enabled == true;
        }

        /// <summary>Elevation tracking (snap spacing) needs a Smartsuit Pro II.</summary>
        public LocomotionData GetLocomotionData()
        {
            // Without a locomotion constraint, the default LocomotionData value is returned.
            if (!TryGetLocomotionConstraint(out var locomotion))
                return default;

            // The body layer cannot be null here, since the constraint was found through it. The
            // result of the lookup is ignored: when suit is null, device is null and
            // CanAccessElevationTracking comes out false.
            GetBodyLayer().TryGetFirstLayerLiveInputComponent(out BaseLiveInputComponent suit);
            var device = suit?.GetInputDevice(true);
            // Knee-pop and elevation availability both follow locomotion.enabled. With locomotion
            // disabled, both are unavailable, while their enabled flags still report the
            // constraint's stored settings.
            return new LocomotionData
            {
                IsLocomotionAvailable = true,
                IsLocomotionEnabled = locomotion.enabled,
                IsKneePopFilterAvailable = locomotion.enabled,
                IsKneePopFilterEnabled = locomotion.kneePopFilter,
                IsElevationTrackingAvailable = locomotion.enabled,
                CanAccessElevationTracking = device == InputDevices.Smartsuit_Pro_II || device == InputDevices.SmartsuitProGloveReady,
                IsElevationTrackingEnabled = locomotion.snapSpacing,
                StepHeight = locomotion.stepHeight
            };
        }

        /// <summary>
        /// Delegates to CoilProHelper with this clip.
        /// </summary>
        public bool IsCoilProAttached(out CoilProComponent coilPro) => CoilProHelper.IsCoilProAttached(this, out coilPro);
    }
}
