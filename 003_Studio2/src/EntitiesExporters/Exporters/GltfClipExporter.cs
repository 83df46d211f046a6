/*
 * Writes sampled motion as one glTF JSON file, with its binary data embedded as a base64 data URI.
 * Node 0 holds the root name and node i+1 the i-th non-root bone; each bone is added to its
 * parent's children, or to the root's when the parent is null or unknown. All float data goes
 * through a single BinaryWriter. AddAccessor appends values and records a bufferView and an
 * accessor at that byte offset, and AddChannel pairs the shared time accessor with a value
 * accessor in a LINEAR sampler aimed at one node. Call order matters, because every index is a
 * position in these arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Entities.Exporters;
using EntitiesExporters.Helper;
using Newtonsoft.Json.Linq;

namespace EntitiesExporters.Exporters
{
    /// <summary>glTF 2.0 (.gltf, data embedded): a node per bone and one animation sampling each bone's translation and rotation per frame.</summary>
    public class GltfClipExporter : EntitiesExporter
    {
        /// <summary>
        /// The glTF componentType code for 32-bit floats.
        /// </summary>
        private const int FloatType = 5126;

        protected override string Extension => ".gltf";

        protected override void Write(string path, ExportedMotion motion, IExportOptions options)
        {
            var bones = motion.Bones.Where(b => b.Name != motion.RootName).ToList();
            var rootBone = motion.Bones.FirstOrDefault(b => b.Name == motion.RootName);
            var names = new List<string> { motion.RootName };
            names.AddRange(bones.Select(b => b.Name));

            var nodes = new JArray(names.Select(n => new JObject { ["name"] = n }));
            for (var i = 0; i < bones.Count; i++)
            {
                // IndexOf returns -1 for an unknown parent name, and Math.Max turns that into 0,
                // the root node.
                var parent = bones[i].ParentName == null ? 0 : Math.Max(0, names.IndexOf(bones[i].ParentName));
                var parentNode = (JObject)nodes[parent];
                ((JArray)(parentNode["children"] ??= new JArray())).Add(i + 1);
            }

            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            var bufferViews = new JArray();
            var accessors = new JArray();
            // One key time per frame in seconds, offset by StartSeconds; for example, 30 fps with
            // a zero start gives 0, 0.0333, 0.0667, and so on.
            var times = Enumerable.Range(0, motion.FrameCount).Select(f => (float)(motion.StartSeconds + motion.GetFrameSeconds(f))).ToArray();
            var timeAccessor = AddAccessor(writer, bufferViews, accessors, "SCALAR", times.Length, times);
            // glTF requires min and max on animation input accessors; times rise with the frame,
            // so the first and last values are the bounds.
            accessors[timeAccessor]["min"] = new JArray(times.First());
            accessors[timeAccessor]["max"] = new JArray(times.Last());

            var samplers = new JArray();
            var channels = new JArray();
            // Node 0 is animated only when a bone named after the root exists; null entries are
            // skipped by the loop below.
            var animated = new List<(int node, ExportedMotion.Bone bone)> { (0, rootBone) };
            animated.AddRange(bones.Select((b, i) => (i + 1, b)));
            foreach (var (node, bone) in animated.Where(a => a.bone != null))
            {
                var translation = bone.Positions.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
                var rotation = bone.Rotations.SelectMany(r => new[] { r.X, r.Y, r.Z, r.W }).ToArray();
                // Accessor count is in frames, not floats: each VEC3 element holds 3 floats and
                // each VEC4 element holds 4.
                AddChannel(samplers, channels, timeAccessor, AddAccessor(writer, bufferViews, accessors, "VEC3", motion.FrameCount, translation), node, "translation");
                AddChannel(samplers, channels, timeAccessor, AddAccessor(writer, bufferViews, accessors, "VEC4", motion.FrameCount, rotation), node, "rotation");
            }
            // Flushed so that every written value is in the stream before its length and bytes are
            // read below.
            writer.Flush();

            var gltf = new JObject
            {
                ["asset"] = new JObject { ["version"] = "2.0", ["generator"] = "Jalvorix Studio" },
                ["scene"] = 0,
                ["scenes"] = new JArray(new JObject { ["nodes"] = new JArray(0) }),
                ["nodes"] = nodes,
                ["buffers"] = new JArray(new JObject
                {
                    ["byteLength"] = data.Length,
                    ["uri"] = "data:application/octet-stream;base64," + Convert.ToBase64String(data.ToArray())
                }),
                ["bufferViews"] = bufferViews,
                ["accessors"] = accessors,
                ["animations"] = new JArray(new JObject { ["name"] = options.FileName, ["samplers"] = samplers, ["channels"] = channels })
            };
            File.WriteAllText(path, gltf.ToString());
        }

        private static int AddAccessor(BinaryWriter writer, JArray bufferViews, JArray accessors, string type, int count, float[] values)
        {
            // Each view starts where the previous data ended, all in buffer 0; for example, 10
            // times fill bytes 0 to 39, so the next view starts at 40.
            var offset = writer.BaseStream.Position;
            foreach (var value in values)
                writer.Write(value);
            bufferViews.Add(new JObject { ["buffer"] = 0, ["byteOffset"] = offset, ["byteLength"] = values.Length * sizeof(float) });
            accessors.Add(new JObject { ["bufferView"] = bufferViews.Count - 1, ["componentType"] = FloatType, ["count"] = count, ["type"] = type });
            // Returns the new accessor's index, which AddChannel uses as a sampler's input or
            // output.
            return accessors.Count - 1;
        }

        private static void AddChannel(JArray samplers, JArray channels, int input, int output, int node, string targetPath)
        {
            // Each channel gets its own sampler, so channel and sampler indices stay equal.
            samplers.Add(new JObject { ["input"] = input, ["output"] = output, ["interpolation"] = "LINEAR" });
            channels.Add(new JObject
            {
                ["sampler"] = samplers.Count - 1,
                ["target"] = new JObject { ["node"] = node, ["path"] = targetPath }
            });
        }
    }
}
