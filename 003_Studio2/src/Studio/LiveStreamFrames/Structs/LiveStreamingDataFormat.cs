/*
 * Lists the wire formats a live-stream connection can use, each with a readable name in its
 * Description attribute; every JSON version comes in a plain form and an LZ4-compressed form.
 */
using System.ComponentModel;

namespace Studio.LiveStreamFrames.Structs
{
    /// <summary>Wire format of the frames sent to a live-stream connection.</summary>
    public enum LiveStreamingDataFormat
    {
        [Description("Jalvorix JSON v3.0")] JalvorixJSON3,
        [Description("Jalvorix JSON v3.0 with LZ4 compression")] JalvorixJSON3WithLz4,
        [Description("Jalvorix JSON v4.0")] JalvorixJSON4,
        [Description("Jalvorix JSON v4.0 with LZ4 compression")] JalvorixJSON4WithLz4,
        [Description("VMC Protocol")] VMCProtocol,
        [Description("VRChat Protocol")] VRChat
    }
}
