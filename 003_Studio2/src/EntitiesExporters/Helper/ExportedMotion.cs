/*
 * Samples animation clips into per-bone arrays of local positions and rotations, one entry per
 * export frame, and records each bone's parent name. Sample takes the frame rate, start time and
 * frame count from the options, then walks every exported clip's layers and curve paths. It
 * creates bones on demand through GetOrAddBone and replaces their arrays with Evaluate results
 * when a path holds a keyed position or rotation curve. Bones start at zero position and identity
 * rotation, so any channel without keys stays at rest. When there are several clips, each actor
 * gets its own root bone and bone names prefixed with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Entities;
using Entities.Animation;
using Entities.Animation.AnimXCurves;
using Entities.Exporters;
using Entities.Animation.AnimatablePaths;
using Entities.Helper;
using EntityTypes;
using System.Numerics;

namespace EntitiesExporters.Helper
{
    /// <summary>
    /// A clip's motion sampled at the export frame rate over the export range, straight from the clip's curves:
    /// per bone its parent bone and its local position and rotation at every frame.
    /// </summary>
    public class ExportedMotion
    {
        /// <summary>
        /// Positions and Rotations each hold FrameCount entries, both when the bone is created and
        /// after Evaluate replaces them.
        /// </summary>
        public class Bone
        {
            public string Name;
            public string ParentName;
            public Vector3[] Positions;
            public Quaternion[] Rotations;
        }

        public string RootName { get; private set; }
        public double Framerate { get; private set; }
        public int FrameCount { get; private set; }
        public List<Bone> Bones { get; } = new List<Bone>();

        /// <summary>Where the file's time starts: zero, or the range's start when the animation keeps its place.</summary>
        public double StartSeconds { get; private set; }

        /// <summary>
        /// Seconds from the start of the range; for example, frame 45 at 30 fps is 1.5 s.
        /// </summary>
        public double GetFrameSeconds(int frame) => frame / Framerate;

        public static ExportedMotion Sample(IList<AnimationClip> clips, IExportOptions options, string rootName,
            CancellationToken cancellationToken)
        {
            var range = options.Range;
            // FrameCount includes both ends of the range: 2 s at 30 fps gives floor(60 + 1e-6) + 1
            // = 61 frames, and the 1e-6 keeps a product such as 59.9999999 from losing a frame.
            var motion = new ExportedMotion
            {
                RootName = rootName,
                Framerate = options.Framerate,
                StartSeconds = options.StartAnimationAtTimeZero ? 0d : range.start.GetSeconds(),
                FrameCount = (int)Math.Floor(range.nonNegativeDuration.GetSeconds() * options.Framerate + 1e-6) + 1
            };
            var exposed = options.ToExposedEntityOptions();

            // Keeps clips that have exposed entities for these options, as well as clips whose
            // main target is not valid.
            var exported = clips.Where(c => c.HasClipExposedEntities(exposed) || !c.mainTarget.IsValid).ToList();
            foreach (var clip in exported)
            {
                // The result is ignored; when there is no main target, target stays null and bones
                // get no parent from the entity tree.
                clip.TryGetMainTargetEntity(out var target);
                // a take of several actors in one file: each actor under its own root, its bones named after it
                var actorRoot = exported.Count > 1
                    ? motion.GetOrAddBone(options, null, target, $"{target?.name}_{exported.IndexOf(clip) + 1}").Name
                    : null;
                // If several layers or clips animate the same bone property, the one processed
                // last replaces the earlier arrays.
                foreach (var layer in clip.GetLayers())
                {
                    foreach (var path in layer.action.baseFCurves.paths)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // The text after the first '|' is the animatable path; with no '|',
                        // IndexOf returns -1 and the whole string is used.
                        var bar = path.IndexOf('|');
                        var animatablePath = AnimatablePath.Parse(path.Substring(bar + 1));
                        var bone = motion.GetOrAddBone(options, animatablePath.boneName, target, actorRoot);
                        var curve = layer.action.baseFCurves.GetBaseCurve(path);
                        // Only keyed Vector3 position curves and keyed quaternion rotation curves
                        // are sampled; other paths still create their bone but leave its rest
                        // values.
                        if (curve is Vector3Curve positions && curve.keyCount > 0 && animatablePath.property == AnimationClip.PositionProperty)
                            bone.Positions = motion.Evaluate(positions, range.start);
                        else if (curve is QuaternionCurve rotations && curve.keyCount > 0 && animatablePath.property == AnimationClip.RotationProperty)
                            bone.Rotations = motion.Evaluate(rotations, range.start);
                    }
                }
            }
            return motion;
        }

        /// <summary>Unity's Euler angles (degrees) of a rotation, for the formats that store Euler rotations.</summary>
        public static Vector3 ToEulerDegrees(Quaternion q)
        {
            // sinX is the sine of the X angle; at or beyond magnitude 1 it is set to ±90°, so Asin
            // never receives an out-of-range value from rounding.
            var sinX = 2f * (q.W * q.X - q.Y * q.Z);
            var x = Math.Abs(sinX) >= 1f ? Math.CopySign(Math.PI / 2, sinX) : Math.Asin(sinX);
            // Example: the identity quaternion gives sinX 0 and atan2(0, 1) for Y and Z, so the
            // result is (0, 0, 0).
            var y = Math.Atan2(2f * (q.W * q.Y + q.X * q.Z), 1f - 2f * (q.X * q.X + q.Y * q.Y));
            var z = Math.Atan2(2f * (q.W * q.Z + q.X * q.Y), 1f - 2f * (q.X * q.X + q.Z * q.Z));
            const double toDegrees = 180d / Math.PI;
            return new Vector3((float)(x * toDegrees), (float)(y * toDegrees), (float)(z * toDegrees));
        }

        private T[] Evaluate<T>(AnimationCurve<T> curve, TimeLong start)
        {
            var values = new T[FrameCount];
            for (var frame = 0; frame < FrameCount; frame++)
                values[frame] = curve.Evaluate(start + new TimeLong(GetFrameSeconds(frame)));
            return values;
        }

        private Bone GetOrAddBone(IExportOptions options, string boneName, Entity target, string actorRoot)
        {
            // An empty bone name means the actor root when there is one, and the motion's root
            // otherwise.
            var name = string.IsNullOrEmpty(boneName) ? actorRoot ?? RootName : GetBoneName(options, boneName, actorRoot);
            var bone = Bones.FirstOrDefault(b => b.Name == name);
            if (bone != null)
                return bone;

            // The parent comes from the first entity under the target whose name matches the bone;
            // with no target or no such entity, parent is null.
            var parent = target?.GetSelfAndDescendants().FirstOrDefault(e => e.name == boneName)?.parent;
            // A null parent, or a parent that is the target itself, falls back to actorRoot, and
            // the actor root bone itself gets no parent.
            bone = new Bone
            {
                Name = name,
                ParentName = parent == null || parent == target ? (name == actorRoot ? null : actorRoot) : GetBoneName(options, parent.name, actorRoot),
                Positions = Enumerable.Repeat(Vector3.Zero, FrameCount).ToArray(),
                Rotations = Enumerable.Repeat(Quaternion.Identity, FrameCount).ToArray()
            };
            Bones.Add(bone);
            return bone;
        }

        /// <summary>
        /// Example: actorRoot "Actor_1" and bone "Hips" give "Actor_1:" followed by the exported
        /// name for Hips.
        /// </summary>
        private static string GetBoneName(IExportOptions options, string boneName, string actorRoot) =>
            (actorRoot == null ? "" : actorRoot + ":") + ExportOptionsHelper.GetExportedBoneName(options, boneName);
    }
}
