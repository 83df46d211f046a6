// Stand-in for the sensors (MCUs) inside Jalvorix hardware (Smartsuit Pro II, Smartgloves): their identity, firmware,
// calibration and live status, as the simulated devices report them.
namespace DeviceSimulators
{
    public class SimulatedSensor
    {
        public byte Type;
        public string Id;
        public uint Firmware;
        public byte Status;
        public bool InBootloader;
        public bool HasCalibrationValues = true;
        public bool HasEmf;
        public bool HasMagnetometer = true;
        public bool MagnetometerDisabled;
        public bool EmfSaturated;
        public bool GyroscopeSaturated;
        public bool AccelerometerSaturated;
    }
}
