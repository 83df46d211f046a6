/*
 * Undoable scene edits: clip selection and targets, layer ranges and trims, transforms,
 * retargeting, visibility and Coil Pro settings. Most edits wrap a do action and an undo action in
 * a DelegateCommand on the shared history. SetUndoable is the short form: it records nothing when
 * the value would not change. Changes to a layer's range also ask the post-process controller to
 * reprocess the layer over both its old and its new span. Clip selection goes straight to the
 * world, and transform drags are applied first and then only pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Helper.Enums;
using EntitiesUserFunctions.Commands;
using EntitiesUserFunctions.Interfaces;
using EntityTypes;
using EntityTypes.Enums;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    public partial class StudioScene
    {
        /// <summary>
        /// Equal values leave the history untouched, so a no-op edit adds no undo step.
        /// </summary>
        private void SetUndoable<T>(T oldValue, T newValue, Action<T> set)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
                return;

            _history.Execute(new DelegateCommand(() => set(newValue), () => set(oldValue)));
        }

        #region Clips

        public void SetActiveClip(IClipPlayer clip) => world.SetActiveClip(clip);

        public void DeselectActiveClip() => world.ClearActiveClip();

        /// <summary>Aims a clip and its layers at another actor or character.</summary>
        public void SetClipMainTarget(AnimationClip clip, AnimatableComponent target)
        {
            // Undo restores the targets by index, so it expects GetLayers to return the same
            // layers in the same order as when the edit was made.
            var oldTargets = clip.GetLayers().Select(l => l.target).ToList();
            var oldMain = clip.mainTarget;
            var newTargetTransform = new ComponentReference(target.entity.transform);
            _history.Execute(new DelegateCommand(
                () =>
                {
                    // The clip points at the target component itself, while each layer points at
                    // the target entity's transform.
                    clip.mainTarget = new ComponentReference(target);
                    foreach (var layer in clip.GetLayers())
                        layer.target = newTargetTransform;
                },
                () =>
                {
                    clip.mainTarget = oldMain;
                    for (var i = 0; i < oldTargets.Count; i++)
                        clip.GetLayers()[i].target = oldTargets[i];
                }));
        }

        public void PlayRangeChangeCommand(IClipPlayer clipPlayer, TimeRangeLong playRange)
        {
            // Every clip of the player gets the same play range, and undo restores each clip's own
            // earlier range.
            var clips = clipPlayer.GetClips().ToList();
            var oldRanges = clips.Select(c => c.playRange).ToList();
            _history.Execute(new DelegateCommand(
                () => clips.ForEach(c => c.playRange = playRange),
                () =>
                {
                    for (var i = 0; i < clips.Count; i++)
                        clips[i].playRange = oldRanges[i];
                }));
        }

        public void RangeChangeCommand(AnimationClip clip, BaseLayer layer, TimeRangeLong range) =>
            SetUndoable(layer.range, range, value => SetLayerRange(layer, value));

        /// <summary>Sets a layer's range to the part of its recorded data inside <paramref name="range"/>.</summary>
        public void TrimLayerCommand(AnimationClip clip, BaseLayer layer, TimeRangeLong range)
        {
            // A time-action layer is bounded by its untrimmed recorded range, so a trim can widen
            // the layer back out as far as its data reaches.
            var data = layer is BaseTimeActionLayer timeLayer ? timeLayer.untrimmedRange : layer.range;
            var trimmed = new TimeRangeLong(TimeLong.Max(data.start, range.start), TimeLong.Min(data.end, range.end));
            // Example: data 0..100 and range 20..150 trim to 20..100, while a range of 150..200
            // gives start 150 after end 100 and throws.
            if (trimmed.end < trimmed.start)
                throw new ArgumentException("The trim range does not overlap the layer", nameof(range));

            SetUndoable(layer.range, trimmed, value => SetLayerRange(layer, value));
        }

        private void SetLayerRange(BaseLayer layer, TimeRangeLong range)
        {
            // The union of the old and new range is reprocessed, so the part a layer left is
            // covered as well as the part it gained; for 10..50 changed to 20..80 that is 10..80.
            var changed = layer.range.Union(range);
            layer.range = range;
            postProcessController.ChangeRequest(layer, changed);
        }

        #endregion

        public void TransformChangeCommand(Entity entity, TransformType type, Vector3 from, Vector3 to)
        {
            var transform = entity.transform;
            // The value is applied here, so the command is only pushed rather than executed; equal
            // values apply but leave no undo step.
            ApplyTransformValue(transform, type, to);
            if (from != to)
                _history.Push(new DelegateCommand(() => ApplyTransformValue(transform, type, to), () => ApplyTransformValue(transform, type, from)));
        }

        internal static void ApplyTransformValue(TransformComponent transform, TransformType type, Vector3 value)
        {
            // Position is set in world space and rotation as local Euler angles; every other type
            // sets local scale.
            switch (type)
            {
                case TransformType.Position:
                    transform.SetWorldPosition(value);
                    break;
                case TransformType.Rotation:
                    transform.localRotationEuler = value;
                    break;
                default:
                    transform.localScale = value;
                    break;
            }
        }

        public void SetActorRetargetTarget(NewtonComponent actor, AnimatableComponent target)
        {
            // With no RetargetedSkinSourceComponent, or a target that is not an
            // AnimatableComponent, the previous target is null.
            var previous = actor.entity.GetComponent<RetargetedSkinSourceComponent>()?.target.component as AnimatableComponent;
            if (previous == target)
                return;

            // Undo runs the same Retarget with from and to swapped.
            _history.Execute(new DelegateCommand(() => Retarget(actor, previous, target), () => Retarget(actor, target, previous)));
        }

        private void Retarget(NewtonComponent actor, AnimatableComponent from, AnimatableComponent to)
        {
            // A null target removes the retarget component entirely instead of leaving it with an
            // empty reference.
            if (to == null)
                actor.entity.RemoveComponent(actor.entity.GetComponent<RetargetedSkinSourceComponent>());
            else
                actor.entity.AddComponentIfNotExist<RetargetedSkinSourceComponent>().target = new ComponentReference(to);

            RaiseActorRetargetUpdated(actor, from, to);
        }

        public void NewtonPairingBundledCommands(List<ICommand> commands, NewtonComponent newton)
        {
            // An empty list records nothing; otherwise all commands become one undo step.
            if (commands.Count > 0)
                _history.Execute(new BundledCommand(commands));
        }

        #region Visibility

        public void ChangeEntityVisibilityState(AnimatableComponent animatable, EntityVisibilityState state) =>
            SetUndoable(animatable.entityVisibilityState, state, value => animatable.entityVisibilityState = value);

        public void ChangeHumanoidMeshVisibilityState(AnimatableComponent animatable, MeshVisibilityState state) =>
            SetUndoable(animatable.HumanoidMeshVisibilityState, state, value => animatable.HumanoidMeshVisibilityState = value);

        #endregion

        #region Coil Pro

        public void SetCoilUsesCustomHeight(CoilProComponent coilPro, bool useCustomHeight) =>
            SetUndoable(coilPro.UseCustomHeight, useCustomHeight, value => coilPro.UseCustomHeight = value);

        public IFloatChangeHandle RequestHandleForCoilProHeightChange(Entity coilProEntity)
        {
            var coilPro = coilProEntity.GetComponent<CoilProComponent>();
            // The handle gets a getter and a setter for CustomHeight and the scene's history.
            return new FloatChangeHandle(() => coilPro.CustomHeight, value => coilPro.CustomHeight = value, _history);
        }

        /// <summary>
        /// An AnimatableComponent is added first when the entity lacks one; only the visibility
        /// change itself goes into the history.
        /// </summary>
        public void ChangeCoilProVisibility(CoilProComponent coilPro, EntityVisibilityState state) =>
            ChangeEntityVisibilityState(coilPro.entity.AddComponentIfNotExist<AnimatableComponent>(), state);

        public void ChangeCoilCaptureSpaceVisibility(CoilProComponent coilPro, bool visible) =>
            SetUndoable(coilPro.IsCaptureSpaceVisible, visible, value => coilPro.IsCaptureSpaceVisible = value);

        public void FlipCoilPro(CoilProComponent coilPro, bool upsideDown) =>
            SetUndoable(coilPro.IsUpsideDown(), upsideDown, coilPro.SetUpsideDown);

        /// <summary>
        /// The old local position and rotation are taken at call time, and redo sets them to zero
        /// and identity again; scale is not touched.
        /// </summary>
        public void ResetCoilProToOrigin(CoilProComponent coilPro)
        {
            var transform = coilPro.entity.transform;
            var oldPosition = transform.localPosition;
            var oldRotation = transform.localRotation;
            _history.Execute(new DelegateCommand(
                () =>
                {
                    transform.localPosition = Vector3.Zero;
                    transform.localRotation = Quaternion.Identity;
                },
                () =>
                {
                    transform.localPosition = oldPosition;
                    transform.localRotation = oldRotation;
                }));
        }

        #endregion
    }
}
