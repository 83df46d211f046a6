namespace Entities.JalvorixCaptureTools.SensorHub.Smartglove
{
    /// <summary>
    /// The sensors of a Smartglove; the value is the sensor type byte the glove streams.
    /// </summary>
    public enum SmartgloveMCUSensorName : byte
    {
        Wrist = 0,
        Thumb = 1,
        Index = 2,
        Middle = 3,
        Ring = 4,
        Pinky = 5,
        HandMaster = 6,
    }
}
