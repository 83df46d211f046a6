/*
 * Each member carries its display text in a Description attribute. Unknown is 0, so it is the
 * value of any unset field of this type.
 */
using System.ComponentModel;

namespace DeviceLibrary
{
    /// <summary>
    /// The body part an input device captures.
    /// </summary>
    public enum InputDeviceTypes
    {
        [Description("Unknown")] Unknown = 0,
        [Description("Body Capture")] BodyCapture = 1,
        [Description("Smartglove Left")] SmartgloveLeft = 2,
        [Description("Smartglove Right")] SmartgloveRight = 3,
        [Description("Face Capture")] FaceCapture = 4,
        [Description("Coil Pro")] CoilPro = 5,
    }
}
