/*
 * Holds a take's layers, each with curves keyed by path, and poses the world's entities from them.
 * Layers are saved through a list property whose setter re-adds each layer through AddLayer, which
 * forwards the layer's change requests as the clip's own. After loading, ResolveReferences must
 * run before Sample or the target checks, because the component references are empty until then.
 * Sample walks every layer's curves, picks a target entity and bone from each curve path, and
 * writes that bone's local position or rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using EntityTypes;
using Entities.Abstractions.Generics;
using Entities.Animation.AnimatablePaths;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using Newtonsoft.Json;

namespace Entities.Animation
{
    /// <summary>A recorded or imported take: layers of curves aimed at one main target, played over a play range.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationClip : SceneElement, IClipPlayer
    {
        /// <summary>
        /// Sample only writes curves whose property part equals one of these names.
        /// </summary>
        public const string PositionProperty = "localPosition";
        public const string RotationProperty = "localRotation";

        /// <summary>The key of the animatable (the actor) that recorded curves are keyed to.</summary>
        public const string TargetAnimatableKey = "Actor";

        /// <summary>
        /// Not saved directly; SerializedLayers saves and restores it.
        /// </summary>
        private readonly EventList<BaseLayer> _layers = new EventList<BaseLayer>();

        [JsonProperty]
        public ComponentReference mainTarget = new ComponentReference();

        [JsonProperty]
        public TimeRangeLong playRange;

        public AnimationClip() : this("Clip")
        {
        }

        public AnimationClip(string name)
        {
            this.name = name;
        }

        public event EventHandler<string> onClipPlayerRenamed;

        public event EventHandler<ChangeRequestEventArgs> onChangeRequested;

        public string Name => name;

        public Guid Guid => guid;

        public virtual ClipType clipType => ClipType.Single;

        /// <summary>
        /// Replace makes the serializer build a new list and call the setter, because the getter
        /// returns a copy and anything added to that copy would be lost. Auto writes a layer's type
        /// when it differs from BaseLayer, so subclasses load as themselves.
        /// </summary>
        [JsonProperty("layers", Order = 1, ObjectCreationHandling = ObjectCreationHandling.Replace, ItemTypeNameHandling = TypeNameHandling.Auto)]
        private List<BaseLayer> SerializedLayers
        {
            get => _layers.ToList();
            set
            {
                _layers.Clear();
                foreach (var layer in value)
                    AddLayer(layer);
            }
        }

        public EventList<BaseLayer> GetLayers() => _layers;

        public void AddLayer(BaseLayer layer)
        {
            // The clip, not the layer, is the sender of the forwarded event.
            layer.onChangeRequested += (_, args) => onChangeRequested?.Invoke(this, args);
            _layers.Add(layer);
        }

        public void Rename(string newName)
        {
            // An unchanged name raises no rename event.
            if (name == newName)
                return;

            name = newName;
            onClipPlayerRenamed?.Invoke(this, newName);
        }

        public List<AnimationClip> GetClips() => new List<AnimationClip> { this };

        public AnimationClip GetFirstValidClip() => mainTarget.IsValid ? this : null;

        public TimeRangeLong GetPlayRange() => playRange;

        public TimeLong GetDuration() => playRange.nonNegativeDuration;

        /// <summary>
        /// With no layers both ends are zero; otherwise they are the layers' earliest start and
        /// latest end.
        /// </summary>
        public TimeLong GetLayersMinTime() => _layers.Count == 0 ? TimeLong.zero : _layers.Min(l => l.range.start);

        public TimeLong GetLayersMaxTime() => _layers.Count == 0 ? TimeLong.zero : _layers.Max(l => l.range.end);

        public TimeLong GetLayersDuration() => GetLayersMaxTime() - GetLayersMinTime();

        public bool TryGetMainTargetEntity(out Entity entity)
        {
            // an actor removed from the scene keeps the clip's reference but is not its target until he is back
            entity = mainTarget.IsValid && mainTarget.component.entity.world != null ? mainTarget.component.entity : null;
            return entity != null;
        }

        public bool HasClipExposedEntities(ExposedEntityOptions options) =>
            TryGetMainTargetEntity(out Entity target) && (options?.Includes(target) ?? true);

        /// <summary>The devices the clip's layers were recorded from, each once.</summary>
        public List<BaseLiveInputComponent> GetUniqueLiveInputComponents() =>
            _layers.Select(l => l.liveInput.component as BaseLiveInputComponent).Where(c => c != null).Distinct().ToList();

        public bool IsEntityWithGuidInClip(Guid entityGuid)
        {
            // Checks the layer targets and the main target, matching either the entity itself or
            // its root, so the guid of an entity's root also matches.
            return _layers.Select(l => l.target.component?.entity)
                .Append(mainTarget.component?.entity)
                .Any(e => e != null && (e.guid == entityGuid || e.root.guid == entityGuid));
        }

        /// <summary>Sets the local transforms of the target's bones from the layers' curves at a time.</summary>
        public void Sample(TimeLong time)
        {
            foreach (var layer in _layers)
            {
                foreach (var path in layer.action.baseFCurves.paths)
                {
                    var curve = layer.action.baseFCurves.GetBaseCurve(path);
                    // Evaluate throws on a curve with no keys, so such curves are skipped.
                    if (curve.keyCount == 0)
                        continue;

                    // "Actor|Hips/localRotation" gives key Actor, bone Hips and property
                    // localRotation. A plain "localPosition" gives key Actor and an empty bone,
                    // which means the target itself.
                    SplitPath(path, out var key, out var boneName, out var property);
                    // Targets are tried in this order: the layer's animatable target for the key,
                    // then the layer's target, then the clip's main target. The curve is skipped
                    // if none exists or the bone is not found.
                    var target = layer.GetAnimatableTarget(key)?.target.component?.entity ?? layer.target.component?.entity ?? mainTarget.component?.entity;
                    var bone = target == null ? null : FindBone(target, boneName);
                    if (bone == null)
                        continue;

                    // Any other combination, such as a float curve or another property, leaves the
                    // bone unchanged.
                    if (curve is Vector3Curve positions && property == PositionProperty)
                        bone.transform.localPosition = positions.Evaluate(time);
                    else if (curve is QuaternionCurve rotations && property == RotationProperty)
                        bone.transform.localRotation = rotations.Evaluate(time);
                }
            }
        }

        /// <summary>The path of a recorded curve: "&lt;animatable key&gt;|&lt;bone&gt;/&lt;property&gt;".</summary>
        public static string GetCurvePath(string boneName, string property) =>
            $"{TargetAnimatableKey}|{new AnimatablePath(boneName, property)}";

        private static void SplitPath(string path, out string key, out string boneName, out string property)
        {
            var bar = path.IndexOf('|');
            // Without a bar, bar is -1, so the whole string is parsed as the path.
            key = bar < 0 ? TargetAnimatableKey : path.Substring(0, bar);
            var animatablePath = AnimatablePath.Parse(path.Substring(bar + 1));
            boneName = animatablePath.boneName;
            property = animatablePath.property;
        }

        private static Entity FindBone(Entity target, string boneName)
        {
            // Matches the first entity with that name among the target and its descendants, in the
            // order GetSelfAndDescendants yields them.
            return string.IsNullOrEmpty(boneName)
                ? target
                : target.GetSelfAndDescendants().FirstOrDefault(e => e.name == boneName);
        }

        /// <summary>Re-links the clip's references to the components of a loaded world.</summary>
        public virtual void ResolveReferences(World world)
        {
            // Each reference looks up its component by saved guid; a reference without a saved
            // guid keeps its current component.
            mainTarget.Resolve(world);
            foreach (var layer in _layers)
            {
                layer.target.Resolve(world);
                layer.animatableTargets.ForEach(t => t.target.Resolve(world));
                layer.liveInput.Resolve(world);
                layer.action.ResolveReferences(world);
            }
        }
    }
}
