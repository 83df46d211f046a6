using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Constraints;
using Entities.Components;
using Entities.Helper;
using Newtonsoft.Json;

namespace Entities.Animation.Layers
{
    /// <summary>One track of a clip: an action played over a time range for one part of the actor.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BaseLayer
    {
        [JsonProperty("guid")]
        private Guid _guid = Guid.NewGuid();

        [JsonProperty]
        public LayerRole role;

        [JsonProperty]
        public TimeRangeLong range;

        [JsonProperty]
        public readonly AnimationAction action = new AnimationAction();

        /// <summary>The entity (actor, hand or face) this layer animates.</summary>
        [JsonProperty]
        public ComponentReference target = new ComponentReference();

        /// <summary>The live-input component (device) the layer was recorded from.</summary>
        [JsonProperty]
        public ComponentReference liveInput = new ComponentReference();

        [JsonProperty]
        public readonly List<AnimatableTarget> animatableTargets = new List<AnimatableTarget>();

        [JsonProperty]
        public readonly List<CurveReference> curveShortcuts = new List<CurveReference>();

        public event EventHandler<ChangeRequestEventArgs> onChangeRequested;

        public AnimatableTarget GetAnimatableTarget(string key) => animatableTargets.FirstOrDefault(t => t.key == key);

        public Guid guid => _guid;

        public T[] GetConstraints<T>() where T : BaseConstraint => action.constraints.OfType<T>().ToArray();

        public string GetFriendlyName() => role switch
        {
            LayerRole.Suit => "Body",
            LayerRole.GloveL => "Left hand",
            LayerRole.GloveR => "Right hand",
            LayerRole.FaceCapture => "Face",
            _ => "Layer"
        };

        /// <summary>Asks the clip to re-run its filters over a part of this layer.</summary>
        public void RequestChange(TimeRangeLong changedRange) => onChangeRequested?.Invoke(this, new ChangeRequestEventArgs(changedRange));

        public const string LeftFoot = "LeftFoot";
        public const string RightFoot = "RightFoot";
        private const string FootLock = "footLock";
        private const string GeneratedFootLock = "footLockGenerated";

        /// <summary>Largest movement of a foot between two frames (metres per second) that still counts as planted.</summary>
        public const float FootLockSpeed = 0.1f;

        /// <summary>
        /// The foot-lock bool curves of the layer (1 while a foot is planted). The first time, they are generated from
        /// the feet's recorded positions: a foot is planted while it moves slower than <see cref="FootLockSpeed"/>.
        /// </summary>
        public void GenerateLocomotionCurves(out IAnimationCurve leftFoot, out IAnimationCurve rightFoot)
        {
            leftFoot = GetFootLockCurve(LeftFoot);
            rightFoot = GetFootLockCurve(RightFoot);
        }

        public FloatCurve GetGeneratedFootLockCurve(string foot)
        {
            GetFootLockCurve(foot);
            return (FloatCurve)action.baseFCurves.GetBaseCurve(AnimationClip.GetCurvePath(foot, GeneratedFootLock));
        }

        private FloatCurve GetFootLockCurve(string foot)
        {
            var locks = action.baseFCurves.GetOrAddCurve<FloatCurve>(AnimationClip.GetCurvePath(foot, FootLock));
            locks.isBoolean = true;
            if (action.baseFCurves.GetBaseCurve(AnimationClip.GetCurvePath(foot, GeneratedFootLock)) != null)
                return locks;

            var generated = action.baseFCurves.GetOrAddCurve<FloatCurve>(AnimationClip.GetCurvePath(foot, GeneratedFootLock));
            generated.isBoolean = true;
            if (action.baseFCurves.GetBaseCurve(AnimationClip.GetCurvePath(foot, AnimationClip.PositionProperty)) is Vector3Curve positions)
            {
                var wasPlanted = (bool?)null;
                for (var i = 1; i < positions.keyCount; i++)
                {
                    var seconds = (positions.GetKeyTime(i) - positions.GetKeyTime(i - 1)).GetSeconds();
                    var speed = seconds <= 0 ? 0 : (positions.GetKeyValue(i) - positions.GetKeyValue(i - 1)).Length() / seconds;
                    var planted = speed < FootLockSpeed;
                    if (planted != wasPlanted)
                    {
                        generated.AddKey(positions.GetKeyTime(i - 1), planted ? 1f : 0f);
                        locks.AddKey(positions.GetKeyTime(i - 1), planted ? 1f : 0f);
                        wasPlanted = planted;
                    }
                }
            }

            return locks;
        }

        public bool IsLocomotionConstraintAvailable(out LocomotionConstraint constraint) => IsConstraintAvailable(out constraint);

        public bool IsLocomotionLegacyConstraintAvailable(out LocomotionLegacyConstraint constraint) => IsConstraintAvailable(out constraint);

        public bool IsFootKinematicConstraintAvailable(out FootKinematicConstraint constraint) => IsConstraintAvailable(out constraint);

        private bool IsConstraintAvailable<T>(out T constraint) where T : BaseConstraint
        {
            constraint = action.GetFirstConstraintByType<T>();
            return constraint != null;
        }

        /// <summary>Whether the layer has any of the filters that lock the feet (current, legacy or foot kinematic).</summary>
        public bool IsLocomotionAvailable() =>
            IsLocomotionConstraintAvailable(out _) || IsLocomotionLegacyConstraintAvailable(out _) || IsFootKinematicConstraintAvailable(out _);

        /// <summary>Whether one of the layer's foot-locking filters is on.</summary>
        public bool IsLocomotionActive() =>
            (IsLocomotionConstraintAvailable(out var locomotion) && locomotion.enabled)
            || (IsLocomotionLegacyConstraintAvailable(out var legacy) && legacy.enabled)
            || (IsFootKinematicConstraintAvailable(out var footKinematic) && footKinematic.enabled);

        /// <summary>The component <typeparamref name="T"/> of the entity the layer animates.</summary>
        public bool TryGetMainTargetEntityComponent<T>(out T component) where T : EntityComponent
        {
            component = target.component?.entity?.GetComponent<T>();
            return component != null;
        }

        public bool TryGetFirstLayerLiveInputComponent<T>(out T component) where T : class
        {
            component = liveInput.component as T;
            return component != null;
        }
    }
}
