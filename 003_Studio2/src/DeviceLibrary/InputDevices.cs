/*
 * Lists device products, with display text in Description attributes. Families take small values
 * from 0 and variants start at 100, so a value from one group never equals a value from the other.
 */
using System.ComponentModel;

namespace DeviceLibrary
{
    /// <summary>
    /// The device products. The first group is the product family (GetInputDevice(false)),
    /// the second group the exact variant (GetInputDevice(true)).
    /// </summary>
    public enum InputDevices
    {
        [Description("Unknown device")] Unknown = 0,
        [Description("Smartsuit Pro")] Suit = 1,
        [Description("Smartgloves")] Smartgloves = 2,
        [Description("Coil Pro")] CoilPro = 3,
        [Description("Face Capture")] FaceCapture = 4,
        [Description("Golem Glove")] GLOVECAP_WIFI = 5,
        [Description("Perception Neuron")] PERCEPTION_NEURON = 6,

        /// <summary>
        /// Variants come in blocks of ten per family: suits 100-103, gloves 110-112 and Coil Pro
        /// 120. SmartsuitPro shares its display text with the Suit family.
        /// </summary>
        [Description("Smartsuit Pro")] SmartsuitPro = 100,
        [Description("Smartsuit Pro II")] Smartsuit_Pro_II = 101,
        [Description("Smartsuit Pro II Glove Ready")] SmartsuitProGloveReady = 102,
        [Description("Smartsuit Pro (USB)")] SmartsuitProUsb = 103,
        [Description("Smartglove Light")] SmartgloveLight = 110,
        [Description("Smartglove Dark")] SmartgloveDark = 111,
        [Description("Smartglove (USB)")] SmartgloveUsb = 112,
        [Description("Coil Pro (USB)")] CoilProUSB = 120,
    }
}
