namespace Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro
{
    /// <summary>
    /// The sensors of a Smartsuit Pro; the value is the sensor type byte the suit streams.
    /// </summary>
    public enum SmartsuitMCUSensorType : byte
    {
        Hip = 0,
        Stomach = 1,
        Chest = 2,
        Neck = 3,
        Head = 4,
        LeftShoulder = 5,
        LeftArm = 6,
        LeftForearm = 7,
        LeftHand = 8,
        RightShoulder = 9,
        RightArm = 10,
        RightForearm = 11,
        RightHand = 12,
        LeftThigh = 13,
        LeftShin = 14,
        LeftFoot = 15,
        RightThigh = 16,
        RightShin = 17,
        RightFoot = 18,
    }
}
