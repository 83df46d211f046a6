// Stand-in for a Wi-Fi network a simulated Jalvorix device can see when it scans.
namespace DeviceSimulators
{
    public class SimulatedNetwork
    {
        public string Ssid;
        public byte SecurityType;
        public byte Band;
        public int Rssi;
    }
}
