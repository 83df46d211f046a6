namespace EntityTypes.LiveInputFrames
{
    /// <summary>
    /// The live state of one sensor (MCU) as a device streams it: which sensor it is, its status and its saturation flags.
    /// </summary>
    public interface IMCUSensorData
    {
        /// <summary>The sensor's place on the device (its body segment), see SmartsuitMCUSensorType / SmartgloveMCUSensorName.</summary>
        byte GetSensorType();

        /// <summary>The raw status the sensor reports: 0 streaming, 1 init failed in software, 2 init failed in hardware.</summary>
        byte GetSensorStatus();

        bool GetMagnetometerDisabled();
        bool GetEmfSaturated();
        bool GetGyroscopeSaturated();
        bool GetAccelerometerSaturated();
    }
}
