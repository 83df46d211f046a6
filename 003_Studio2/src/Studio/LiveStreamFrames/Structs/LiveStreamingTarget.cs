/*
 * Lists the applications that live-streamed frames can be forwarded to, with Custom for any other
 * receiver; each Description holds a readable name. Values follow declaration order, so inserting
 * a member renumbers every member after it.
 */
using System.ComponentModel;

namespace Studio.LiveStreamFrames.Structs
{
    /// <summary>Application (plugin) that live-streamed frames are forwarded to.</summary>
    public enum LiveStreamingTarget
    {
        [Description("Unreal Live Link")] UnrealLiveLink,
        [Description("DiGiCo Digital Mixing Consoles")] DiGicoDigitalMixingConsoles,
        [Description("BVH Socket Broadcaster")] BVHSocketBroadcaster,
        [Description("Visual Studio Code Plugin")] VisualStudioCodePlugin,
        [Description("Blender")] Blender,
        [Description("Tobii")] Tobii,
        [Description("Perception Neuron")] PerceptionNeuron,
        [Description("Facerig")] Facerig,
        [Description("Maxon")] Maxon,
        [Description("FBX Socket Broadcaster")] FBXSocketBroadcaster,
        [Description("Unity")] Unity,
        [Description("Custom")] Custom
    }
}
