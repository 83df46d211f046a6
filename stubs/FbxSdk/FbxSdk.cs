// Stand-in for the Autodesk FBX SDK (Autodesk.Fbx, served by no registry): a scene of nodes with animated local
// translation and rotation curves, and an exporter that writes that scene as the plainest FBX form, ASCII FBX 7.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Fbx
{
    public abstract class FbxObject
    {
        private static long s_nextId = 1000;

        protected FbxObject(string name)
        {
            Name = name ?? "";
            Id = ++s_nextId;
        }

        internal long Id { get; }
        internal string Name { get; }

        public string GetName() => Name;

        public void Destroy()
        {
        }
    }

    public class FbxManager : FbxObject
    {
        private FbxManager() : base("Manager")
        {
        }

        public static FbxManager Create() => new FbxManager();
    }

    public class FbxGlobalSettings
    {
        internal double FrameRate { get; private set; } = 30;

        public void SetCustomFrameRate(double frameRate) => FrameRate = frameRate;
    }

    public class FbxScene : FbxObject
    {
        internal readonly List<FbxAnimStack> stacks = new List<FbxAnimStack>();
        private readonly FbxGlobalSettings _globalSettings = new FbxGlobalSettings();
        private readonly FbxNode _root;

        private FbxScene(string name) : base(name)
        {
            _root = new FbxNode(this, "RootNode");
        }

        public static FbxScene Create(FbxManager manager, string name) => new FbxScene(name);

        public FbxNode GetRootNode() => _root;

        public FbxGlobalSettings GetGlobalSettings() => _globalSettings;
    }

    public class FbxNode : FbxObject
    {
        internal readonly List<FbxNode> children = new List<FbxNode>();

        internal FbxNode(FbxScene scene, string name) : base(name)
        {
            LclTranslation = new FbxPropertyDouble3(this, "Lcl Translation", "T");
            LclRotation = new FbxPropertyDouble3(this, "Lcl Rotation", "R");
        }

        public static FbxNode Create(FbxScene scene, string name) => new FbxNode(scene, name);

        public FbxPropertyDouble3 LclTranslation { get; }
        public FbxPropertyDouble3 LclRotation { get; }

        public bool AddChild(FbxNode child)
        {
            children.Add(child);
            return true;
        }

        public int GetChildCount() => children.Count;
    }

    public class FbxPropertyDouble3
    {
        internal readonly Dictionary<FbxAnimLayer, Dictionary<string, FbxAnimCurve>> curves =
            new Dictionary<FbxAnimLayer, Dictionary<string, FbxAnimCurve>>();

        internal FbxPropertyDouble3(FbxNode node, string name, string shortName)
        {
            Name = name;
            ShortName = shortName;
            CurveNodeId = new FbxAnimCurve().Id;
        }

        internal string Name { get; }
        internal string ShortName { get; }
        internal long CurveNodeId { get; }

        /// <summary>The curve of a component ("X", "Y" or "Z") in a layer, made when <paramref name="create"/>.</summary>
        public FbxAnimCurve GetCurve(FbxAnimLayer layer, string component, bool create)
        {
            if (!curves.TryGetValue(layer, out var byComponent))
            {
                if (!create)
                    return null;
                curves[layer] = byComponent = new Dictionary<string, FbxAnimCurve>();
            }
            if (!byComponent.TryGetValue(component, out var curve) && create)
                byComponent[component] = curve = new FbxAnimCurve();
            return curve;
        }
    }

    public class FbxAnimStack : FbxObject
    {
        internal readonly List<FbxAnimLayer> layers = new List<FbxAnimLayer>();

        private FbxAnimStack(string name) : base(name)
        {
        }

        public static FbxAnimStack Create(FbxScene scene, string name)
        {
            var stack = new FbxAnimStack(name);
            scene.stacks.Add(stack);
            return stack;
        }

        public void AddMember(FbxAnimLayer layer) => layers.Add(layer);
    }

    public class FbxAnimLayer : FbxObject
    {
        private FbxAnimLayer(string name) : base(name)
        {
        }

        public static FbxAnimLayer Create(FbxScene scene, string name) => new FbxAnimLayer(name);
    }

    public struct FbxTime
    {
        /// <summary>The FBX time unit: 46186158000 ticks a second.</summary>
        public const long TicksPerSecond = 46186158000L;

        internal long ticks;

        public void SetSecondDouble(double seconds) => ticks = (long)Math.Round(seconds * TicksPerSecond);

        public double GetSecondDouble() => (double)ticks / TicksPerSecond;
    }

    public class FbxAnimCurve : FbxObject
    {
        internal readonly List<long> times = new List<long>();
        internal readonly List<float> values = new List<float>();

        internal FbxAnimCurve() : base("")
        {
        }

        public void KeyModifyBegin()
        {
        }

        public int KeyAdd(FbxTime time)
        {
            times.Add(time.ticks);
            values.Add(0f);
            return times.Count - 1;
        }

        public void KeySetValue(int index, float value) => values[index] = value;

        public void KeyModifyEnd()
        {
        }

        public int KeyGetCount() => times.Count;
    }

    public class FbxExporter : FbxObject
    {
        private string _fileName;
        private int _fileVersion;

        private FbxExporter(string name) : base(name)
        {
        }

        public static FbxExporter Create(FbxManager manager, string name) => new FbxExporter(name);

        /// <summary>False when the file cannot be opened for writing. This stand-in writes ASCII whichever writer is asked for.</summary>
        public bool Initialize(string fileName, bool ascii, int fileVersion)
        {
            try
            {
                using (File.Open(fileName, FileMode.Create, FileAccess.Write))
                {
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            _fileName = fileName;
            _fileVersion = fileVersion;
            return true;
        }

        public bool Export(FbxScene scene)
        {
            if (_fileName == null)
                return false;

            var c = CultureInfo.InvariantCulture;
            var objects = new StringBuilder();
            var connections = new StringBuilder();
            var nodes = new List<(FbxNode node, FbxNode parent)>();
            Collect(scene.GetRootNode(), null, nodes);

            foreach (var (node, parent) in nodes.Skip(1))
            {
                objects.AppendLine($"\tModel: {node.Id}, \"Model::{node.Name}\", \"LimbNode\" {{\n\t\tVersion: 232\n\t}}");
                connections.AppendLine($"\tC: \"OO\",{node.Id},{(parent == scene.GetRootNode() ? 0 : parent.Id)}");
            }
            foreach (var stack in scene.stacks)
            {
                objects.AppendLine($"\tAnimationStack: {stack.Id}, \"AnimStack::{stack.Name}\", \"\" {{\n\t}}");
                foreach (var layer in stack.layers)
                {
                    objects.AppendLine($"\tAnimationLayer: {layer.Id}, \"AnimLayer::{layer.Name}\", \"\" {{\n\t}}");
                    connections.AppendLine($"\tC: \"OO\",{layer.Id},{stack.Id}");
                    foreach (var (node, _) in nodes)
                    {
                        foreach (var property in new[] { node.LclTranslation, node.LclRotation })
                        {
                            if (!property.curves.TryGetValue(layer, out var byComponent))
                                continue;
                            objects.AppendLine($"\tAnimationCurveNode: {property.CurveNodeId}, \"AnimCurveNode::{property.ShortName}\", \"\" {{\n\t}}");
                            connections.AppendLine($"\tC: \"OO\",{property.CurveNodeId},{layer.Id}");
                            connections.AppendLine($"\tC: \"OP\",{property.CurveNodeId},{node.Id}, \"{property.Name}\"");
                            foreach (var pair in byComponent)
                            {
                                var curve = pair.Value;
                                objects.AppendLine($"\tAnimationCurve: {curve.Id}, \"AnimCurve::\", \"\" {{");
                                objects.AppendLine("\t\tDefault: 0\n\t\tKeyVer: 4009");
                                objects.AppendLine($"\t\tKeyTime: *{curve.times.Count} {{\n\t\t\ta: {string.Join(",", curve.times)}\n\t\t}}");
                                objects.AppendLine($"\t\tKeyValueFloat: *{curve.values.Count} {{\n\t\t\ta: {string.Join(",", curve.values.Select(v => v.ToString("R", c)))}\n\t\t}}");
                                objects.AppendLine("\t}");
                                connections.AppendLine($"\tC: \"OP\",{curve.Id},{property.CurveNodeId}, \"d|{pair.Key}\"");
                            }
                        }
                    }
                }
            }

            var text = new StringBuilder();
            text.AppendLine($"; FBX {_fileVersion / 1000}.{_fileVersion / 100 % 10}.0 project file");
            text.AppendLine($"FBXHeaderExtension:  {{\n\tFBXHeaderVersion: 1003\n\tFBXVersion: {_fileVersion}\n}}");
            text.AppendLine("GlobalSettings:  {\n\tVersion: 1000\n\tProperties70:  {\n\t\tP: \"TimeMode\", \"enum\", \"\", \"\",14");
            text.AppendLine($"\t\tP: \"CustomFrameRate\", \"double\", \"Number\", \"\",{scene.GetGlobalSettings().FrameRate.ToString(c)}\n\t}}\n}}");
            text.Append("Objects:  {\n").Append(objects).AppendLine("}");
            text.Append("Connections:  {\n").Append(connections).AppendLine("}");
            File.WriteAllText(_fileName, text.ToString());
            return true;
        }

        private static void Collect(FbxNode node, FbxNode parent, List<(FbxNode, FbxNode)> nodes)
        {
            nodes.Add((node, parent));
            foreach (var child in node.children)
                Collect(child, node, nodes);
        }
    }
}
