/*
 * Picks one MAC address from the machine's network interfaces, preferring physical adapters.
 * GetMostReliableMAC walks the interface list and drops any interface whose name or address prefix
 * the two helper checks mark as virtual. It keeps the first wired and the first wireless address
 * it meets, and a wired address wins over a wireless one; with neither, the result is null. An
 * optional logger receives one line per non-skipped interface saying whether it was chosen or
 * ignored.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace GarmeDor.util {
    public static class MacAddress {

        /// <summary>
        /// Case-insensitive substring match on the interface name; a null name throws at ToLower.
        /// </summary>
        public static bool KnownVirtualName(string name) {
            string nameLowered = name.ToLower();
            return (nameLowered.Contains("virtual") ||
                    nameLowered.Contains("vmware") ||
                    nameLowered.Contains("vpn") ||
                    nameLowered.Contains("parallels"));
        }

        /// <summary>
        /// Compares the first six hex characters, which are the first three bytes of the address,
        /// against a fixed set. The match is case-sensitive, which fits the uppercase,
        /// separator-free output of PhysicalAddress.ToString; an address with separators or
        /// lowercase letters would not match. Input shorter than six characters returns false.
        /// </summary>
        public static bool KnownVirtualMACPrefix(string mac) {
            if (mac.Length < 6) {
                return false;
            }
            var prefix = mac.Substring(0, 6);
            System.Collections.Generic.HashSet<string> virtualPrefixes = new System.Collections.Generic.HashSet<string>() {
                "000569",
                "000C29",
                "005056",
                "001C42",
                "0003FF",
                "000F4B",
                "00163E",
                "080027",
                "001307",
                "0013BE",
                "0021F6",
                "00240B",
                "00A0B1",
                "00E0C8",
                "545200",
                "18922C",
                "3CF392",
                "0A0027"
            };
            return virtualPrefixes.Contains(prefix);
        }

        public static string GetMostReliableMAC(System.Action<object> logger = null) {
            string wired = null;
            string wifi = null;
            foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces()) {
                string macAddress = iface.GetPhysicalAddress().ToString();
                // Twelve hex characters are six bytes; an interface reporting an empty or shorter
                // address is skipped without logging.
                if (string.IsNullOrEmpty(macAddress) || macAddress.Length < 12) {
                    continue;
                }
                NetworkInterfaceType type = iface.NetworkInterfaceType;

                // The virtual checks run before the type checks, so a virtual adapter that reports
                // an Ethernet type is never chosen.
                if (KnownVirtualName(iface.Name) || KnownVirtualMACPrefix(macAddress)) {
                    logger?.Invoke($"{iface.Name}: Type: {iface.NetworkInterfaceType} MAC: {iface.GetPhysicalAddress()} <----- VIRTUAL (IGNORE)");
                    continue;
                }

                // Only the first qualifying wired interface, in the order GetAllNetworkInterfaces
                // returns them, is kept; later wired ones fail this test, fall through, and are
                // only logged.
                if (wired == null && // the first wired mac is usually the most reliable
                    (type == NetworkInterfaceType.Ethernet ||
                     type == NetworkInterfaceType.GigabitEthernet ||
                     type == NetworkInterfaceType.Ethernet3Megabit ||
                     type == NetworkInterfaceType.FastEthernetFx ||
                     type == NetworkInterfaceType.FastEthernetT)) {
                    logger?.Invoke($"{iface.Name}: Type: {iface.NetworkInterfaceType} MAC: {iface.GetPhysicalAddress()} <----- THIS ETHERNET");
                    wired = macAddress;
                    continue;
                }
                if (wifi == null && // the first wifi card mac is the only one we can use if no wired connections found
                    type == NetworkInterfaceType.Wireless80211) {
                    logger?.Invoke($"{iface.Name}: Type: {iface.NetworkInterfaceType} MAC: {iface.GetPhysicalAddress()} <----- THIS WIFI");
                    wifi = macAddress;
                    continue;
                }

                logger?.Invoke($"{iface.Name}: Type: {iface.NetworkInterfaceType} MAC: {iface.GetPhysicalAddress()}");
            }
            // For example, with a Wi-Fi adapter listed before an Ethernet one, wifi is set first
            // but the wired address is still returned; with only Wi-Fi present, its address is
            // returned.
            return wired ?? wifi ?? null;
        }
    }
}
