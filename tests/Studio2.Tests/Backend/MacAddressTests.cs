/*
 * An adapter counts as virtual when its name or its MAC address prefix is known, and as physical
 * only when neither is.
 */
using GarmeDor.util;
using Xunit;

namespace Studio2.Tests.Backend
{
    public class MacAddressTests
    {
        [Theory]
        [InlineData("VMware Network Adapter VMnet8", "A4BB6D112233", true)]
        [InlineData("Ethernet", "000C29AABBCC", true)]
        [InlineData("Wi-Fi", "080027123456", true)]
        [InlineData("Ethernet", "A4BB6D112233", false)]
        [InlineData("Wi-Fi", "0A002", false)]
        public void Virtual_adapters_are_recognised_by_name_or_vendor_prefix(string name, string mac, bool isVirtual)
        {
            // The checks are ORed, so the first row is virtual by its name alone; the fourth row
            // shows that its MAC prefix is not known.
            Assert.Equal(isVirtual, MacAddress.KnownVirtualName(name) || MacAddress.KnownVirtualMACPrefix(mac));
        }
    }
}
