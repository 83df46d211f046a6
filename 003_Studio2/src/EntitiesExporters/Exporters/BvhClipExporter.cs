/*
 * Writes sampled motion as a BVH text file. Write first prints the hierarchy: the root with a zero
 * offset, then every bone whose parent is missing or is not among the non-root bones. AppendJoint
 * recurses through these bones and appends each joint to an order list as it goes. That list then
 * sets the column order of the MOTION section, where each frame becomes one line of six channels
 * per bone: position first, then Z, X and Y Euler degrees. All numbers are written in invariant
 * culture with at most six decimals.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Entities.Exporters;
using EntitiesExporters.Helper;
using System.Numerics;

namespace EntitiesExporters.Exporters
{
    /// <summary>Biovision hierarchy: the bone tree with each bone's first-frame offset, then a line of channels per frame.</summary>
    public class BvhClipExporter : EntitiesExporter
    {
        /// <summary>
        /// The root and every joint declare the same six channels, so each bone adds six values to
        /// every frame line.
        /// </summary>
        private const string Channels = "CHANNELS 6 Xposition Yposition Zposition Zrotation Xrotation Yrotation";

        protected override string Extension => ".bvh";

        protected override void Write(string path, ExportedMotion motion, IExportOptions options)
        {
            var rootBone = motion.Bones.FirstOrDefault(b => b.Name == motion.RootName);
            var others = motion.Bones.Where(b => b != rootBone).ToList();
            // The root is always first in the order, even when no bone has the root name; that
            // null entry is written as six zeros on each frame.
            var order = new List<ExportedMotion.Bone> { rootBone };
            var text = new StringBuilder("HIERARCHY\n");
            text.Append($"ROOT {motion.RootName}\n{{\n\tOFFSET 0 0 0\n\t{Channels}\n");
            // Top-level joints are bones with no parent, or whose parent is not a non-root bone
            // (for example the root itself); they hang directly under ROOT.
            foreach (var child in others.Where(b => b.ParentName == null || others.All(o => o.Name != b.ParentName)))
                AppendJoint(text, child, others, order, 1);
            text.Append("}\nMOTION\n");
            text.Append($"Frames: {motion.FrameCount}\n");
            // Example: 30 fps gives 1/30 = 0.0333333…, which is printed as 0.033333.
            text.Append($"Frame Time: {(1d / motion.Framerate).ToString("0.######", CultureInfo.InvariantCulture)}\n");
            for (var frame = 0; frame < motion.FrameCount; frame++)
            {
                var line = order.Select(bone => bone == null
                    ? "0 0 0 0 0 0"
                    : FormatChannels(bone.Positions[frame], ExportedMotion.ToEulerDegrees(bone.Rotations[frame])));
                text.Append(string.Join(" ", line)).Append('\n');
            }
            File.WriteAllText(path, text.ToString());
        }

        private static void AppendJoint(StringBuilder text, ExportedMotion.Bone bone, List<ExportedMotion.Bone> bones,
            List<ExportedMotion.Bone> order, int depth)
        {
            var indent = new string('\t', depth);
            // The OFFSET is the bone's local position at frame 0, but every frame line still
            // carries the full position channels.
            var offset = bone.Positions[0];
            order.Add(bone);
            text.Append($"{indent}JOINT {bone.Name}\n{indent}{{\n");
            text.Append($"{indent}\tOFFSET {Format(offset.X)} {Format(offset.Y)} {Format(offset.Z)}\n{indent}\t{Channels}\n");
            var children = bones.Where(b => b.ParentName == bone.Name).ToList();
            // A joint with no children is closed with an End Site at a zero offset.
            if (children.Count == 0)
                text.Append($"{indent}\tEnd Site\n{indent}\t{{\n{indent}\t\tOFFSET 0 0 0\n{indent}\t}}\n");
            foreach (var child in children)
                AppendJoint(text, child, bones, order, depth + 1);
            text.Append($"{indent}}}\n");
        }

        /// <summary>
        /// Rotation is written Z, X, Y to match the order declared in Channels.
        /// </summary>
        private static string FormatChannels(Vector3 position, Vector3 euler) =>
            $"{Format(position.X)} {Format(position.Y)} {Format(position.Z)} {Format(euler.Z)} {Format(euler.X)} {Format(euler.Y)}";

        private static string Format(float value) => value.ToString("0.######", CultureInfo.InvariantCulture);
    }
}
