/*
 * Turns an ExportedMotion into an FBX file through the FBX SDK. Write creates a manager, a scene
 * with one animation stack and layer, and a node per bone parented by bone name. AddCurves then
 * gives each node six local translation and rotation curves built from the sampled frames.
 * AddCurve writes the keys, optionally dropping ones that repeat both neighbours. The manager is
 * destroyed in the finally block, so that runs even when initialising or exporting throws.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Fbx;
using Entities.Exporters;
using Entities.Exporters.FBX;
using EntitiesExporters.Helper;
using System.Numerics;

namespace EntitiesExporters.FbxSdkWrapper
{
    /// <summary>Builds an FBX SDK scene from a sampled motion (a node per bone, one take) and has the SDK write it.</summary>
    public static class FbxSceneWriter
    {
        /// <summary>Unity works in metres, FBX in centimetres.</summary>
        private const float UnitScale = 100f;

        public static void Write(string path, ExportedMotion motion, IExportOptions options)
        {
            var manager = FbxManager.Create();
            try
            {
                var scene = FbxScene.Create(manager, motion.RootName);
                scene.GetGlobalSettings().SetCustomFrameRate(motion.Framerate);
                var layer = FbxAnimLayer.Create(scene, "Base Layer");
                FbxAnimStack.Create(scene, options.FileName).AddMember(layer);

                var root = FbxNode.Create(scene, motion.RootName);
                scene.GetRootNode().AddChild(root);
                // The root is entered under the motion's root name, so a bone with that name
                // reuses it instead of getting a second node. Bones sharing a name also share one
                // node.
                var nodes = new Dictionary<string, FbxNode> { [motion.RootName] = root };
                foreach (var bone in motion.Bones)
                {
                    if (!nodes.ContainsKey(bone.Name))
                        nodes[bone.Name] = FbxNode.Create(scene, bone.Name);
                }
                // Parenting runs only after every node exists, so a bone may name a parent listed
                // after it. A null or unknown parent name falls back to the root, and the root
                // bone is skipped so it is never added as its own child.
                foreach (var bone in motion.Bones)
                {
                    if (bone.Name == motion.RootName)
                        continue;
                    var parent = bone.ParentName != null && nodes.TryGetValue(bone.ParentName, out var p) ? p : root;
                    parent.AddChild(nodes[bone.Name]);
                }
                foreach (var bone in motion.Bones)
                    AddCurves(nodes[bone.Name], layer, motion, bone, options.UseConstKeyReducer);

                var exporter = FbxExporter.Create(manager, "Exporter");
                // The boolean picks ASCII over binary output. A false result from Initialize or
                // Export becomes an IOException, and then only the finally block runs.
                if (!exporter.Initialize(path, options.FbxFileFormat == FbxFileFormat.Ascii,
                        FBXExporterHelper.GetFileVersionNumber(options.FbxFileVersion)))
                    throw new IOException($"Cannot write the FBX file {path}");
                if (!exporter.Export(scene))
                    throw new IOException($"Failed to write the FBX file {path}");
                exporter.Destroy();
            }
            finally
            {
                manager.Destroy();
            }
        }

        private static void AddCurves(FbxNode node, FbxAnimLayer layer, ExportedMotion motion, ExportedMotion.Bone bone, bool reduceConstantKeys)
        {
            var translation = new Vector3[motion.FrameCount];
            var rotation = new Vector3[motion.FrameCount];
            for (var frame = 0; frame < motion.FrameCount; frame++)
            {
                // Positions are scaled from metres to centimetres, e.g. 1.75 becomes 175.
                // Rotations become Euler degrees, one curve per axis.
                translation[frame] = bone.Positions[frame] * UnitScale;
                rotation[frame] = ExportedMotion.ToEulerDegrees(bone.Rotations[frame]);
            }
            AddCurve(node.LclTranslation.GetCurve(layer, "X", true), motion, translation, v => v.X, reduceConstantKeys);
            AddCurve(node.LclTranslation.GetCurve(layer, "Y", true), motion, translation, v => v.Y, reduceConstantKeys);
            AddCurve(node.LclTranslation.GetCurve(layer, "Z", true), motion, translation, v => v.Z, reduceConstantKeys);
            AddCurve(node.LclRotation.GetCurve(layer, "X", true), motion, rotation, v => v.X, reduceConstantKeys);
            AddCurve(node.LclRotation.GetCurve(layer, "Y", true), motion, rotation, v => v.Y, reduceConstantKeys);
            AddCurve(node.LclRotation.GetCurve(layer, "Z", true), motion, rotation, v => v.Z, reduceConstantKeys);
        }

        /// <summary>A key per frame; with the reducer, a key only where the value changes or a hold ends (and the last frame).</summary>
        private static void AddCurve(FbxAnimCurve curve, ExportedMotion motion, Vector3[] values,
            System.Func<Vector3, float> component, bool reduceConstantKeys)
        {
            curve.KeyModifyBegin();
            for (var frame = 0; frame < motion.FrameCount; frame++)
            {
                var value = component(values[frame]);
                // Uses exact float equality, and the first and last frames are always kept. For
                // the values 0, 0, 0, 1, frame 1 is dropped because it equals both neighbours,
                // while frame 2 is kept because the next value differs.
                if (reduceConstantKeys && frame > 0 && frame < motion.FrameCount - 1 && value == component(values[frame - 1])
                    && value == component(values[frame + 1]))
                    continue;
                var time = new FbxTime();
                // The key time is the motion's start plus the frame's offset, in seconds.
                time.SetSecondDouble(motion.StartSeconds + motion.GetFrameSeconds(frame));
                curve.KeySetValue(curve.KeyAdd(time), value);
            }
            curve.KeyModifyEnd();
        }
    }
}
